using System.Collections.Generic;
using TelraTia.BBDrift.WorldWideEvents;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The menu button of the world-wide events: it opens the events screen (which comes back to the screen it was
    /// opened from), and its badge counts the event's crates waiting to be collected.
    /// </summary>
    public class EventButton : MonoBehaviour
    {
        private const string FROM_KEY = "FROM";

        [SerializeField] private UIButton m_Button = null;
        [SerializeField] private NotificationHint m_NotificationHint = null;

        private void Awake()
        {
            m_Button.ButtonFiredResponse += OnButtonFired;
        }

        private void OnDestroy()
        {
            m_Button.ButtonFiredResponse -= OnButtonFired;
        }

        public void ShowEventNotifications()
        {
            int count = EventManager.Instance.NumPendingRewards;
            if (count > 0)
            {
                m_NotificationHint.ShowNotificationHint(count);
            }
            else
            {
                m_NotificationHint.HideNotificationHint();
            }
        }

        public void HideEventNotifications()
        {
            m_NotificationHint.HideNotificationHint();
        }

        private void OnButtonFired()
        {
            Dictionary<string, object> parameters = new Dictionary<string, object> { { FROM_KEY, FlowManager.Instance.CurrentViewNode.Key } };
            FlowManager.Instance.TriggerAction(FlowManagerUtility.GO_TO_EVENTS_VIEW, parameters, null, LoadSceneMode.Additive);
        }
    }
}
