/*
 * Sells soft currency packs for hard currency within the game, with no store transaction. In
 * Awake, each button reads its value and hard currency price by its GameObject name, fills its
 * price and amount labels, and gathers the buttons of its enclosing stack. A press spends and
 * grants the funds at once, then animates the shared nav bar counters from the old balances while
 * the gathered buttons stay disabled. After a fixed delay the counters are forced back to the real
 * balances. Without enough hard currency, the store scrolls to the hard currency section instead.
 */
namespace TelraTia.BBDrift
{
  using TelraTia.StoreFront.Managers;
  using TelraTia.BBDrift.Configs;
  using TelraTia.BBDrift.Currencies;
  using TelraTia.Extensions;
  using TelraTia.VirtualCurrencies;
  using System.Collections;
  using System.Collections.Generic;
  using TMPro;
  using UnityEngine;

  public class HardCurrencyStoreButton : MonoBehaviour
  {
    #region Localization

    private const string COIN_PACK_NAME = "COIN_PACK_NAME";

    #endregion

    #region SerializedFields

    [SerializeField]
    private CustomStoreView m_StoreView;
    [SerializeField]
    private AudioClip m_InsufficientFundsSFX;

    [SerializeField]
    private BoundedText m_Title;
    [SerializeField]
    private UIButton m_BuyButton;
    [SerializeField]
    private TextMeshPro m_PriceText;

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

    #endregion

    public FundsCollection ProductValue { get; private set; }
    public int HardCurrencyPrice { get; private set; }

    private SoftCurrencyCounter m_NavBarSoftCurrencyCounter;
    private HardCurrencyCounter m_NavBarHardCurrencyCounter;

    /// <summary>
    /// Holds the buttons on the sub items of the enclosing stack; they are all disabled together
    /// during a purchase animation.
    /// </summary>
    private List<HardCurrencyStoreButton> m_OtherHardCurrencyStoreButtons = new List<HardCurrencyStoreButton>();

    #region Unity Lifecycle

    private void Awake()
    {
      m_NavBarSoftCurrencyCounter = PersistentObjectManager.Instance.PersistentNavBarUI.SoftCurrencyCounter;
      m_NavBarHardCurrencyCounter = PersistentObjectManager.Instance.PersistentNavBarUI.HardCurrencyCounter;
      ProductValue = PlayerFunds.Appraise(gameObject.name);
      // The pack is looked up by this GameObject's name in the active currency pack config; the
      // same name is the key for Appraise and for spending.
      CurrencyPackConfiguration.CurrencyPackData pack = StoreConfigDataManager.Instance.CurrencyPackConfig.ActiveConfig.Packs.Find(x => x.Key == gameObject.name);
      HardCurrencyPrice = pack.HardCurrencyCost;
      m_PriceText.text = CurrencyFormatter.FormatAmount(HardCurrencyPrice);
      m_BuyButton.ButtonFiredResponse += OnButtonPressed;

      if (m_Title != null)
      {
        m_Title.UpdateText(string.Format(
          LocalizationManager.Instance.GetLocalizedString(COIN_PACK_NAME),
          (int)ProductValue.GetAmount<SoftCurrency>()));
      }

      SetCurrencyAmount(m_SoftCurrencyCounter, m_SoftCurrencyCounterParent,
        (int)ProductValue.GetAmount<SoftCurrency>());
      SetCurrencyAmount(m_HardCurrencyCounter, m_HardCurrencyCounterParent,
        (int)ProductValue.GetAmount<HardCurrency>());
      SetCurrencyAmount(m_FuelCounter, m_FuelCounterParent,
        (int)ProductValue.GetAmount<Fuel>());

      // Needs a StackingScrollDataItem on this object or a parent; GetComponentInParent checks
      // this object first.
      foreach (ScrollDataItem item in GetComponentInParent<StackingScrollDataItem>().m_SubItems)
      {
        m_OtherHardCurrencyStoreButtons.Add(item.GetComponent<HardCurrencyStoreButton>());
      }
    }

    private void OnDestroy()
    {
      ResetCounterAnimations();
    }

    #endregion

