/*
 * Sweeps each firing component through m_SprinklerArc degrees from its initial z rotation, rewinds
 * to zero at m_RewindSpeed, and then sweeps again. A volley fires at the start of each sweep. A
 * delay timer sized to fit m_ProjectilesPerShot volleys into one sweep repeats the fire, and it is
 * stopped when the sweep ends unless ShootDuringRewind is set. Rotation advances on each physics
 * update and also when the turret becomes visible.
 */
namespace TelraTia.BBDrift.GameScene
{
    using Common;
    using UnityEngine;

    public class SprinklerTurret : BaseTurret
    {
        #region Constants
        private const float MAX_ROTATION_SPEED = 1000.0f;
        private const int MIN_ARC = 1;
        private const int MAX_ARC = 359;
        #endregion

        #region Inspector variables
        [Range(1, MAX_ROTATION_SPEED), SerializeField]
        private float m_TurretRotationSpeed;

        [Range(1, MAX_ROTATION_SPEED), SerializeField]
        private float m_RewindSpeed;

        [Range(MIN_ARC, MAX_ARC), SerializeField]
        private int m_SprinklerArc;

        [SerializeField]
        private int m_ProjectilesPerShot;

        [SerializeField]
        private bool m_IsClockwise = true;

        [SerializeField]
        private bool ShootDuringRewind = false;
        #endregion

        #region Inner variables
        private BBDriftTimer m_ProjectileDelayTimer;
        private float[] m_InitialRotations;
        private Vector3 m_CurrentRotation;
        private bool m_IsRotating;
        #endregion

        protected override void Awake()
        {
            base.Awake();
            m_InitialRotations = new float[m_FiringComponents.Length];
            for(int i = 0; i != m_FiringComponents.Length; i++)
            {
                // Captured once, so every sweep and every Init offset from the authored rotations
                // instead of adding to earlier ones.
                m_InitialRotations[i] = m_FiringComponents[i].transform.localRotation.eulerAngles.z;
            }
        }

        protected override void BecameVisible()
        {
            RotateTurret();
            base.BecameVisible();
        }

        public override void OnPhysicsUpdate()
        {
            RotateTurret();
            base.OnPhysicsUpdate();
        }

        public override void Init()
        {
            base.Init();

            m_IsRotating = false;
            m_CurrentRotation = Vector2.zero;

            // Init turret
            float projectilesDelay = Mathf.Abs(m_SprinklerArc * (1f / m_TurretRotationSpeed) / m_ProjectilesPerShot);
            // The delay is the sweep time divided by the number of volleys: a 90 degree arc at 180
            // degrees per second with 5 projectiles gives 0.1 s.
            m_ProjectileDelayTimer = new BBDriftTimer(projectilesDelay, true);
            m_ProjectileDelayTimer.m_OnDone = ShootProjectile;

            for (int i = 0; i != m_FiringComponents.Length; i++)
            {
                m_FiringComponents[i].transform.localRotation = Quaternion.Euler(0, 0, m_InitialRotations[i]);
            }
            BeginRotation();
        }

        private void RotateTurret()
        {
            if (!PlayerPassedAndStopShooting)
            {
                if (m_IsRotating)
                {
                    m_CurrentRotation.z += m_TurretRotationSpeed * Time.deltaTime;
                    // Reaching the arc ends the sweep. z is truncated to whole degrees, and the
                    // next updates rewind it.
                    if (m_CurrentRotation.z != 0 && m_CurrentRotation.z >= m_SprinklerArc)
                    {
                        m_CurrentRotation.z = (int)m_CurrentRotation.z;
                        m_IsRotating = false;
                        if (!ShootDuringRewind)
                        {
                            m_ProjectileDelayTimer.Stop();
                        }
                    }
                }
                else
                {
                    m_CurrentRotation.z -= m_RewindSpeed * Time.deltaTime;
                    // An overshoot below zero is clamped. BeginRotation then fires at once and
                    // restarts the delay timer.
                    if (m_CurrentRotation.z <= 0)
                    {
                        m_CurrentRotation.z = 0;
                        BeginRotation();
                    }
                }

                for (int i = 0; i != m_FiringComponents.Length; i++)
                {
                    float orientation = 1f;
                    // The sign only reverses the sweep direction; the offset is added to each
                    // component's own initial angle.
                    if (!m_IsClockwise){
                        orientation = -1f;
                    }
                    Quaternion offsetRotation = Quaternion.Euler(0f, 0f, m_InitialRotations[i] + orientation * m_CurrentRotation.z);
                    m_FiringComponents[i].transform.localRotation = offsetRotation;
                    // The anchor is set inside the loop, so it ends with the last firing
                    // component's rotation.
                    if (m_VisualLoader != null && m_VisualLoader.RotatingAnchor != null)
                    {
                        m_VisualLoader.RotatingAnchor.localRotation = offsetRotation;
                    }
                }
                // The timer advances only until the player has passed, so no timed volleys fire
                // after that.
                m_ProjectileDelayTimer.Update();
            }
        }

        private void BeginRotation()
        {
            m_IsRotating = true;
            ShootProjectile();
        }

	    protected virtual void ShootProjectile()
        {
            foreach (FiringComponent comp in m_FiringComponents)
            {
                comp.ForceFire();
            }
            m_ProjectileDelayTimer.Start();
        }

    }
}
