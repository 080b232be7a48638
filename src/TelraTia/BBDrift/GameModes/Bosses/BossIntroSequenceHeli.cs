/*
 * An info panel that spins an optional rotor transform at 1080 degrees per second from the physics
 * update loop. It registers with the PhysicsUpdateController in Awake and unregisters in
 * OnDestroy, but only if the service locator and controller still exist then.
 */
using UnityEngine;

using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;

namespace TelraTia.BBDrift.GameModes.Bosses
{
	public class BossIntroSequenceHeli : InGameInfoPanel, IPhysicsUpdate
	{
		public Transform m_Rotor;
		
		private Vector3 m_RotorCurrentRotation = Vector3.zero;

		protected override void Awake()
		{
			base.Awake();

			InGameServiceLocator.Instance.GetService<PhysicsUpdateController>().RegisterBehaviour(this);
		}

		protected void OnDestroy()
		{
			if(!InGameServiceLocator.IsInstanceNull)
			{
				var physicsController = InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();
				
				if(physicsController != null)
				{
					physicsController.UnregisterBehaviour(this);
				}
			}
		}
		
		public void OnPhysicsUpdate()
		{
			if(m_Rotor != null)
			{
				RotateRotor();
			}
		}

		private void RotateRotor()
		{
			// The modulo keeps the angle in [0, 360). For example, at deltaTime 0.02 each call
			// adds 21.6 degrees, so 350 becomes 371.6 % 360 = 11.6.
			m_RotorCurrentRotation.z = (m_RotorCurrentRotation.z + (1080f * Time.deltaTime)) % 360;
			
			m_Rotor.localEulerAngles = m_RotorCurrentRotation;
		}
	}
}