    public void CoinPurchaseAnimationStarted()
    {
      m_BuyButton.CancelButton();
      m_BuyButton.SetEnabled(false);
    }

    public void CoinPurchaseAnimationEnded()
    {
      m_BuyButton.SetEnabled(true);
    }

    private void OnButtonPressed()
    {
      // Funds change immediately; the counters only replay the change afterwards.
      if (PlayerFunds.GetAmount<HardCurrency>() >= HardCurrencyPrice)
      {
        // Counter animation is turned off and the counters are pinned to the balances read before
        // spending, so the display starts from the old totals. With 100 hard currency, a price of
        // 30 and a 1000 soft pack, the counters show 100 and the old soft total, then animate by
        // -30 and +1000.
        m_NavBarSoftCurrencyCounter.AnimateCounter = false;
        m_NavBarHardCurrencyCounter.AnimateCounter = false;

        int initialHardCurrencyAmount = PlayerFunds.GetAmount<HardCurrency>();
        int initialSoftCurrencyAmount = PlayerFunds.GetAmount<SoftCurrency>();

        PlayerFunds.SpendCurrency<HardCurrency>(gameObject.name, HardCurrencyPrice, 1);
        PlayerFunds.GiveCurrency<SoftCurrency>(gameObject.name, (int)ProductValue.GetAmount<SoftCurrency>());

        m_NavBarSoftCurrencyCounter.ForceAmount(initialSoftCurrencyAmount);
        m_NavBarHardCurrencyCounter.ForceAmount(initialHardCurrencyAmount);

        foreach (var buttonComponent in m_OtherHardCurrencyStoreButtons)
        {
          buttonComponent.CoinPurchaseAnimationStarted();
        }
        // When the coroutine finishes, it re-enables the buttons and resets the counters.
        new StoppableCoroutine(this, StartBuyAnimation(), true);
      }
      else if (m_StoreView != null)
      {
        // When funds fall short and a store view is set, the optional sound plays and the list
        // scrolls to the hard currency section; with no store view set, the press does nothing.
        if (m_InsufficientFundsSFX != null)
        {
          AudioManager.Instance.PlaySFX(m_InsufficientFundsSFX);
        }
        m_StoreView.ScrollToPack(CustomStoreView.SECTION_HARD_CURRENCY);
      }
    }

    private IEnumerator StartBuyAnimation()
    {
      m_NavBarSoftCurrencyCounter.AnimationPosition = m_BuyButton.transform.position;
      m_NavBarHardCurrencyCounter.AnimateSpending = true;
      m_NavBarHardCurrencyCounter.AnimationPosition = m_BuyButton.transform.position;

      m_NavBarHardCurrencyCounter.AnimateTo(-HardCurrencyPrice, true, false);
      m_NavBarSoftCurrencyCounter.AnimateTo((int)ProductValue.GetAmount<SoftCurrency>(), true, true);

      // The buttons stay disabled for this fixed 1.2 second delay, after which the counters are
      // reset to the real balances.
      yield return new WaitForSeconds(1.2f);
      foreach (var buttonComponent in m_OtherHardCurrencyStoreButtons)
      {
        buttonComponent.CoinPurchaseAnimationEnded();
      }
      ResetCounterAnimations();
    }

    private void ResetCounterAnimations()
    {
      // Skipped when there is no persistent object manager, since the nav bar counters are reached
      // through it.
      if (!PersistentObjectManager.IsInstanceNull)
      {
        m_NavBarHardCurrencyCounter.ForceAmount(PlayerFunds.GetAmount<HardCurrency>());
        m_NavBarSoftCurrencyCounter.ForceAmount(PlayerFunds.GetAmount<SoftCurrency>());

        m_NavBarSoftCurrencyCounter.AnimateCounter = true;
        m_NavBarHardCurrencyCounter.AnimateCounter = true;
        m_NavBarHardCurrencyCounter.AnimateSpending = false;
      }
    }

    /// <summary>
    /// A positive amount is shown formatted. A zero or negative amount hides the counter's parent
    /// when one is set and leaves the text unchanged.
    /// </summary>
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
