using System.Collections.Generic;
using TelraTia.BBDrift.MainMenu;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The boosts screen: a tab per boost, shown at the boost's level once the view is loaded. An upgrade in one tab
    /// refreshes the buttons of all of them, as it changes what the player can still afford.
    /// </summary>
    public class BoostsView : View
    {
        #region Variables

        /// <summary>
        /// The icon sprite of each boost.
        /// </summary>
        public static readonly Dictionary<CarUtilities.ePickup, string> BOOST_TO_ICON = new Dictionary<CarUtilities.ePickup, string>
        {
            { CarUtilities.ePickup.MAGNET_PICKUP, "Boost_Magnet" },
            { CarUtilities.ePickup.REPAIR_PICKUP, "Boost_Repair" },
            { CarUtilities.ePickup.DAMAGE_PICKUP, "Boost_Damage" },
            { CarUtilities.ePickup.SCORE_PICKUP, "Boost_Score" },
            { CarUtilities.ePickup.TRI_SHOT_PICKUP, "Boost_TriShot" },
            { CarUtilities.ePickup.LASER_PICKUP, "Boost_Laser" },
            { CarUtilities.ePickup.SHIELD_PICKUP, "Boost_Shield" },
            { CarUtilities.ePickup.HOMING_PICKUP, "Boost_Homing" }
        };

        [SerializeField]
        private BoostTab[] m_Tabs;

        #endregion

        #region View Life

        public override void OnViewLoaded(Dictionary<string, object> parameters)
        {
            base.OnViewLoaded(parameters);

            foreach (BoostTab tab in m_Tabs)
            {
                tab.Init(BoostDataManager.Instance.PickupLevel(tab.Type), null, this);
            }
        }

        #endregion

        #region Public Methods

        public void RefreshButtons()
        {
            foreach (BoostTab tab in m_Tabs)
            {
                tab.RefreshButtons();
            }
        }

        #endregion
    }
}
