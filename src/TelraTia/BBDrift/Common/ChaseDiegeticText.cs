/*
 * Shows localized text only while the chase game mode is running a dodging or hitting onboarding
 * step. Awake turns the serialized list into a lookup from chase state to localization key. On
 * each visual update, CheckIfCanDrawText looks up a key and stores it in the inherited
 * m_LocalizedKey before the base class runs. When no key applies, the whole gameObject is hidden
 * instead.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.GameModes;

namespace TelraTia.BBDrift.Common
{
    public class ChaseDiegeticText : DiageticText
    {
        [System.Serializable]
        public struct eChaseData
        {
            public RammerCoordinator.eChaseState enumValue;
            public string localizationDataKey;
        }

        [Tooltip("Only have one of each enum in this list please.")]
        [SerializeField]
        private List<eChaseData> m_ChaseDataList = new List<eChaseData>();

        private Dictionary<int, string> m_ChaseLocalizationContent = new Dictionary<int, string>();

        protected override void Awake()
        {
            base.Awake();

            foreach(eChaseData data in m_ChaseDataList)
            {
                // Keys are the enum cast to int, and a second entry with the same chase state
                // makes Add throw an ArgumentException.
                m_ChaseLocalizationContent.Add((int)data.enumValue, data.localizationDataKey);
            }
        }

        protected override void UpdateVisualValues()
        {
            if(CheckIfCanDrawText())
            {
                base.UpdateVisualValues();
            }
            else
            {
                // Hides the gameObject when the mode is not in a chase onboarding step or when the
                // mapped key is null or empty.
                gameObject.SetActive(false);
            }
        }

        private bool CheckIfCanDrawText()
        {
            var gameModeContext = InGameServiceLocator.Instance.GetService<GameModeContext>();
            if (gameModeContext != null)
            {
                GameModeChaseState chaseGameMode;
                string key = null;
                if ((gameModeContext.CurrentState is GameModeChaseState))
                {
                    chaseGameMode = gameModeContext.CurrentState as GameModeChaseState;

                    if(chaseGameMode.IsDodgingOnboarding)
                    {
                        // Throws KeyNotFoundException if the current chase state has no entry in
                        // the serialized list.
                        key = m_ChaseLocalizationContent[(int)chaseGameMode.CurrentChaseState];
                    }
                    else if(chaseGameMode.IsHittingOnboarding)
                    {
                        key = m_ChaseLocalizationContent[(int)chaseGameMode.CurrentChaseState];
                    }
                }
                if(string.IsNullOrEmpty(key) == false)
                {
                    m_LocalizedKey = key;
                    return true;
                }
            }
            return false;
        }
    }
}
