// The menus' other screens and popups, built in code as their prefabs hold them (the assets are not in this
// repository): missions, boosts, the message boxes, the narrative, the game over and the run's pause menu.
using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.GameOver;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.MainMenu;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Utilities.Animations;
using TelraTia.BBDrift.WorldWideEvents;
using UnityEngine;

namespace BBDrift.Scenes
{
    public static partial class Prefabs
    {
        private const int BOOST_LEVELS = 5;

        private static void RegisterMenuScreens()
        {
            MissionsView missions = Prefab<MissionsView>("Missions");
            StandIn.RegisterResource("Prefabs/Views/MISSIONS", Fill(missions, MissionDataManager.MISSION_COUNT).gameObject);

            RegisterBoosts();

            foreach ((string key, string[] actions) in new[] { ("MESSAGE_BOX_POPUP", new[] { "CLOSE" }), ("YES_NO_MESSAGE_BOX_POPUP", new[] { "YES", "NO" }) })
            {
                MessageBoxView box = Prefab<MessageBoxView>(key);
                foreach (string action in actions)
                {
                    ActionButton(box, action, action);
                }
                StandIn.RegisterResource("Prefabs/Views/" + key, Fill(box).gameObject);
            }

            StandIn.RegisterResource("Prefabs/Views/NARRATIVE_POPUP", Fill(Prefab<NarrativePopupView>("Narrative"), typeof(TextOutline)).gameObject);

            GameOverPopupView gameOver = Prefab<GameOverPopupView>("GameOver");
            ActionButton(gameOver, "m_HomeButton", "GO_TO_CHARACTER_SELECT");
            StandIn.RegisterResource("Prefabs/Views/GAME_OVER", Fill(gameOver).gameObject);
        }

        /// <summary>
        /// The game scene's pause menu, asleep until a pause: its sequences, texts and panels (two of each listed), the
        /// event's icon, and the home button, the flow's way back to the character select.
        /// </summary>
        public static PauseMenu PauseMenu(GameObject parent)
        {
            PauseMenu menu = Child<PauseMenu>(parent, "PauseMenu");
            menu.gameObject.SetActive(false);
            SetField(menu, "m_EventIcon", Fill(Child<EventIcon>(menu.gameObject, "EventIcon")));
            SetField(menu, "m_HomeButton", ActionButton(menu, "m_HomeButton", "GO_TO_CHARACTER_SELECT").gameObject);
            return Fill(menu, 2, typeof(MenuFrame));
        }

        /// <summary>
        /// The boosts screen of BOOSTS: a tab for each boost, with its icon, its notches (one a level), its cost and its
        /// upgrade buttons for coins and for crystals; the menu atlas holds the icons and the notches' looks.
        /// </summary>
        private static void RegisterBoosts()
        {
            BoostsView view = Prefab<BoostsView>("Boosts");
            AlriLixAtlasData atlas = Atlas("Menu", new[] { "Locked", "Empty", "Full" }.Concat(BoostsView.BOOST_TO_ICON.Values).ToArray());
            var tabs = new List<BoostTab>();
            foreach (KeyValuePair<CarUtilities.ePickup, string> boost in BoostsView.BOOST_TO_ICON)
            {
                BoostTab tab = Child<BoostTab>(view.gameObject, boost.Key.ToString());
                var notches = new List<AlriLix>();
                for (int i = 0; i <= BOOST_LEVELS; i++)
                {
                    AlriLix sprite = Child<AlriLix>(tab.gameObject, i == 0 ? "m_BoostIcon" : "Notch" + i);
                    sprite.gameObject.AddComponent<MeshFilter>();
                    SetField(sprite, "m_AtlasData", atlas);
                    notches.Add(sprite);
                }
                SetField(tab, "m_Type", boost.Key);
                SetField(tab, "m_BoostIcon", notches[0]);
                SetField(tab, "m_Notches", notches.GetRange(1, BOOST_LEVELS));
                SetField(tab, "m_FullNotches", new[] { "Full" });
                SetField(tab, "m_EmptyNotch", "Empty");
                SetField(tab, "m_LockedNotch", "Locked");
                SetField(tab, "m_ParticleColors", new List<BoostTab.sParticleColor>());
                tabs.Add(Fill(tab, typeof(PulseAlpha)));
            }
            SetField(view, "m_Tabs", tabs.ToArray());
            StandIn.RegisterResource("Prefabs/Views/BOOSTS", view.gameObject);
        }
    }
}
