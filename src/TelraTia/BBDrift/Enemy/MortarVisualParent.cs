/*
 * Exposes the health bar anchor, tire tracks, animator, shot origin and the laser and missile
 * firing points set on this component as read-only properties, so other code can read these
 * references but cannot reassign them.
 */
using TelraTia.BBDrift.GameScene;
using UnityEngine;

namespace TelraTia.BBDrift.Enemy
{
	public class MortarVisualParent : MonoBehaviour
	{
		[SerializeField] protected Transform m_HealthBarAnchor;
		[SerializeField] protected TireTracks m_TireTracks;
		[SerializeField] protected MortarAnimator m_Animator;

		[SerializeField] protected Transform m_ShotOrigin;

		/// <summary>
		/// The inspector groups the firing points under a "Firing" header, with space above them.
		/// </summary>
		[Space, Header("Firing")]
		[SerializeField] protected Transform m_LaserFiringLocation;
		[SerializeField] protected Transform m_LeftMissileLocation;
		[SerializeField] protected Transform m_RightMissileLocation;

		public Transform LaserFiringLocation
		{
			get { return m_LaserFiringLocation; }
		}

		public Transform LeftMissileFiringLocation
		{
			get { return m_LeftMissileLocation; }
		}

		public Transform RightMissileFiringLocation
		{
			get { return m_RightMissileLocation; }
		}

		public Transform ShotOrigin
		{
			get { return m_ShotOrigin; }
		}

		public TireTracks TireTracks
		{
			get { return m_TireTracks; }
		}

		public Transform HealthBarAnchor
		{
			get { return m_HealthBarAnchor; }
		}

		public MortarAnimator Animator
		{
			get { return m_Animator; }
		}
	}
}
