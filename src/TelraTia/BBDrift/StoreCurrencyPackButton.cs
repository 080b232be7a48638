/*
 * Store button for a real-money currency pack that can hold soft currency, hard currency and fuel.
 * InitializePack appraises the pack by StorePackName, shows each positive amount and hides the
 * counters for absent currencies. On purchase, it prepares the nav bar counters to animate from
 * this button's labels for each currency the pack contains. It then passes the product to
 * PurchaseUtilities under a key built from the pack name.
 */
namespace TelraTia.BBDrift
{
  using TelraTia.BBDrift.Currencies;
  using TelraTia.UnityIAP.Products;
  using TelraTia.VirtualCurrencies;
  using TMPro;
  using UnityEngine;

  public class StoreCurrencyPackButton : BaseStorePackButton
  {
    #region SerializedFields

    [Header("Counters")]

    [SerializeField]
    private Transform m_FuelCounterParent;
    [SerializeField]
    private Transform m_SoftCurrencyCounterParent;
    [SerializeField]
    private Transform m_HardCurrencyCounterParent;
    [SerializeField]
    private TextMeshPro m_FuelCounter;
    [SerializeField]
    private TextMeshPro m_SoftCurrencyCounter;
    [SerializeField]
    private TextMeshPro m_HardCurrencyCounter;

    [SerializeField]
    private Transform m_SpecialOfferLayout;

    #endregion

    public FundsCollection ProductValue { get; private set; }
    /// <summary>
    /// Key used for Appraise and for the purchase key; it is the GameObject name unless a subclass
    /// overrides it.
    /// </summary>
    protected virtual string StorePackName => gameObject.name;

    protected override void Awake()
    {
      // The special offer layout is hidden before the base Awake runs.
      if (m_SpecialOfferLayout != null)
      {
        m_SpecialOfferLayout.gameObject.SetActive(false);
      }
      base.Awake();
    }

    protected override void InitializePack()
    {
      base.InitializePack();
      ProductValue = PlayerFunds.Appraise(StorePackName);
      SetCurrencyAmount(m_SoftCurrencyCounter, m_SoftCurrencyCounterParent,
        (int)ProductValue.GetAmount<SoftCurrency>());
      SetCurrencyAmount(m_HardCurrencyCounter, m_HardCurrencyCounterParent,
        (int)ProductValue.GetAmount<HardCurrency>());
      SetCurrencyAmount(m_FuelCounter, m_FuelCounterParent,
        (int)ProductValue.GetAmount<Fuel>());
    }

    protected override void OnPurchase(StoreProduct product)
    {
      base.OnPurchase(product);
      // Any currency pack purchase resets the starter pack loop counter.
      Singleton<GameStatistics>.Instance.LoopsSinceLastInAppPurchaseForStarterPack = 0;
      NavBarUI navBar = PersistentObjectManager.Instance.PersistentNavBarUI;
      // The next counter refresh is suppressed and the animation origins are set before
      // PurchaseCurrencyPack is called, so they are already in place when it runs. For a pack of 0
      // hard, 500 soft and 10 fuel, only the soft and fuel counters get an origin and spending
      // animation.
      navBar.HardCurrencyCounter.DisableNextCounterRefresh();
      navBar.SoftCurrencyCounter.DisableNextCounterRefresh();
      navBar.FuelCounter.DisableNextCounterRefresh();
      var storeKey = $"Store_{StorePackName}";

      int hardCurrency = (int)ProductValue.GetAmount<HardCurrency>();
      if (hardCurrency > 0)
      {
        navBar.HardCurrencyCounter.AnimationPosition = m_HardCurrencyCounter.transform.position;
        navBar.HardCurrencyCounter.AnimateSpending = true;
      }

      int softCurrency = (int)ProductValue.GetAmount<SoftCurrency>();
      if (softCurrency > 0)
      {
        navBar.SoftCurrencyCounter.AnimationPosition = m_SoftCurrencyCounter.transform.position;
        navBar.SoftCurrencyCounter.AnimateSpending = true;
      }

      int fuelCurrency = (int)ProductValue.GetAmount<Fuel>();
      if (fuelCurrency > 0)
      {
        navBar.FuelCounter.AnimationPosition = m_FuelCounter.transform.position;
        navBar.FuelCounter.AnimateSpending = true;
      }

      PurchaseUtilities.PurchaseCurrencyPack(product, storeKey);
    }

    private void SetCurrencyAmount(TextMeshPro counterText, Transform counterParent, int amount)
    {
      if (amount > 0)
      {
        counterText.text = CurrencyFormatter.FormatAmountForStore(amount);
      }
      else if (counterParent != null)
      {
        counterParent.gameObject.SetActive(false);
      }
    }
  }
}
