using System;
using UnityEngine;

namespace TelraTia.BBDrift.Character
{
    /// <summary>
    /// Relays the signals of the character's upgrade (evolve or unlock) timeline: the timeline's signal receiver calls
    /// the public methods below at their marks, and each raises its event.
    /// </summary>
    public class StatDisplayUpgradeTimelineEvents : MonoBehaviour
    {
        public event Action OnSequenceStarted;
        public event Action OnSequenceEnded;
        public event Action OnUpdateLevel;
        public event Action OnFadeInStats;
        public event Action OnUpdateBlasterStat;
        public event Action OnUpdateArmourStat;

        /// <summary>
        /// Whether the sequence started since the last <see cref="ResetSequence"/> has reached its end.
        /// </summary>
        public bool IsSequenceEnded { get; private set; }

        public void ResetSequence()
        {
            IsSequenceEnded = false;
        }

        #region Timeline Signals

        public void SequenceStarted()
        {
            Raise(OnSequenceStarted);
        }

        public void SequenceEnded()
        {
            IsSequenceEnded = true;
            Raise(OnSequenceEnded);
        }

        public void UpdateLevel()
        {
            Raise(OnUpdateLevel);
        }

        public void FadeInStats()
        {
            Raise(OnFadeInStats);
        }

        public void UpdateBlasterStat()
        {
            Raise(OnUpdateBlasterStat);
        }

        public void UpdateArmourStat()
        {
            Raise(OnUpdateArmourStat);
        }

        #endregion

        private static void Raise(Action signal)
        {
            if (signal != null)
            {
                signal();
            }
        }
    }
}
