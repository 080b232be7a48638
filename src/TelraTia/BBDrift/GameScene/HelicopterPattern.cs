/*
 * Asset data for a flying boss pattern. It holds linked entities plus separate pattern lists for
 * helicopter movement and for plane charging and bombing runs, and a hidden flag tells the editor
 * which kind it is.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    [CreateAssetMenu(fileName = "HelicopterPattern", menuName = "ScriptableObjects/TBBDrift/HelicopterPattern", order = 11)]
    public class HelicopterPattern : ScriptableObject
    {
        /// <summary>
        /// Used only by editor 
        /// </summary>
        [HideInInspector]
        public bool m_IsPlane;

        #region Shared Behaviors
        public List<FlyingBossEntity> m_LinkedList = new List<FlyingBossEntity>();
        #endregion
        #region Helicopter Specific
        public List<FlyingBossEntity.sPattern> m_Patterns = new List<FlyingBossEntity.sPattern>();
        #endregion
        #region Plane specific
        public List<PlaneEntity.sChargePattern> m_ChargingPatterns = new List<PlaneEntity.sChargePattern>();
        public List<PlaneEntity.sBombimgPattern> m_BombingPatterns = new List<PlaneEntity.sBombimgPattern>();
        #endregion
    }
}
