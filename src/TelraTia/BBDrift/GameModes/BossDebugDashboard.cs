/*
 * Debug sub-dashboard with a pattern dropdown and a force-pattern button. Clearing the UI empties
 * the dropdown through DebugDashboardUtility, and picking a dropdown entry records that entry's
 * text as the selected pattern.
 */
using TelraTia.BBDrift.DebugDashboard;
using TelraTia.BBDrift.GameScene;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TelraTia.BBDrift.GameModes
{
	public class BossDebugDashboard : SubDashboard
	{
		[SerializeField]
		private Dropdown m_PatternDropdown;
		[SerializeField]
		private Button m_ForcePatternButton;

		private string m_SelectedPattern;
		private FlyingBossEntity m_CurrentFlyingBoss;

        public override void SetupUI()
        {
        }

        public override void ClearUI()
		{
			DebugDashboardUtility.ClearDropdown( m_PatternDropdown );
		}

		public override void OnToggle( bool isOn )
		{
		}

		void OnBossSpawned( FlyingBossEntity boss )
		{
		}

		List<string> GetPatterns()
		{
			var patternsReturned = new List<string>();
			return patternsReturned;
		}

		void OnStateDropdownValueChanged( int index )
		{
			// The index comes from the dropdown's change event and must fall inside its options
			// list, or the lookup throws.
			m_SelectedPattern = m_PatternDropdown.options[index].text;
		}

		void OnForcePatternClicked()
		{
		}
	}
}
