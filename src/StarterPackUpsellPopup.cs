/*
 * Starter pack upsell popup that hides the navigation bar while open. Once a starter-pack purchase
 * event has been seen, it refreshes the currency counters, locks its buy buttons and closes
 * itself. HandleGameEvent only sets m_HasPurchased, and the visible reaction waits until
 * OnFocusGain, so it happens when the popup regains focus rather than when the event fires.
 */
using TelraTia.UnityIAP.Products;
using TelraTia.BBDrift.GameEvents;
using UnityEngine;

public class StarterPackUpsellPopup : BaseUpsellPopupView
{
    [SerializeField] private UIButton[] m_BuyButtons;
    [SerializeField] private GameObject m_StarterPack;
    [SerializeField] private GameObject m_CharacterPack;

    private bool m_HasPurchased;

    protected override void Awake()
    {
        base.Awake();

        if(m_StarterPack != null)
        {
            m_StarterPack.SetActive(true);
        }

        if(m_CharacterPack != null)
        {
            m_CharacterPack.SetActive(true);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        GameEventDispatcher.RemoveEventHandler<BaseGameEvent>(HandleGameEvent);

    }

    protected override void OnViewOpened()
    {
        base.OnViewOpened();
        SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.Hide(false, null);
        SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.ShowCurrencyCounters(null, true);
        // Registered here and removed in OnDestroy, so events are heard from the first open until
        // the popup is destroyed.
        GameEventDispatcher.AddEventHandler<BaseGameEvent>(HandleGameEvent);
    }

    protected override void OnFocusGain()
    {
        base.OnFocusGain();

        if (m_HasPurchased)
        {
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.FuelCounter.RefreshCounter();
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.HardCurrencyCounter.RefreshCounter();
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.SoftCurrencyCounter.RefreshCounter();

            // Disabling the buttons stops further purchases during the two-second wait before
            // Close asks the flow for CLOSE.
            for (int i = 0; i < m_BuyButtons.Length; i++)
            {
                if (m_BuyButtons[i] != null)
                {
                    m_BuyButtons[i].SetEnabled(false);
                }       
            }

            DelayCall.BySeconds(2.0f, Close);
        }
    }


    private void HandleGameEvent(BaseGameEvent eventData)
    {
        if(eventData.Key == "STARTER_PACK_PURCHASE_EVENT_KEY")
        {
            m_HasPurchased = true;
        }
    }

    private void Close()
    {
        FlowManager.Instance.TriggerAction("CLOSE");
    }
}
