/*
 * A distance state that adds no behaviour beyond its base class.
 */
using UnityEngine;

namespace TelraTia.BBDrift.GameModes
{
    public class GameModeEmptyState : GameModeDistanceState
    {
        public GameModeEmptyState() : base()
        {

        }
    }
}
