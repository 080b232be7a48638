/*
 * Steers a pooled projectile toward a 2D collider target each physics step, and can ease its speed
 * up to a final value. Init switches perfect mode off, clears the target when seeking is on and
 * starts the trail particles. FixedUpdateProjectileComponent then chooses how to steer: rotate
 * toward a live target, search the target layers for one, or fall back to the player car's
 * collider. It then hands movement to the base class. Rotation rewrites the z angle and rebuilds
 * the shared m_Direction from transform.up, which the base class moves along. TurnPerfectModeOn
 * only lasts if it is called after Init, because Init switches perfect mode off again.
 */
#define DEBUG_LOGS

using TelraTia.BBDrift.Common;
using DG.Tweening;
using DG.Tweening.Core.Easing;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class MissileComponent : ProjectileComponent
    {
        // ----------------------------------------
        // PRIVATE MEMBERS
        private const float SEEK_RADIUS = 10f;
        /// <summary>
        /// Fraction of the final speed used at launch when m_LerpSpeed is on; with the default 0.25
        /// and a speed of 20, the base class is initialised at 5.
        /// </summary>
        private const float START_SPEED_RATIO = 0.25f;
        private const float LERP_SPEED_DURATION = 1f;
        private const float PERFECT_MODE_ACCELERATION = 30f;

        [SerializeField]
        protected float m_TurnSpeed = 0.75f;

        [SerializeField]
        protected float m_TurnAcceleration;

        [SerializeField]
        protected bool m_LerpSpeed;

        [SerializeField]
        protected float m_LerpSpeedDuration = LERP_SPEED_DURATION;

        [SerializeField]
        protected float m_StartSpeedRatio = START_SPEED_RATIO;

        [SerializeField]
        protected Ease m_EaseType = Ease.Linear;

        [SerializeField]
        protected List<ParticleSystem> m_TrailParticleSystems = new List<ParticleSystem>();

        private EaseFunction m_EaseFunction;
        private Collider2D m_Target;
        private Collider2D[] m_SeekingColliders = new Collider2D[10];
        private Vector3 m_TargetPosition = Vector3.zero;

        [SerializeField]
        protected bool m_SeekNewTarget;

        [SerializeField]
        protected LayerMask m_TargetLayers;

        [SerializeField]
        protected bool m_RotateAfterOvershootingTarget;

        private bool m_AimForward;
        private float m_EndSpeed;
        private float m_StartTime;
        private bool m_PerfectMode;
        private bool m_CachedOvershootTargeting;
        /// <summary>
        /// NaN means the value has not been captured yet. On first use, Init stores the inspector
        /// turn speed here so Seek can undo turn acceleration built up on earlier flights of a
        /// pooled instance.
        /// </summary>
        private float m_StartingTurnSpeed = float.NaN;

        // ----------------------------------------
        // PUBLIC MEMBERS

        // ----------------------------------------
        // GETTER/SETTERS

        // ----------------------------------------
        // MONOBEHAVIOURS

        void Awake()
        {
            // Cached so ResetPerfectMode can restore the inspector choice after TurnPerfectModeOn
            // has forced overshoot rotation on.
            m_CachedOvershootTargeting = m_RotateAfterOvershootingTarget;
        }

        public void TurnPerfectModeOn()
        {
            m_PerfectMode = true;
            m_RotateAfterOvershootingTarget = true;
        }

        void ResetPerfectMode()
        {
            m_PerfectMode = false;
            m_RotateAfterOvershootingTarget = m_CachedOvershootTargeting;
        }

        // ----------------------------------------
        // PUBLIC METHODS		

        public void AssignTarget(Collider2D target)
        {
            m_Target = target;
            // Records whether the target started above the missile; FixedUpdateProjectileComponent
            // uses this to stop steering once the target has passed it.
            m_AimForward = transform.position.y < target.transform.position.y;
        }

        public override void Init(float lifetime, float speed, float damage, bool playSFX = true)
        {
            ResetPerfectMode();

            if (m_SeekNewTarget) { m_Target = null; }

            if (float.IsNaN(m_StartingTurnSpeed))
            {
                m_StartingTurnSpeed = m_TurnSpeed;
            }

            m_EaseFunction = EaseManager.ToEaseFunction(m_EaseType);
            m_EndSpeed = speed;
            m_StartTime = Time.time;
            // With lerping on, the base starts at the reduced speed and
            // FixedUpdateProjectileComponent later raises m_Speed toward m_EndSpeed.
            base.Init(lifetime, m_LerpSpeed ? m_EndSpeed * m_StartSpeedRatio : m_EndSpeed, damage, playSFX);

            for (int i = 0; i < m_TrailParticleSystems.Count; ++i)
            {
                m_TrailParticleSystems[i].Play();
            }
        }

        public override void DestroyProjectile()
        {
            base.DestroyProjectile();

            for (int i = 0; i < m_TrailParticleSystems.Count; ++i)
            {
                m_TrailParticleSystems[i].Stop();
            }
        }

        public override void FixedUpdateProjectileComponent(float deltaTime)
        {
            if (m_Target != null && m_Target.enabled == true)
            {
                m_TargetPosition = m_Target.transform.position + (Vector3)m_Target.offset;
                if (!m_RotateAfterOvershootingTarget)
                {
                    // Without overshoot rotation, steering stops once the target crosses to the
                    // other side vertically. For example, a missile launched below its target
                    // keeps flying straight after the target drops beneath it.
                    if (m_AimForward && m_TargetPosition.y < transform.position.y)   { }
                    else if (!m_AimForward && m_TargetPosition.y > transform.position.y) { }
                    else    { Rotate(deltaTime); }
                }
                else
                {
                    Rotate(deltaTime);
                }
            }
            else if (m_SeekNewTarget)
            {
                Seek();
            }
            else
            {
                // With no live target and seeking off, the player car's collider becomes the
                // target, and the above/below flag includes the collider offset.
                m_Target = InGameServiceLocator.Instance.GetService<PlayerCar>().Collider;
                m_AimForward = transform.position.y < m_Target.transform.position.y + m_Target.offset.y;
            }

            if (m_LerpSpeed && m_Speed < m_EndSpeed)
            {
                float elapsedTime = Mathf.Clamp(Time.time - m_StartTime, 0f, m_LerpSpeedDuration);
                // m_Speed becomes the end speed times the eased fraction of elapsed time over the
                // duration. With a linear ease, end speed 20, duration 1 s and 0.5 s elapsed, this
                // gives 10. The clamp keeps the fraction at most 1.
                m_Speed = m_EndSpeed * EaseManager.Evaluate(m_EaseType, m_EaseFunction, elapsedTime, m_LerpSpeedDuration, 0f, 0f);
            }

            base.FixedUpdateProjectileComponent(deltaTime);
        }

        // ----------------------------------------
        // PRIVATE METHODS
        protected void Seek()
        {
            // Scores each enabled collider within the radius as -dot * HomingDotWeight + distance
            // / SEEK_RADIUS * HomingDistanceWeight and keeps the lowest, so near colliders
            // straight ahead win. With both weights 1, one dead ahead at 5 units scores -1 + 0.5 =
            // -0.5 and one square to the side at 2 units scores 0 + 0.2 = 0.2, so the first is
            // chosen. At most ten colliders fit the buffer.
            int numColliders = Physics2D.OverlapCircleNonAlloc(transform.position, SEEK_RADIUS, m_SeekingColliders, m_TargetLayers);
            if (numColliders > 0)
            {
                float dot = float.MaxValue;
                int closestIndex = -1;
                for (int i = 0; i != numColliders; ++i)
                {
                    if (m_SeekingColliders[i].enabled)
                    {
                        float distance = Vector2.Distance(transform.position, m_SeekingColliders[i].transform.position);
                        float newDot = Vector2.Dot(m_Direction.normalized, ((Vector2)(m_SeekingColliders[i].transform.position - transform.position)).normalized);

                        BoostConfig.sBoostConfig config = ConfigLoader.Instance.BoostConfig.ActiveConfig;
                        float ratio = (-newDot * config.HomingDotWeight) + (distance / SEEK_RADIUS * config.HomingDistanceWeight);
                        if (ratio < dot)
                        {
                            closestIndex = i;
                            dot = ratio;
                        }
                    }
                }
                if (closestIndex != -1)
                {
                    m_Target = m_SeekingColliders[closestIndex];
                }
            }

            // Every seek puts the turn speed back to its starting value, cancelling acceleration
            // gathered while chasing an earlier target.
            if (!Mathf.Approximately(m_TurnSpeed, m_StartingTurnSpeed))
            {
                m_TurnSpeed = m_StartingTurnSpeed;
            }
        }

        private void Rotate(float deltaTime)
        {
            // Perfect mode snaps straight onto the target and adds PERFECT_MODE_ACCELERATION per
            // second to the speed instead of turning gradually.
            if (m_PerfectMode)
            {
                Vector3 vectorToTarget = m_Target.transform.position + (Vector3)m_Target.offset - transform.position;
                vectorToTarget.Normalize();

                // Subtracting 90 turns the atan2 angle, measured from +x, into a z rotation for
                // transform.up; a target straight above gives 90 - 90 = 0.
                float angle = Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg - 90;

                Vector3 rotation = transform.eulerAngles;
                rotation.z = angle;
                transform.eulerAngles = rotation;

                m_Direction = new Vector2(transform.up.x, transform.up.y);

                m_Speed += PERFECT_MODE_ACCELERATION * deltaTime;
            }
            else
            {
                m_TurnSpeed += m_TurnAcceleration * deltaTime;

                Vector3 vectorToTarget = m_Target.transform.position + (Vector3)m_Target.offset - transform.position;
                vectorToTarget.Normalize();

                float angle = Mathf.Atan2(vectorToTarget.y, vectorToTarget.x) * Mathf.Rad2Deg - 90;
                Vector3 rotation = transform.eulerAngles;
                // Mathf.LerpAngle clamps its factor to 0..1 and takes the short way round. A
                // turnSpeed * deltaTime of 0.015 therefore closes 1.5% of the remaining angle this
                // step, and the share grows as m_TurnSpeed accelerates.
                rotation.z = Mathf.LerpAngle(rotation.z, angle, m_TurnSpeed * deltaTime);
                transform.eulerAngles = rotation;

                m_Direction = new Vector2(transform.up.x, transform.up.y);
            }
        }
    } // end of class
} // namespace
