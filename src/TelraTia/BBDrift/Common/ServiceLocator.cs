using UnityEngine;
using TelraTia.BBDrift.ExecutionOrder;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// Static holder for a single Highlighter. Null until a highlighter registers.
    /// </summary>
    public class ServiceLocator
    {
        // Local singleton pointer to the highlighter service instance
        private static Highlighter m_Highlighter;

        // Provides access to the Highlighter service
        public static Highlighter Highlighter
        {
            get { return m_Highlighter; }
        }

        // Called by the Highlighter service to register itself with the ServiceLocator
        public static void RegisterHighlighter(Highlighter highlighter)
        {
            // Overwrites any earlier registration without notice.
            m_Highlighter = highlighter;
        }

        // Called by the Highlighter service to un-register itself from the ServiceLocator
        public static void UnRegisterHighlighter(Highlighter highlighter)
        {
            // Clears only if the caller is the one registered, so a late unregister from an old
            // highlighter cannot remove a newer one.
            if (highlighter == m_Highlighter)
            {
                m_Highlighter = null;
            }
        }
    }
}
