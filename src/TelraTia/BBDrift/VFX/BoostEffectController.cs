/*
 * Plays a boost particle effect for the player car, choosing the robot or car particle system from
 * the car context's IsRobot flag. The car is fetched lazily from the game mode context the first
 * time it is needed. While tracking, the effect moves to the car's position every frame. Disabling
 * the component stops tracking and hides both particle systems.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using UnityEngine;

namespace TelraTia.BBDrift.VFX
{
	public class BoostEffectController : MonoBehaviour
	{
		[SerializeField]
		protected ParticleSystem m_CarVFXParticleSystem;

		[SerializeField]
		protected ParticleSystem m_RobotVFXParticleSystem;

		protected bool m_IsEffectTracking;
		protected GameModeContext m_GameModeContext;
		protected PlayerCar m_PlayerCar;

		[SerializeField]
		protected bool m_ShouldEffectTrack = true;

		protected virtual void OnDisable()
		{
			m_IsEffectTracking = false;
			m_CarVFXParticleSystem.gameObject.SetActive(false);
			m_RobotVFXParticleSystem.gameObject.SetActive(false);
		}

		protected virtual void Update()
		{
			// Tracking starts only after ActivateParticleSystem, and only if m_ShouldEffectTrack
			// is set.
			if (m_IsEffectTracking)
			{
				if (m_PlayerCar == null)
				{
					InitPlayerCar();
				}

				transform.position = m_PlayerCar.transform.position;
			}
		}

		public void ActivateParticleSystem()
		{
			if (m_PlayerCar == null)
			{
				InitPlayerCar();
			}

			if (m_PlayerCar.Context.IsRobot)
			{
				if (!m_RobotVFXParticleSystem.gameObject.activeInHierarchy)
				{
					m_RobotVFXParticleSystem.gameObject.SetActive(true);
				}

				m_RobotVFXParticleSystem.Play();
			}
			else
			{
				if (!m_CarVFXParticleSystem.gameObject.activeInHierarchy)
				{
					m_CarVFXParticleSystem.gameObject.SetActive(true);
				}

				m_CarVFXParticleSystem.Play();
			}

			// With m_ShouldEffectTrack off, the effect keeps playing where it already is instead
			// of following the car.
			m_IsEffectTracking = m_ShouldEffectTrack;
		}

		private void InitPlayerCar()
		{
			if (m_PlayerCar == null)
			{
				m_PlayerCar = InGameServiceLocator.Instance.GetService<GameModeContext>().PlayerCar;
			}
		}
	}
}
