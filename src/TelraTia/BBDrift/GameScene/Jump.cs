/*
 * Drives a jump ramp: entering the trigger starts a jump. Each frame, the player's progress along
 * y toward the landing point is eased, fed through the jump curve and turned into a height that
 * scales the car up. When the car reaches the landing point's y, the scale resets, the car lands
 * and the camera shakes harder for higher jumps.
 */
using DG.Tweening;
using DG.Tweening.Core.Easing;
using UnityEngine;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameScene
{
	public class Jump : GameEntityTrigger
	{
		// constants
		private const float SCALE_AT_TEN_METERS = 1.5f;
		private const float TEN_METERS = 10f;

		private const float BASE_SHAKE_INTENSITY = 0.1f;
		private const float SHAKE_INTENSITY_HEIGHT_SCALING_RATIO = 0.2f;
		private const float SHAKE_DURATION = 1f;

		private const string LANDING_POSITION_KEY = "LANDING_POSITION_KEY";
		private const string JUMP_HEIGHT_KEY = "JUMP_HEIGHT_KEY";
		private const string APOGEE_RATIO_KEY = "APOGEE_RATIO_KEY";
		
		[Tooltip("Jump arc's highest point")]
		[SerializeField]
		protected float m_JumpApogee = 10f;
		[SerializeField]
		protected AnimationCurve m_JumpCurve;

		[SerializeField]
		protected Transform m_LandingPosition;
		[SerializeField]
		private Ease m_EaseType = Ease.OutQuad;

		private bool m_IsJumping;
		private float m_Distance = TEN_METERS;
		private EaseFunction m_EaseFunction;

		protected void Update()
		{
			if (m_IsJumping)
				SetPlayerHeight();
		}

		protected override void InternalInit()
		{
			base.InternalInit();

			m_EaseFunction = EaseManager.ToEaseFunction(m_EaseType);
			// Both values are unboxed without checks, so the data must hold a Vector3 and a float
			// under these keys.
			m_LandingPosition.localPosition = (Vector3)Data[LANDING_POSITION_KEY];
			m_JumpApogee = (float)Data[JUMP_HEIGHT_KEY];
			// Vertical gap from ramp to landing point; SetPlayerHeight measures progress against
			// it.
			m_Distance = m_LandingPosition.position.y - transform.position.y;
			m_IsJumping = false;
		}

		public override void OnTriggerEnter2D(Collider2D other)
		{
			base.OnTriggerEnter2D(other);
			m_IsJumping = true;
			PlayerCar.OnJump();
		}

		protected void SetPlayerHeight()
		{
			float newDistance = m_LandingPosition.position.y - PlayerCar.transform.position.y;

			if (newDistance <= 0f)
			{
				OnLanding();
				return;
			}

			// Progress runs from 0 at the ramp to 1 at the landing point and is eased over a
			// duration of 1.
			float ratio = 1f - Mathf.Clamp01(newDistance / m_Distance);
			float percentage = EaseManager.Evaluate(m_EaseType, m_EaseFunction, Mathf.Clamp01(ratio), 1f, 0f, 0f);
			float currentApogee = m_JumpApogee * m_JumpCurve.Evaluate(percentage);
			// Height maps linearly to scale: 10 units give 1.5 and 4 units give 1.2.
			float scale = 1f + (SCALE_AT_TEN_METERS - 1f) * (currentApogee / TEN_METERS);
			PlayerCar.transform.localScale = new Vector3(scale, scale, 1f);
		}

		protected void OnLanding()
		{
			PlayerCar.transform.localScale = Vector3.one;
			m_IsJumping = false;
			PlayerCar.OnLand();

			// Shake grows with apogee: apogee 10 gives 0.1 + 1 * 0.2 = 0.3 for 1 second.
			InGameServiceLocator.Instance.GetService<CamerasController>().Shake(BASE_SHAKE_INTENSITY + (m_JumpApogee / TEN_METERS) * SHAKE_INTENSITY_HEIGHT_SCALING_RATIO, SHAKE_DURATION);
		}
	}
}
