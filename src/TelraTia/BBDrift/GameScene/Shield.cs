using System;
using UnityEngine;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes;

/// <summary>
/// Shield Subclass of Boost Component
/// </summary>
namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Shield Boost Class
    /// </summary>
    public class Shield : Boost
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
                // The pickup level indexes the config array, so it must be within its bounds. The
                // value is read on every access.
                return Singleton<ConfigLoader>.Instance.BoostConfig.ActiveConfig.ShieldDuration[Singleton<BoostDataManager>.Instance.PickupLevel(m_PickupType)];
            }
        }

        /// <summary>
        /// Shield type property
        /// </summary>
        /// <value>Shield Type</value>
        public override eType BoostType
        {
            get
            {
                return eType.SHIELD;
            }
        }
        #endregion

        /// <summary>
        /// Initializes the shield.  In addition to the base call, sets the scale of the shield pulled from the chracter currently being used.
        /// </summary>
        /// <param name="colorizer">Color shield to match car</param>
        public override void Initialize(ColorizeController colorizer, eGameModeStateId segmentState = null)
        {
            // Any segment state passed in is discarded; the base always receives null.
            base.Initialize(colorizer, null);

            // Set after the base call, so the shield scale always comes from the current
            // character.
            m_EffectScale = PlayerCar.Context.CurrentCharacterData.ShieldScale;
        }

    }
}
