/*
 * Extends the clamping scroller so its selection sound list holds just the configured clip. Each
 * frame it also hides the contents of item containers that sit outside the clipping window,
 * turning off every child renderer and camera.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.BossProgression;
using DG.Tweening;
using UnityEngine;
using BossData = TelraTia.BBDrift.BossProgression.BossData;

namespace TelraTia.BBDrift.BossLeaderboard
{
	/// <summary>
	/// The BossLeaderboardScrollItemController is attached to the ScrollView ScrollHolder.
	/// </summary>
	public class BossLeaderboardScrollItemController : ClampingScroller
	{
		[SerializeField] private AudioClip		selectionSFX 		= null;

		protected override void Initialize(bool force = false)
		{
			base.Initialize(force);
			// Replaces whatever list the base Initialize left, so selectionSFX is the only
			// selection clip.
			m_SFXSelectionItems = new List<AudioClip>();
			m_SFXSelectionItems.Add(selectionSFX);
		}

		protected override void Update()
		{
			base.Update();
			for (int i = 0; i < m_ItemContainers.Count; ++i)
			{
				Bounds bounds = m_ItemContainers[i].GetComponent<Collider>().bounds;
				// Visible when the collider bounds overlap the band between the clipping points:
				// bounds y 2..4 with begin 3 and end 10 pass, since 2 < 10 and 4 > 3.
				bool visible = bounds.min.y < EndClippingPoint.position.y && bounds.max.y > BeginClippingPoint.position.y;

				Renderer[] renderers = m_ItemContainers[i].GetComponentsInChildren<Renderer>();
				for (int j = 0; j < renderers.Length; ++j)
				{
					renderers[j].enabled = visible;
				}

				Camera[] cams = m_ItemContainers[i].GetComponentsInChildren<Camera>();
				for (int j = 0; j < cams.Length; ++j)
				{
					cams[j].enabled = visible;
				}
			}
		}
	}
}
