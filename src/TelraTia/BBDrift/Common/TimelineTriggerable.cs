/*
 * A Triggerable that first plays m_Sequence on its PlayableDirector and then toggles the base
 * class's objects; on reset it stops the director.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;
using TelraTia.BBDrift.GameScene;

namespace TelraTia.BBDrift.Common
{
	public class TimelineTriggerable : Triggerable
	{
		[SerializeField] protected PlayableDirector m_Timeline;
		[SerializeField] protected PlayableAsset m_Sequence;

		public override void Trigger(GameEntity ge, params UnityEngine.Object[] parameters)
		{
			m_Timeline.Play(m_Sequence);

			base.Trigger(ge, parameters);
		}

		/// <summary>
		/// This only stops the timeline. It does not call base.ResetTrigger, so the objects toggled
		/// by Trigger keep their triggered state.
		/// </summary>
		public override void ResetTrigger()
		{
			m_Timeline.Stop();
		}
	}
}
