/*
 * Real-money store button for one car. SetCurrentCharacter keeps it active only while that car is
 * still locked, has no purchase pack type, and is the current character. A completed purchase also
 * notifies the stat display.
 */
namespace TelraTia.BBDrift
{
  using TelraTia.BBDrift.Configs;
  using TelraTia.BBDrift.Character;
  using TelraTia.UnityIAP.Products;
  using System;
  using UnityEngine;
  using UnityEngine.UI;

  public class StoreCharacterButton : BaseStorePackButton
  {
    #region SerializedFields

    [SerializeField]
    private CarUtilities.eCars m_CarType;
    [SerializeField]
    private StatDisplay m_StatDisplay;

    #endregion

    public void SetCurrentCharacter(CarUtilities.eCars currentCharacter)
    {
      Type packType;
      Singleton<CharacterPurchasingDataManager>.Instance.GetPurchasingPriceForCharacter(m_CarType, out packType);
      gameObject.SetActive(!SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(m_CarType) &&
        packType == null && m_CarType == currentCharacter);
    }

    protected override void OnPurchase(StoreProduct product)
    {
      base.OnPurchase(product);
      m_StatDisplay.PurchasedCharacterWithMoney();
    }
  }
}
