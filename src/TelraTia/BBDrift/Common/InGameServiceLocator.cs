/*
 * Scene-wide lookup of service components: the last instance to wake is exposed statically and
 * cleared on destroy, and GetService returns the first entry in m_Services assignable to T.
 */
namespace TelraTia.BBDrift.Common
{
    using UnityEngine;

    public class InGameServiceLocator : MonoBehaviour
    {
        [SerializeField] private MonoBehaviour[] m_Services;

        private static InGameServiceLocator m_Instance;
        public static InGameServiceLocator Instance => m_Instance;
        public static bool IsInstanceNull => m_Instance == null;

        private void Awake()
        {
            m_Instance = this;
        }

        private void OnDestroy()
        {
            m_Instance = null;
        }

        /// <summary>
        /// Linear scan over m_Services; returns null when no entry matches.
        /// </summary>
        public T GetService<T>() where T : MonoBehaviour
        {
            for (int i = 0; i < m_Services.Length; ++i)
            {
                if (m_Services[i] is T)
                    return m_Services[i] as T;
            }

            return null;
        }
    }
}
