/*
 * Asset data for a bomb pattern: a list of 2D positions plus a drop height that defaults to 50
 * units unless edited.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    [CreateAssetMenu(fileName = "BombPattern", menuName = "ScriptableObjects/TBBDrift/BombPattern", order = 5)]
    public class BombPattern : ScriptableObject
    {
        private const float BOMB_DROP_HEIGHT = 50f;

        public List<Vector2> m_Positions = new List<Vector2>();
        public float DropHeight = BOMB_DROP_HEIGHT;
    }
}
