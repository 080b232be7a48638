using TelraTia.BBDrift.Common;
using UnityEngine;

namespace TelraTia.BBDrift.GameModes
{
    /// <summary>
    /// A game mode whose main part ends after a set distance: the segment units laid while it runs its main part.
    /// </summary>
    public class GameModeDistanceState : GameModeState
    {
        /// <summary>
        /// The length of the main part in segment units, unless the game-mode config overrides it.
        /// </summary>
        [SerializeField] protected int m_LengthInUnits = 8;

        protected int m_TargetLengthInUnits;
        protected int m_TravelledUnits;

        public GameModeDistanceState() : base()
        {
        }

        /// <summary>
        /// The length the next run of this mode lasts, in segment units; a negative one keeps the mode's own.
        /// </summary>
        public int LengthOverride { get; set; } = -1;

        public override float RemainingDistanceInUnits
        {
            get { return Mathf.Max(0, m_TargetLengthInUnits - m_TravelledUnits); }
        }

        public override void OnBegin()
        {
            m_TravelledUnits = 0;
            m_TargetLengthInUnits = LengthOverride >= 0 ? LengthOverride : m_LengthInUnits;

            base.OnBegin();
        }

        public override void OnSegmentSpawned(int segmentUnitLength, Segment segment)
        {
            base.OnSegmentSpawned(segmentUnitLength, segment);

            if (m_TransitionState == eTransitionState.MAIN)
            {
                m_TravelledUnits += segmentUnitLength;
            }
        }

        protected override bool IsMainConditionComplete()
        {
            return m_TravelledUnits >= m_TargetLengthInUnits;
        }

        /// <summary>
        /// A biome transition for which the mode lays no segment is over at once.
        /// </summary>
        protected override bool IsBiomeTransitionComplete()
        {
            return base.IsBiomeTransitionComplete() || GetActiveSegments() == null;
        }
    }
}
