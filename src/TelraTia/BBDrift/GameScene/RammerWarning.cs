/*
 * Plays a flash animation across a list of BudgeAnimators one after another. Each step is spaced
 * by m_DelayBetweenAnimations through one BBDriftTimer whose m_OnDone points at Play or, when
 * looping, at Trigger. Setting AnimationDuration fits the cascade into that time by speeding up
 * the animators or spreading out the delay. AimToTarget fans the animators out toward a world
 * point, and ResetTrigger returns them all to the idle clip.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BudgeAnimations;

namespace TelraTia.BBDrift.GameScene
{
	public class RammerWarning : MonoBehaviour
	{
		[SerializeField] protected bool m_PlayIdle = false;
		[SerializeField] protected bool m_InverseOrder = false;
		[SerializeField] protected List<BudgeAnimator> m_Animators = new List<BudgeAnimator>();

		[SerializeField] protected bool m_Loop = false;
		[SerializeField] protected float m_TargetAnimationDuration = 1f;
		public Action<string> m_OnAnimationDone;
		[SerializeField] protected AudioClip m_TriggerSFX;

		private BBDriftTimer m_DelayTimer = new BBDriftTimer(0f);
		private int m_AnimIndex = 0;
		/// <summary>
		/// This stays 0.1 until AnimationDuration is set. In m_FlashAnimationDuration, -1 means the
		/// clip length has not been read yet.
		/// </summary>
		private float m_DelayBetweenAnimations = 0.1f;
		private float m_FlashAnimationDuration = -1f;

		private const string IDLE_ANIM_KEY = "Idle_Off";
		private const string PLAYING_ANIM_KEY = "Flash_On";

		private static readonly float ANIMATION_SPEED_OFFSET = 0.1f;
		private static readonly float X_POSITION_MULTIPLIER_PER_DEGREE = 1.4f;

		public float AnimationDuration
		{
			get
			{
                return m_TargetAnimationDuration;
			}
			set
			{
				m_TargetAnimationDuration = value;

				if (m_FlashAnimationDuration == -1)
				{
					// The flash clip length is read once, from the first animator only, so
					// m_Animators must not be empty and every animator is treated as having that
					// length.
					m_FlashAnimationDuration = m_Animators[0].GetAnimationClipLength(PLAYING_ANIM_KEY);
				}

				if (m_TargetAnimationDuration < m_FlashAnimationDuration)
				{
					// For example, a 0.5 s flash clip with a 0.25 s target gives speed 2 on every
					// animator; a target at or above the clip length gives speed 1.
					float speed = m_FlashAnimationDuration / m_TargetAnimationDuration;

					for (int index = 0; index < m_Animators.Count; index++)
					{
						m_Animators[index].Speed = speed;
					}
				}
				else
				{
					for (int index = 0; index < m_Animators.Count; index++)
					{
						m_Animators[index].Speed = 1;
					}
				}

				// Splits the time left over after one flash across the animators: a 1 s target, a
				// 0.5 s clip and 5 animators give a 0.1 s step.
				m_DelayBetweenAnimations = (m_TargetAnimationDuration - m_FlashAnimationDuration) / m_Animators.Count;
			}
		}

		protected void Update()
		{
			if (m_DelayTimer != null)
			{
				m_DelayTimer.Update();
			}
		}

		public void Trigger()
		{
			// Restarts from the first animator: everything goes back to idle, then Play is
			// scheduled after one step delay.
			ResetTrigger();

			m_DelayTimer.m_OnDone = Play;
			m_DelayTimer.Start(m_DelayBetweenAnimations);
			m_AnimIndex = 0;
			
			if (m_TriggerSFX != null)
			{
				AudioManager.Instance.PlaySFX(m_TriggerSFX);
			}
		}

		public void AimToTarget(Vector2 target)
		{
			// Doubles the signed angle from up to the target, takes away this object's own
			// rotation (normalized to -180..180), and clamps so that parent plus fan stays within
			// 90 degrees. For example, a raw 100 with parent 30 gives 70; 70 + 30 = 100 > 90, so
			// the fan becomes 60.
			float facadeAngle =  2*Vector2.SignedAngle(Vector2.up, target - (Vector2)transform.position);

			float parentAngle = Mathf.DeltaAngle(0, transform.eulerAngles.z);
			facadeAngle -= parentAngle;

			facadeAngle = Mathf.DeltaAngle(0, facadeAngle);

			if (Mathf.Abs(facadeAngle + parentAngle) > 90)
			{
				facadeAngle = Mathf.Sign(facadeAngle) * (90 - Mathf.Abs(parentAngle));
			}

			// Relies on at least two animators. Every animator after the first gets the same local
			// z rotation and an x offset of 1.4 per degree; for example, a 60 degree fan over 4
			// animators gives 20 degrees and x = 28.
			float itemAngle = facadeAngle / (m_Animators.Count - 1);

			for (int index = 1 ; index < m_Animators.Count; index++)
			{
				m_Animators[index].transform.localEulerAngles = new Vector3(0,0,itemAngle);
				m_Animators[index].transform.localPosition = new Vector3(X_POSITION_MULTIPLIER_PER_DEGREE * itemAngle,
																		 m_Animators[index].transform.localPosition.y,
																		 0);
			}
		}

		protected void ResetTrigger()
		{
			Hashtable hashTable = new Hashtable();
			// CLEAR_QUEUE stops each animator and drops its queued clips before idle is played, so
			// clips queued by an earlier cascade are discarded.
			hashTable.Add(BudgeAnimator.eAnimationParameters.CLEAR_QUEUE, true);
			
			for (int index = 0; index < m_Animators.Count; index++)
			{
				m_Animators[index].Stop(hashTable);
				m_Animators[index].Play(IDLE_ANIM_KEY);
			}

			m_DelayTimer.Stop();
			m_AnimIndex = 0;
		}

		/// <summary>
		/// Each call flashes one animator and advances m_AnimIndex, and the timer calls Play again
		/// until it reaches the last animator. That one gets m_OnAnimationDone as its clip-ended
		/// callback and, if looping, schedules Trigger instead of another Play. Calls past the end
		/// do nothing.
		/// </summary>
		protected void Play()
		{
			if (m_Animators.Count > m_AnimIndex)
			{
				Hashtable hashtable = new Hashtable();
				hashtable.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Once);

				if (m_Animators.Count - 1 == m_AnimIndex)
				{
					hashtable.Add(BudgeAnimator.eAnimationParameters.CLIP_ENDED_CALLBACK, m_OnAnimationDone);	

					if (m_Loop)
					{
						m_DelayTimer.m_OnDone = Trigger;
						m_DelayTimer.Start(m_DelayBetweenAnimations);
					}					
				}
				else
				{
					m_DelayTimer.Start(m_DelayBetweenAnimations);					
				}

				// m_InverseOrder walks the list from the end, so the cascade runs from last to
				// first.
				if (m_InverseOrder)
				{
					m_Animators[m_Animators.Count - 1 - m_AnimIndex].Play(PLAYING_ANIM_KEY, hashtable);
				}
				else
				{
					m_Animators[m_AnimIndex].Play(PLAYING_ANIM_KEY, hashtable);
				}

				// With m_PlayIdle, the idle clip is queued to loop on that animator after its
				// flash ends.
				if (m_PlayIdle)
				{
					Hashtable hash = new Hashtable();
					hash.Add(BudgeAnimator.eAnimationParameters.QUEUE, true);
					hash.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);

					if (m_InverseOrder)
					{
						m_Animators[m_Animators.Count - 1 - m_AnimIndex].Play(IDLE_ANIM_KEY, hash);
					}
					else
					{
						m_Animators[m_AnimIndex].Play(IDLE_ANIM_KEY, hash);
					}
				}

				m_AnimIndex++;
			}
		}
	}
}
