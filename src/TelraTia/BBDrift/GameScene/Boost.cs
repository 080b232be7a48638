using UnityEngine;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameScene
{
	/// <summary>
	/// Base for powerups that gives players a buff/boost.
	/// </summary>
	public abstract class Boost : Pickup
	{
		// Types //
		[System.Flags]
		public enum eType
		{
			/// <summary>
			/// Each type is its own bit, so several active boosts can be OR'ed into one mask, as
			/// passed in activeBoosts. NONE has no bits set.
			/// </summary>
			NONE      = 0,
			MAGNET    = 1 << 0,
			SHIELD    = 1 << 1,
			HOMING    = 1 << 2,
			TRI_SHOT  = 1 << 3,
			LASER     = 1 << 4,
			SCORE     = 1 << 5,
			DAMAGE    = 1 << 6,
		}

		// Properties //
		public bool HasBoostBeenCollected = false;
		public bool IsEffectDone { get; private set; }
		public float RemainingTime { get { return m_DurationTimer.TimeLeft; } }
		public abstract eType BoostType { get; }
		public virtual float Duration { get; }
		/// <summary>
		/// The instance ID makes the key unique per boost object, so stopping one boost's loop
		/// never stops another of the same type.
		/// </summary>
		protected string GetLoopingEffectKey => GetType().Name + "_" + GetInstanceID();
		public override bool DoNoUnloadWithSegment
		{
			get
			{
				// Keeps the boost loaded while its timer is running, even if its segment would
				// otherwise unload.
				return !IsEffectDone && m_DurationTimer != null && m_DurationTimer.IsStarted && !m_DurationTimer.IsDone;
			}
		}

		// Editor References //
		[Header("Boost SFX")]
		[SerializeField] protected AudioClip m_StartSFX = null;
		[SerializeField] protected AudioClip m_LoopSFX = null;
		[SerializeField] protected AudioClip m_EndSFX = null;

		// Member Data //
		// The duration that the effect should last.
		private BBDriftTimer m_DurationTimer = null;
		private PlayerBoostVisual m_PlayerVisual = null;
		protected float m_EffectScale = 1f;

		// Public Functions //
		/// <summary>
		/// Updates the boost after Start has been called. Make sure that the derived class also calls the base if it overrides this.
		/// </summary>
		public virtual void UpdateBoost()
		{
			// Does nothing until StartBoostEffect has created the timer.
			if ( m_DurationTimer != null )
			{
				m_DurationTimer.Update();

				if ( m_PlayerVisual != null )
				{
					m_PlayerVisual.UpdateVisual( m_DurationTimer.TimeLeft );
				}

				if ( m_DurationTimer.IsDone )
				{
					// Set before OnBoostFinished so overrides already see the effect as done.
					IsEffectDone = true;

					OnBoostFinished();
				}
			}
		}

		/// <summary>
		/// Initializes the values to state that the effect has already started.
		/// </summary>
		/// <param name="visual">The visuals to show when boost is activated.</param>
		/// <param name="activeBoosts">All the other active boosts.</param>
		public void StartBoostEffect( PlayerBoostVisual visual = null, eType activeBoosts = eType.NONE )
		{
			m_PlayerVisual = visual;

			if ( m_PlayerVisual != null )
			{
				m_PlayerVisual.InitializeVisual( m_EffectScale );
				m_PlayerVisual.StartVisual();
			}

			IsEffectDone = false;

			// A new timer is created on every start, so any earlier timer is dropped. If Duration
			// is not overridden it is 0.
			m_DurationTimer = new BBDriftTimer( Duration, true );
			m_DurationTimer.Start();

			OnBoostStarted(activeBoosts);
		}

		/// <summary>
		/// Forces the boost to stop.
		/// </summary>
		public virtual void ForceEndBoost()
		{
			IsEffectDone = true;
			// Requires StartBoostEffect to have run first, because the timer is only created
			// there.
			m_DurationTimer.Stop();

			OnBoostFinished();
		}

		/// <summary>
		/// Refreshes the boost with its initial duration.
		/// </summary>
		public virtual void RefreshBoost()
		{
			if ( m_DurationTimer != null )
			{
				m_DurationTimer.Stop();
				// Restarts from the full Duration instead of adding to the time left.
				m_DurationTimer.Start( Duration );

				if ( m_PlayerVisual != null )
				{
					m_PlayerVisual.RefreshVisual();
				}
			}
		}

		/// <summary>
		/// Callback for when another boost has started.
		/// </summary>
		/// <param name="boostType">The type of the boost that started.</param>
		public virtual void OnOtherBoostStarted(eType boostType)
		{
		}

		/// <summary>
		/// Callback for when another boost has ended.
		/// </summary>
		/// <param name="boostType">The type of the boost that ended.</param>
		public virtual void OnOtherBoostEnded(eType boostType)
		{
		}

		/// <summary>
		/// Clears out any data when the object is removed.
		/// </summary>
		public override void OnRemoved()
		{
			HasBoostBeenCollected = false;
			
			base.OnRemoved();
		}

		/// <summary>
		/// Function called after the boost is collected to do any needed updates.
		/// </summary>
		protected virtual void OnBoostStarted(eType activeBoosts)
		{
			HasBoostBeenCollected = true;

			StartSFX(activeBoosts);
		}

		/// <summary>
		/// Callback for when the boost has finished executing.
		/// </summary>
		protected virtual void OnBoostFinished()
		{
			// Cleared so OnRemoved and OnBoostStarted see the same state however the boost ended.
			HasBoostBeenCollected = false;
			AudioManager.Instance.StopLoopingSFX( GetLoopingEffectKey, false );

			if ( m_PlayerVisual != null )
			{
				m_PlayerVisual.StopVisual( 1f );
			}
		}

		protected virtual void StartSFX(eType activeBoosts)
		{
			AudioManager.Instance.PlayLoopingSFX(GetLoopingEffectKey, m_StartSFX, m_LoopSFX, m_EndSFX, 1, false);
		}
	}
}
