#region

using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Utilities;
using UnityEngine;

#endregion

namespace TelraTia.BBDrift.GameModes
{
    /// <summary>
    /// Distance/Starting game mode class.
    /// </summary>
    public class GameModeStartingState : GameModeDistanceState
    {
    }
}
