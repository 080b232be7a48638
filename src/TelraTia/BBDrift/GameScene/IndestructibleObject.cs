using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene.Health;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Extends GameEntityCollidable. Indestructible object that the player can collide with to take damage and to be slowed down.
    /// </summary>
    public class IndestructibleObject : GameEntityCollidable
    {
    }
}
