using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// Touch receiver: relays the touches that land on this object's collider to the ITouchable of the
    /// nearest parent object that has one.
    /// </summary>
    public class TouchableComponent : MonoBehaviour, ITouchable
    {
        private ITouchable m_Receiver;

        private void Awake()
        {
            for (Transform parent = transform.parent; parent != null && m_Receiver == null; parent = parent.parent)
            {
                MonoBehaviour[] components = parent.GetComponents<MonoBehaviour>();
                for (int i = 0; i < components.Length && m_Receiver == null; i++)
                {
                    if (components[i] is ITouchable && !(components[i] is TouchableComponent))
                    {
                        m_Receiver = (ITouchable)components[i];
                    }
                }
            }
        }

        #region ITouchable implementation

        public bool OnTouchBegan(TouchEvent evt)
        {
            return m_Receiver != null && m_Receiver.OnTouchBegan(evt);
        }

        public void OnTouchMoved(TouchEvent evt)
        {
            m_Receiver.OnTouchMoved(evt);
        }

        public void OnTouchEnded(TouchEvent evt)
        {
            m_Receiver.OnTouchEnded(evt);
        }

        #endregion
    }
}
