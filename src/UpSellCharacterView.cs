/*
 * Character upsell popup that reads a car type and two flags from its view parameters and shows
 * only the matching car object. It fills either the normal text or the call-for-backup layout with
 * a localized message naming that car. A forced upsell hides the close buttons and maps the back
 * button to YES instead of CLOSE, and CloseView passes the forced flag on in the close parameters.
 */
using System;
using System.Collections.Generic;
using static TelraTia.BBDrift.CarUtilities;
using TelraTia.BBDrift.GameEvents;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UpSellCharacterView : BaseUpsellPopupView
{    public const string UPSELL_TYPE_KEY = "UPSELL_TYPE";
    public const string CAR_TYPE_KEY = "CAR_TYPE";
    public const string IS_BACKUP_UPSELL_KEY = "IS_BACKUP_UPSELL_KEY";
    public const string FORCED_PURCHASE_UPSELL = "FORCED_PURCHASE_UPSELL";

    [SerializeField] private HighlightLocalizedText m_Text;
    [SerializeField] private GameObject m_BackupLayout;

    [SerializeField] private HighlightLocalizedText m_BackupTitle;
    [SerializeField] private HighlightLocalizedText m_BackupText;

    [Space]
    [SerializeField] private UIButton[] m_CloseButtons;

    private eCars m_CarType;
    private bool m_ShowCallForBackupTitle;
    private bool m_IsForcedUpsell;

    public List<UpsellObject> m_CharacterObjects = new List<UpsellObject>();

    protected override void Start()
    {
        base.Start();
        // Without a FlowManager, Start calls OnViewLoaded itself with empty parameters.
        if (FlowManager.IsInstanceNull)
        {
            OnViewLoaded(new Dictionary<string, object>());
        }
    }

    public override void OnViewLoaded(Dictionary<string, object> parameters)
    {
        SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.Hide(false, null);
        SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.ShowCurrencyCounters(null, true);

        if (parameters.ContainsKey(CAR_TYPE_KEY))
        {
            // The value is turned into text and parsed by Enum.Parse, so it may be passed either
            // as an eCars value or as its name. Without the key, m_CarType keeps its earlier or
            // default value.
            m_CarType = (eCars)Enum.Parse(typeof(eCars), parameters[CAR_TYPE_KEY].ToString());
        }

        if (parameters.ContainsKey(IS_BACKUP_UPSELL_KEY))
        {
            // Without this key, the backup flag keeps whatever value an earlier load left.
            m_ShowCallForBackupTitle = (bool)parameters[IS_BACKUP_UPSELL_KEY];
        }

        // Reset on every load, unlike the car type and backup flag, so only a load carrying the
        // key makes the upsell forced.
        m_IsForcedUpsell = false;
        if (parameters.ContainsKey(FORCED_PURCHASE_UPSELL))
        {
            FlowManager.Instance.OnBackButtonPressed = TriggerFlowYES;
            m_IsForcedUpsell = (bool)parameters[FORCED_PURCHASE_UPSELL];

            // Handle close buttons
            if (m_CloseButtons != null)
            {
                for (int i = 0; i < m_CloseButtons.Length; i++)
                {
                    m_CloseButtons[i].gameObject.SetActive(!m_IsForcedUpsell);
                }
            }

        }
        else
        {
            FlowManager.Instance.OnBackButtonPressed = TriggerFlowCLOSE;
        }

        for (int i = 0; i < m_CharacterObjects.Count; i++)
        {
            m_CharacterObjects[i].CarObject.SetActive(false);
        }

        m_BackupLayout.SetActive(m_ShowCallForBackupTitle);
        m_Text.gameObject.SetActive(!m_ShowCallForBackupTitle);

        // Only the first entry with the matching car type is shown. If none matches, every car
        // object stays hidden.
        for (int i = 0; i < m_CharacterObjects.Count; i++)
        {
            if (m_CharacterObjects[i].CarType == m_CarType)
            {
                if (m_IsForcedUpsell)
                {
                    // This overwrites the entry's own LocalizeName, so the forced text stays on
                    // that entry for later loads too.
                    m_CharacterObjects[i].LocalizeName = "UPSELL_AFFORD_CHARACTER";
                }
                ShowTargetPopUp(m_CharacterObjects[i]);
                break;
            }
        }

        base.OnViewLoaded(parameters);
    }

    public override void CloseView(Dictionary<string, object> parameters)
    {
        // Dictionary.Add throws if the caller already put FORCED_PURCHASE_UPSELL in the
        // parameters.
        parameters.Add(FORCED_PURCHASE_UPSELL, m_IsForcedUpsell);

        base.CloseView(parameters);
    }

    private void GetLocalizedText(HighlightLocalizedText text, string localizeTarget, eCars carName)
    {
        // The localized template is formatted with the localized car name as argument {0}. For
        // example, a template "Get {0} now" and a car name "Turbo" give "Get Turbo now".
        text.UpdateText(string.Format(LocalizationManager.Instance.GetLocalizedString(localizeTarget), LocalizationManager.Instance.GetLocalizedString(LocalizationUtilities.CAR_TYPE_TOSTRING[carName])));
        text.RefreshGlow();
    }

    private void ShowTargetPopUp(UpsellObject car)
    {
        car.CarObject.SetActive(true);
        GetLocalizedText(m_BackupText, car.LocalizeName, car.CarType);
        GetLocalizedText(m_Text, car.LocalizeName, car.CarType);
    }

    private void TriggerFlowYES()
    {
        FlowManager.Instance.TriggerAction("YES");
    }

    private void TriggerFlowCLOSE()
    {
        FlowManager.Instance.TriggerAction("CLOSE");
    }

    [Serializable]
    public class UpsellObject
    {
        public GameObject CarObject;
        public eCars CarType;
        public string LocalizeName;
    }
}
