using System;
using UnityEngine;
using TelraTia.BBDrift.Common;

/// <summary>
/// TriShot Subclass of Boost Component
/// </summary>
namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// TriShot Boost Class
    /// </summary>
    public class TriShot : Boost
    {

        #region Public Properties

        /// <summary>
        /// Property to get the Boost Duration
        /// </summary>
        /// <value>Boost Duration</value>
        public override float Duration
        {
            get
            {
                // The pickup level indexes the config array and must be in range. Level changes
                // apply from the next read.
                return Singleton<ConfigLoader>.Instance.BoostConfig.ActiveConfig.TriShotDuration[Singleton<BoostDataManager>.Instance.PickupLevel(m_PickupType)];
            }
        }

        /// <summary>
        /// TriShot type property
        /// </summary>
        /// <value>TriShot Type</value>
        public override eType BoostType
        {
            get
            {
                return eType.TRI_SHOT;
            }
        }
        #endregion
    }
}
