using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The missions screen; the nav bar knows it by its class, to mark its own button and hide the missions badge. It
    /// shows the mission of each slot, its progress towards its objective and, once completed, the button that
    /// collects its reward; a slot without a mission shows the time before it gets a new one.
    /// </summary>
    public class MissionsView : View
    {
        #region Variables

        [SerializeField]
        private BoundedText[] m_Titles;

        [SerializeField]
        private BoundedText[] m_Descriptions;

        [SerializeField]
        private TMPro.TextMeshPro[] m_ProgressTexts;

        [SerializeField]
        private UIButton[] m_CollectButtons;

        #endregion

        #region View Life

        public override void OnViewLoaded(Dictionary<string, object> parameters)
        {
            base.OnViewLoaded(parameters);

            for (int i = 0; i < m_CollectButtons.Length; i++)
            {
                int index = i;
                m_CollectButtons[i].ButtonFiredResponse += () => Collect(index);
            }
            Refresh();
        }

        #endregion

        #region Private Methods

        private void Collect(int index)
        {
            MissionDataManager.Instance.CollectReward(index);
            Refresh();
        }

        private void Refresh()
        {
            for (int i = 0; i < MissionDataManager.MISSION_COUNT; i++)
            {
                BaseMission mission = MissionDataManager.Instance.Missions[i];
                if (mission != null)
                {
                    m_Titles[i].UpdateText(mission.Title);
                    m_Descriptions[i].UpdateText(mission.Description);
                    m_ProgressTexts[i].text = mission.ShowNumericalCounter ? string.Format("{0}/{1}", mission.CurrentProgress, mission.NumericalObjectives) : string.Empty;
                }
                else
                {
                    float secondsLeft = (float)MissionDataManager.Instance.TimeUntilTimerIsDone(i).TotalSeconds;
                    m_Titles[i].UpdateText(string.Empty);
                    m_Descriptions[i].UpdateText(string.Empty);
                    m_ProgressTexts[i].text = secondsLeft > 0f ? WorldWideEvents.EventManager.FormatTime(secondsLeft) : string.Empty;
                }
                m_CollectButtons[i].gameObject.SetActive(mission != null && mission.IsCompleted);
            }
        }

        #endregion
    }
}
