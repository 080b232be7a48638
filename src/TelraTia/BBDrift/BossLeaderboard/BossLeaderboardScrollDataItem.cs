using DG.Tweening;
using UnityEngine;

namespace TelraTia.BBDrift.BossLeaderboard
{
	/// <summary>
	/// Scrolling data for BossLeaderboardScrollDataItem.
	/// We don't need anymore overrides to ScrollDataItem at this time.
	/// </summary>
	public class BossLeaderboardScrollDataItem : ScrollDataItem
	{
		/// <summary>
		/// Panel filled with this entry's boss data, assigned in the inspector.
		/// </summary>
		[SerializeField] private BossLeaderboardPanel m_BossPanel	= null;

		public BossLeaderboardPanel BossPanel { get { return m_BossPanel; } }
	}
}
