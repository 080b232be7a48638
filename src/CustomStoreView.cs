/*
 * Runs the in-game store screen: it hooks the persistent nav bar's currency counters to the store,
 * collects the currency buttons in the scroll data, and scrolls the list to a section or pack
 * chosen from the view parameters. With no FlowManager, HandleViewLoaded runs directly in Start;
 * otherwise it is queued one frame after OnViewOpened. It fills the two button lists that
 * ScrollFromSceneLoad then ranks by currency amount. Counter buy-button callbacks are registered
 * on open and on focus gain and cleared on close and on focus loss, so the counters act on this
 * store only while it is in front. On destroy, the nav bar animation flags that purchases change
 * are reset.
 */
using TelraTia.BBDrift;
using TelraTia.BBDrift.Character;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.PlayerInsights;
using TelraTia.StoreFront.Managers;
using TelraTia.StoreFront.Views;
using TelraTia.UnityIAP;
using TelraTia.UnityIAP.Products;
using TelraTia.VirtualCurrencies;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CustomStoreView : StoreView
{
  #region Constants

  /// <summary>
  /// ScrollToPack matches section names against scroll item GameObject names, so each value must
  /// equal the name of an item in the scroll data.
  /// </summary>
  public const string SECTION_STARTER_PACK = "SECTION_STARTER_PACK";
  public const string SECTION_HARD_CURRENCY = "SECTION_HARD_CURRENCY";
  public const string SECTION_FUEL = "SECTION_FUEL";
  public const string SECTION_SOFT_CURRENCY = "SECTION_SOFT_CURRENCY";

  /// <summary>
  /// Parameter key whose string value names the item to scroll to, without centering; in
  /// ScrollFromSceneLoad the upsell amount keys take precedence over it.
  /// </summary>
  public const string SCROLL_TO_SECTION = "SCROLL_TO_SECTION";
  private const string SHOW_CLOSE_BUTTON_PARAM = "SHOW_CLOSE_BUTTON";

  /// <summary>
  /// Speed bounds for GetScrollSpeed: a target next to the current item scrolls near the minimum,
  /// and a jump across the whole list uses the maximum.
  /// </summary>
  private const float MIN_SCROLL_SPEED = 1000f;
  private const float MAX_SCROLL_SPEED = 2500f;

  #endregion

  #region SerializedFields

  [SerializeField]
  private ScrollItemController m_ScrollItemController;
  [SerializeField]
  private ScrollData m_ScrollData;
  [SerializeField]
  private StoreStarterPackButton m_CharacterPackButton;
  [SerializeField]
  private GameObject m_CloseButton;

  #endregion

  /// <summary>
  /// HandleViewLoaded only appends to these lists, so repeated loads can add the same button again;
  /// ScrollFromSceneLoad collapses such repeats by keying on the button name.
  /// </summary>
  private List<HardCurrencyStoreButton> m_CurrencyButtons = new List<HardCurrencyStoreButton>();
  private List<StoreCurrencyPackButton> m_CurrencyPackButtons = new List<StoreCurrencyPackButton>();

  protected override void Start()
  {
    base.Start();
    // With no FlowManager instance, the view is set up here directly; otherwise OnViewOpened
    // queues HandleViewLoaded.
    if (FlowManager.IsInstanceNull)
    {
      HandleViewLoaded();
    }

    Store.Instance.PurchaseTransactionStarted += OnTransactionStarted;
  }

  protected override void OnDestroy()
  {
    base.OnDestroy();
    Store.Instance.PurchaseTransactionStarted -= OnTransactionStarted;

    // Store purchases switch these flags on the shared nav bar. Turning spending animation off and
    // counter animation on returns it to its normal state once the store is gone.
    NavBarUI navBar = PersistentObjectManager.Instance.PersistentNavBarUI;
    navBar.HardCurrencyCounter.AnimateSpending = false;
    navBar.SoftCurrencyCounter.AnimateSpending = false;
    navBar.FuelCounter.AnimateSpending = false;

    navBar.HardCurrencyCounter.AnimateCounter = true;
    navBar.SoftCurrencyCounter.AnimateCounter = true;
    navBar.FuelCounter.AnimateCounter = true;
  }

  #region IView Methods

  protected override void OnViewOpened()
  {
    base.OnViewOpened();
    PersistentObjectManager.Instance.PersistentNavBarUI.ShowCurrencyCounters(null, true);
    UpsellController.Instance.LastOpenedStore = DateTime.Now;

    // The close button starts hidden; HandleViewLoaded decides on the next frame whether to show
    // it.
    if (m_CloseButton.activeInHierarchy)
    {
      m_CloseButton.SetActive(false);
    }

    // HandleViewLoaded runs on the next frame and ends by scrolling the list according to the view
    // parameters.
    DelayCall.ByOneFrame(HandleViewLoaded);
    RegisterCountersCallbacks();
    // While the store is open, the back button leaves for character select; OnViewClosed clears
    // this handler.
    FlowManager.Instance.OnBackButtonPressed = CloseStoreWindow;
  }

  protected override void OnViewClosed()
  {
    base.OnViewClosed();
    PlayerProfile.Instance.TriggerUpsellMoment(eUpsellMoment.STORE_CLOSED);
    PersistentObjectManager.Instance.PersistentNavBarUI.ResetToPreviousState();

    // Drops the scroll-to-section callbacks, so the shared counters no longer act on this store.
    PersistentObjectManager.Instance.PersistentNavBarUI.FuelCounter.ClearBuyButtonCallback();
    PersistentObjectManager.Instance.PersistentNavBarUI.SoftCurrencyCounter.ClearBuyButtonCallback();
    PersistentObjectManager.Instance.PersistentNavBarUI.HardCurrencyCounter.ClearBuyButtonCallback();

    FlowManager.Instance.OnBackButtonPressed = null;
  }

  protected override void OnFocusLost()
  {
    base.OnFocusLost();

    PersistentObjectManager.Instance.PersistentNavBarUI.FuelCounter.ClearBuyButtonCallback();
    PersistentObjectManager.Instance.PersistentNavBarUI.SoftCurrencyCounter.ClearBuyButtonCallback();
    PersistentObjectManager.Instance.PersistentNavBarUI.HardCurrencyCounter.ClearBuyButtonCallback();
  }

  protected override void OnFocusGain()
  {
    base.OnFocusGain();

    NavBarUI navBar = PersistentObjectManager.Instance.PersistentNavBarUI;
    navBar.HardCurrencyCounter.RefreshCounter(null);
    navBar.SoftCurrencyCounter.RefreshCounter(null);
    navBar.FuelCounter.RefreshCounter(null);

    // The starter pack button is optional, hence the null check.
    if (m_CharacterPackButton != null)
    {
      m_CharacterPackButton.TriggerPackRefreshForNewCharacter();
    }
    RegisterCountersCallbacks();
  }

  #endregion

  private void HandleViewLoaded()
  {
    m_ScrollItemController.ScrollData = m_ScrollData;

    // The parameter is cast to bool, so when the key is present it must hold a boolean. When it is
    // true, the nav bar is hidden and the close button's action becomes the node's default action;
    // otherwise the nav bar is shown and the default action is emptied.
    if (m_Parameters.ContainsKey(SHOW_CLOSE_BUTTON_PARAM) && (bool)m_Parameters[SHOW_CLOSE_BUTTON_PARAM])
    {
      PersistentObjectManager.Instance.PersistentNavBarUI.Hide(false, null);
      m_CloseButton.SetActive(true);
      FlowManager.Instance.CurrentViewNode.DefaultAction = m_CloseButton.GetComponent<UIButton>().m_ActionKey;
    }
    else
    {
      PersistentObjectManager.Instance.PersistentNavBarUI.UpdateButtonStates();
      PersistentObjectManager.Instance.PersistentNavBarUI.Show(null, true, false);
      m_CloseButton.SetActive(false);
      FlowManager.Instance.CurrentViewNode.DefaultAction = string.Empty;
    }

    // Stacking items are flattened, so the buttons inside each stack are collected too.
    for (int i = 0; i < m_ScrollData.ComponentList.Count; ++i)
    {
      if (m_ScrollData.ComponentList[i] is StackingScrollDataItem)
      {
        foreach (var subScrollItem in (m_ScrollData.ComponentList[i] as StackingScrollDataItem).m_SubItems)
        {
          AddCurrencyButton(subScrollItem);
        }
      }
      else
      {
        AddCurrencyButton(m_ScrollData.ComponentList[i]);
      }
    }

    ScrollFromSceneLoad();
  }

  private void AddCurrencyButton(ScrollDataItem item)
  {
    // When an item has both components, the currency pack button is the one collected; items with
    // neither are skipped.
    StoreCurrencyPackButton currencyPackButton = item.GetComponent<StoreCurrencyPackButton>();
    if (currencyPackButton != null)
    {
      m_CurrencyPackButtons.Add(currencyPackButton);
    }
    else
    {
      HardCurrencyStoreButton hardCurrencyButton = item.GetComponent<HardCurrencyStoreButton>();
      if (hardCurrencyButton != null)
      {
        m_CurrencyButtons.Add(hardCurrencyButton);
      }
    }
  }

  private void RegisterCountersCallbacks()
  {
    // Each counter's buy button scrolls to the section for its own currency.
    PersistentObjectManager.Instance.PersistentNavBarUI.FuelCounter.RegisterToBuyButtonCallback(() => { ScrollToPack(SECTION_FUEL); });
    PersistentObjectManager.Instance.PersistentNavBarUI.SoftCurrencyCounter.RegisterToBuyButtonCallback(() => { ScrollToPack(SECTION_SOFT_CURRENCY); });
    PersistentObjectManager.Instance.PersistentNavBarUI.HardCurrencyCounter.RegisterToBuyButtonCallback(() => { ScrollToPack(SECTION_HARD_CURRENCY); });
  }

  private void ScrollFromSceneLoad()
  {
    // Maps each button's GameObject name to the funds it grants. Hard currency buttons are added
    // last, so they replace a pack button that has the same name.
    Dictionary<string, FundsCollection> currencyPackButtons = new Dictionary<string, FundsCollection>();
    foreach (StoreCurrencyPackButton button in m_CurrencyPackButtons)
    {
      currencyPackButtons[button.name] = button.ProductValue;
    }

    foreach (HardCurrencyStoreButton button in m_CurrencyButtons)
    {
      currencyPackButtons[button.name] = button.ProductValue;
    }

    // Only one branch runs: a required hard amount first, then a required soft amount, then an
    // explicit section. Both amount parameters are cast to int, and the pack chosen for them is
    // centered.
    if (m_Parameters.ContainsKey("UPSELL_REQUIRED_HARD_CURRENCY"))
    {
      // If we're trying to get hard currency, scroll to a singularly-hard currency pack
      int hardCurrency = (int)m_Parameters["UPSELL_REQUIRED_HARD_CURRENCY"];
      string packToScrollTo = GetPackToScrollTo<HardCurrency>(currencyPackButtons, hardCurrency);
      ScrollToPack(packToScrollTo, true);
    }
    else if (m_Parameters.ContainsKey("UPSELL_REQUIRED_SOFT_CURRENCY_KEY"))
    {
      // If we're trying to get soft currency, scroll to a pack with soft currency
      int softCurrency = (int)m_Parameters["UPSELL_REQUIRED_SOFT_CURRENCY_KEY"];
      string packToScrollTo = GetPackToScrollTo<SoftCurrency>(currencyPackButtons, softCurrency);
      ScrollToPack(packToScrollTo, true);
    }
    else if (m_Parameters.ContainsKey(SCROLL_TO_SECTION))
    {
      ScrollToPack((string)m_Parameters[SCROLL_TO_SECTION], false);
    }
  }

  /// <summary>
  /// Sorts the packs by their amount of T and returns the name of the smallest pack holding at
  /// least requiredAmount. With soft amounts of 500, 1200 and 3000 and 1000 required, the 1200 pack
  /// is chosen. With 5000 required, no pack qualifies, so the 3000 pack, last in the sorted list,
  /// is returned.
  /// </summary>
  private string GetPackToScrollTo<T>(Dictionary<string, FundsCollection> packs, int requiredAmount) where T : ICurrency
  {
    List<KeyValuePair<string, FundsCollection>> list = packs.OrderBy(
        x => x.Value.GetAmount<T>()).ToList();

    KeyValuePair<string, FundsCollection> firstOverMax = list.FirstOrDefault(
      x => x.Value.GetAmount<T>() >= requiredAmount);
    // A default KeyValuePair has a null key, which signals that no pack met the amount.
    if (firstOverMax.Key == null)
    {
      // Nothing able to meet users requirement so return the most valueable pack.
      return list.Last().Key;
    }
    return firstOverMax.Key;
  }

  /// <summary>
  /// Scans the components in order and stops at the first item, or stack sub item, whose name
  /// matches; if no name matches, nothing scrolls. For a sub item, the index used is that of its
  /// enclosing stack.
  /// </summary>
  public void ScrollToPack(string sectionToScrollTo, bool center = false)
  {
    for (int i = 0; i < m_ScrollData.ComponentList.Count; ++i)
    {
      if (m_ScrollData.ComponentList[i] is StackingScrollDataItem)
      {
        List<ScrollDataItem> subItems = (m_ScrollData.ComponentList[i] as StackingScrollDataItem).m_SubItems;
        int scrollIndex = -1;
        foreach (var item in subItems)
        {
          scrollIndex = GetScrollIndex(item, i, sectionToScrollTo, center);
          if (scrollIndex >= 0) { break; }
        }

        if (scrollIndex >= 0)
        {
          break;
        }
      }
      else if (GetScrollIndex(m_ScrollData.ComponentList[i], i, sectionToScrollTo, center) >= 0)
      {
        break;
      }
    }
  }

  private int GetScrollIndex(ScrollDataItem item, int index, string sectionToScrollTo, bool center)
  {
    string itemName = item.name;
    if (itemName == sectionToScrollTo)
    {
      // Centering scrolls to the previous entry, clamped at 0: a match at index 3 scrolls to index
      // 2, and a match at 0 stays at 0.
      int indexToScrollTo = center ? Mathf.Max(0, index - 1) : index;
      // Unless the match is the last entry, the target name comes from the component at the target
      // index, which for a stack sub item is the stack itself.
      if (index < m_ScrollData.ComponentList.Count - 1)
      {
        itemName = m_ScrollData.ComponentList[indexToScrollTo].name;
      }

      // When the controller is already at the target index, no scroll starts, but the index is
      // still returned so the caller stops searching.
      if (m_ScrollItemController.CurrentDataItemIndex != indexToScrollTo)
      {
        m_ScrollItemController.ScrollTo(GetScrollSpeed(indexToScrollTo), itemName, true, false);
      }

      return indexToScrollTo;
    }

    return -1;
  }

  private void OnTransactionStarted(StoreProduct product)
  {
    Telemetry.PurchaseEntry(FlowManager.Instance.CurrentView.Key);
  }

  private float GetScrollSpeed(int targetIndex)
  {
    // The lerp factor is the distance to the target divided by the last index, and Mathf.Lerp
    // clamps it to 0..1. With 5 components and the current index at 0, target 2 gives 0.5 and a
    // speed of 1750; target 4 gives 1 and 2500.
    return Mathf.Lerp(MIN_SCROLL_SPEED, MAX_SCROLL_SPEED,
      ((float)Mathf.Abs(targetIndex - m_ScrollItemController.CurrentDataItemIndex)) / (m_ScrollData.ComponentList.Count - 1));
  }

  private void CloseStoreWindow()
  {
    FlowManager.Instance.TriggerAction(
      "GO_TO_CHARACTER_SELECT",
      null,
      null,
      LoadSceneMode.Additive);
  }
}
