/*
 * A base for boss timeline sequences that drives its PlayableDirector by hand each frame, with
 * scaled or unscaled time. BeginSequence waits an optional delay. StartSequence then plays the
 * timeline from zero and rearms the same timer for the timeline's duration plus m_EndDelay, after
 * which OnSequenceComplete runs the caller's callbacks once and clears them.
 */
using System;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

namespace TelraTia.BBDrift.GameModes.Bosses
{
	public abstract class BossSequence : MonoBehaviour
	{
		[SerializeField] protected PlayableDirector m_Timeline;
		[SerializeField] protected PlayableAsset m_Sequence;

		protected const float END_DELAY = 1.0f;

		protected Action m_OnSequenceComplete;
		
		protected BBDriftTimer m_DelayTimer = new BBDriftTimer(0);

		protected bool m_UseScaledTime = true;
		protected float m_EndDelay = END_DELAY;

		public bool UseScaledTime
		{
			get{ return m_UseScaledTime; }
			set
			{
				m_UseScaledTime = value;
				m_DelayTimer.UseScaledTime = value;
			}
		}

		protected virtual void Awake()
		{
			// In Manual update mode the director advances only through Update below; time 0 is
			// applied once here before it is stopped.
			m_Timeline.time = 0;
			m_Timeline.timeUpdateMode = DirectorUpdateMode.Manual;

			m_Timeline.Evaluate();
			m_Timeline.Stop();
		}

		protected virtual void Update()
		{
			if(m_Timeline.state == PlayState.Playing)
			{
				// Time advances only while Playing. UseScaledTime picks deltaTime or
				// unscaledDeltaTime, so the timeline can keep running when Time.timeScale is 0.
				m_Timeline.time += m_UseScaledTime ? Time.deltaTime : Time.unscaledDeltaTime;
				m_Timeline.Evaluate();
			}

			m_DelayTimer.Update();
		}

		public virtual void BeginSequence(string bossName, string localizedKey = "", Action onSequenceComplete = null, float delay = 0)
		{
			// Callbacks build up across calls until OnSequenceComplete fires and clears them.
			// bossName and localizedKey are not used here.
			m_OnSequenceComplete += onSequenceComplete;

			if(m_Timeline != null && m_Sequence != null)
			{
				m_DelayTimer.m_OnDone += StartSequence;
				m_DelayTimer.Start(delay);
			}
			else
			{
				// With no director or asset, the callbacks run at once and the delay is skipped.
				OnSequenceComplete();
			}
		}

		private void StartSequence()
		{
			m_DelayTimer.m_OnDone -= StartSequence;

			m_Timeline.time = 0;
			m_Timeline.Evaluate();
			m_Timeline.Play(m_Sequence);

			// For example, a 3.2 s timeline with the default 1.0 s end delay completes 4.2 s after
			// it starts playing.
			m_DelayTimer.Start((float)m_Timeline.duration + m_EndDelay);
			m_DelayTimer.m_OnDone += OnSequenceComplete;
		}

		protected virtual void OnSequenceComplete()
		{
			m_DelayTimer.m_OnDone -= OnSequenceComplete;

			if(m_OnSequenceComplete != null)
			{
				m_OnSequenceComplete();
				m_OnSequenceComplete = null;
			}
		}
	}
}
