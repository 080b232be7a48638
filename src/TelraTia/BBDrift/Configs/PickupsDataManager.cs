/*
 * Works out how much soft currency a pickup grants. It multiplies the pickup config's base amount
 * by the current car's evolution-level multiplier from the score config, then doubles the result
 * while the double coin store pack is owned. Initialize loads the config, reads the pack's
 * purchase state and subscribes to store purchase events, which keeps that flag current.
 * SetCurrentCarData must run before GivenSoftCurrencyAmount, or the amount uses evolution level 0.
 */
using TelraTia.BBDrift.Common;
using TelraTia.Extensions;
using TelraTia.UnityIAP;
using TelraTia.UnityIAP.Products;
using UnityEngine;

namespace TelraTia.BBDrift.Configs
{
	public class PickupsDataManager : Singleton<PickupsDataManager> 
	{
		#region Const Vars
		private const int LIFETIME_DOUBLE_CURRENCY_MULTIPLIER = 2;
		private const string DOUBLE_COIN_STORE_PACK_NAME = "DOUBLE_COIN";
		#endregion
		
		#region Private Vars
		private PickupsConfig m_Config = null;
		private bool m_DoubleCoinPackPurchased = false;
		/// <summary>
		/// Evolution level of the car last passed to SetCurrentCarData; it stays 0 until that call.
		/// </summary>
		private int m_CurrentCharacterEvolveLevel;
		#endregion
		
		#region Properties
		public PickupsConfig.PickupsConfigData PickupsConfigData { get { return m_Config.Data; } }
		#endregion

	    /// <summary>
	    /// Removes the purchase handlers added in Initialize, but only while a Store instance still
	    /// exists.
	    /// </summary>
	    private void OnDestroy()
	    {
	        if (!SingletonComponent<Store>.IsInstanceNull)
	        {
	            SingletonComponent<Store>.Instance.PurchaseRestoreSucceeded -= OnPurchaseRestoreSucceeded;
	            SingletonComponent<Store>.Instance.PurchaseSucceeded -= OnPurchaseSucceeded;
	        }
	    }

	    #region Methods
	    public void SetCurrentCarData(CarUtilities.eCars currentCar)
	    {
	        m_CurrentCharacterEvolveLevel = SingletonComponent<PlayerCarsDataManager>.Instance.CurrentEvolutionLevel(currentCar);
	    }

	    /// <summary>
	    /// Example: a base amount of 10 and a multiplier of 3 give 30, which becomes 60 when the
	    /// pack is owned.
	    /// </summary>
	    public int GivenSoftCurrencyAmount()
	    {
	        int multiplier = Singleton<ConfigLoader>.Instance.ScoreConfig.GetCharacterSoftCurrencyMultiplier(m_CurrentCharacterEvolveLevel);

	        int amount = PickupsConfigData.SoftCurrencyPickupAmount * multiplier;
	        if (m_DoubleCoinPackPurchased)
	        {
	            amount *= LIFETIME_DOUBLE_CURRENCY_MULTIPLIER;
	        }
	        return amount;
	    }
	    #endregion
	    
	    #region Initialization
	    protected override void Initialize()
	    {
	        base.Initialize();

	        m_Config = ScriptableObject.CreateInstance<PickupsConfig>();
	        m_Config.Load();
	        m_DoubleCoinPackPurchased = StoreUtility.IsProductPurchased(DOUBLE_COIN_STORE_PACK_NAME);
	        
	        SingletonComponent<Store>.Instance.PurchaseRestoreSucceeded += OnPurchaseRestoreSucceeded;
	        SingletonComponent<Store>.Instance.PurchaseSucceeded += OnPurchaseSucceeded;
	    }
	    #endregion
	    
	    #region Private Events
	    /// <summary>
	    /// Both handlers ask the store again whether the pack is purchased instead of inspecting
	    /// the event's product.
	    /// </summary>
	    private void OnPurchaseRestoreSucceeded()
	    {
	        m_DoubleCoinPackPurchased = StoreUtility.IsProductPurchased(DOUBLE_COIN_STORE_PACK_NAME);
	    }
	    
	    private void OnPurchaseSucceeded(StoreProduct product)
	    {
	        m_DoubleCoinPackPurchased = StoreUtility.IsProductPurchased(DOUBLE_COIN_STORE_PACK_NAME);
	    }
	    #endregion
	}
}
