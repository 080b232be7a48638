/*
 * Spawns enemy bullets, missiles, lasers and pickups from pooled prefabs according to sShot
 * descriptions. One Init overload must run first. It stores either a HeliConfig or a PlaneConfig
 * and clears the other, fetches the pool and projectile controller from the service locator,
 * targets the parent's player car, and assigns Difficulty. The Difficulty setter copies
 * per-difficulty damage and speed into three FiringData blocks. Attack dispatches on the attack
 * type. Arc attacks spread bullets evenly over an angle and can skip a gap; the staggered form
 * fires them one at a time through a timer ticked in Update. Every spawned projectile is set to
 * ignore the listed colliders and is handed to the projectile controller.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.Configs;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Handles the firing logic of the Heli and Plane boss entities.
    /// </summary>
    public class HeliFiringComponent : MonoBehaviour
    {
        /// <summary>
        /// Attack has no case for None, so a None shot does nothing.
        /// </summary>
        public enum eAttackType
        {
            None = 0,
            SingleShot = 1,
            Arc = 2,
            Missile = 3,
            Laser = 4,
            PickUp = 5,
            ArcStaggered = 6,
        }

        /// <summary>
        /// Floor applied to laser speed in FireLaser before the player moving speed is added.
        /// </summary>
        private const float LASER_MIN_SPEED = 100.0f;
        [SerializeField]
        protected BaseFiringComponent.FiringData m_FiringData = new BaseFiringComponent.FiringData();
        [SerializeField]
        protected BaseFiringComponent.FiringData m_FiringMissileData = new BaseFiringComponent.FiringData();
        [SerializeField]
        protected BaseFiringComponent.FiringData m_FiringLaserData = new BaseFiringComponent.FiringData();

        /// <summary>
        /// Colliders every spawned projectile is made to ignore; the fire methods skip the loop
        /// when this is null.
        /// </summary>
        [SerializeField]
        protected List<Collider2D> m_CollidersToIgnoreCollisionsWith;
        [SerializeField]
        protected List<Transform> m_MissileFiringLocations = new List<Transform>();
        [SerializeField]
        protected GameEntityDestructible m_ParentEntity;
        [SerializeField]
        protected LayerMask m_CollideWithLayer;

        [SerializeField]
        protected Transform m_FiringLocation;

        [Space]
        [Header("SFX")]
        [SerializeField]
        protected AudioClip m_NormalShotSFX;
        [SerializeField]
        protected AudioClip m_BurstSFX;

        /// <summary>
        /// Round-robin index into m_MissileFiringLocations, wrapped back to 0 after the last entry.
        /// </summary>
        private int m_PreviousMissileLaunchedIndex = 0;
        /// <summary>
        /// Round-robin index into m_FiringLocations. Fire and FireLaser share it, so bullets and
        /// lasers advance the same rotation.
        /// </summary>
        private int m_NextFiringLocationIndex = 0;
        /// <summary>
        /// Prefab identifier copied from m_FiringData at Init; Fire uses this copy.
        /// </summary>
        private string m_RegularProjectilePrefab;

        private RoadObjectPool m_Pool;
        private ProjectileController m_ProjectileController;

        /// <summary>
        /// Set to 7 by Init and added to bullet and laser speeds, but not to missile speed.
        /// </summary>
        private float m_PlayerMovingSpeed;
        private Transform m_Target;
        /// <summary>
        /// Added to every spawn position.
        /// </summary>
        private Vector3 m_CenterOffset = Vector3.zero;
        /// <summary>
        /// Paces the shots of a staggered arc; it is ticked in Update and its completion callback
        /// fires the next bullet.
        /// </summary>
        private Timer m_BetweenBulletTimer = new Timer(0.0f, false);

        /// <summary>
        /// After Init with a non-null config, at most one of these two is set; the Difficulty
        /// setter checks the Heli config first.
        /// </summary>
        private HeliConfig m_HeliConfigs;
        private PlaneConfig m_PlaneConfigs;
        private int m_Difficulty;
        private List<Transform> m_FiringLocations;

        private bool m_EnabledMultiLocationFiring = false;
        /// <summary>
        /// Inspector firing location recorded by the HeliConfig Init, restored when multi-location
        /// firing is turned off.
        /// </summary>
        private Transform m_StartFiringLocation;

        /// <summary>
        /// Position within m_CurrentShotSequence, the list of shots a staggered arc still has to
        /// fire.
        /// </summary>
        private int m_CurrentShotSequenceIndex = 0;
        private List<FlyingBossEntity.sShot> m_CurrentShotSequence = new List<FlyingBossEntity.sShot>();

        /// <summary>
        /// Clamps every index to the last entry, so difficulty 5 with three entries reads index 2.
        /// Damage is scaled by the global boss damage multiplier; speeds are not. Laser speed is
        /// never taken from config and keeps its serialized value. With neither config set, only
        /// the number is stored.
        /// </summary>
        public int Difficulty
        {
            set
            {
                m_Difficulty = value;
                if (m_HeliConfigs != null)
                {
                    m_FiringData.Damage = m_HeliConfigs.BulletDamage[Mathf.Min(m_Difficulty, m_HeliConfigs.BulletDamage.Count - 1)] * GlobalDifficultyScaler.Instance.BossDamageMultiplier;
                    m_FiringData.Speed = m_HeliConfigs.BulletSpeeds[Mathf.Min(m_Difficulty, m_HeliConfigs.BulletSpeeds.Count - 1)];
                    m_FiringMissileData.Damage = m_HeliConfigs.MissileDamage[Mathf.Min(m_Difficulty, m_HeliConfigs.MissileDamage.Count - 1)] * GlobalDifficultyScaler.Instance.BossDamageMultiplier;
                    m_FiringMissileData.Speed = m_HeliConfigs.MissileSpeeds[Mathf.Min(m_Difficulty, m_HeliConfigs.MissileSpeeds.Count - 1)];
                    m_FiringLaserData.Damage = m_HeliConfigs.LaserDamage[Mathf.Min(m_Difficulty, m_HeliConfigs.LaserDamage.Count - 1)] * GlobalDifficultyScaler.Instance.BossDamageMultiplier;
                }
                else if (m_PlaneConfigs != null)
                {
                    m_FiringData.Damage = m_PlaneConfigs.BulletDamage[Mathf.Min(m_Difficulty, m_PlaneConfigs.BulletDamage.Count - 1)] * GlobalDifficultyScaler.Instance.BossDamageMultiplier;
                    m_FiringData.Speed = m_PlaneConfigs.BulletSpeeds[Mathf.Min(m_Difficulty, m_PlaneConfigs.BulletSpeeds.Count - 1)];
                    m_FiringMissileData.Damage = m_PlaneConfigs.MissileDamage[Mathf.Min(m_Difficulty, m_PlaneConfigs.MissileDamage.Count - 1)] * GlobalDifficultyScaler.Instance.BossDamageMultiplier;
                    m_FiringMissileData.Speed = m_PlaneConfigs.MissileSpeeds[Mathf.Min(m_Difficulty, m_PlaneConfigs.MissileSpeeds.Count - 1)];
                    m_FiringLaserData.Damage = m_PlaneConfigs.LaserDamage[Mathf.Min(m_Difficulty, m_PlaneConfigs.LaserDamage.Count - 1)] * GlobalDifficultyScaler.Instance.BossDamageMultiplier;
                }

            }
        }

        public bool EnabledMultiLocationFiring
        {
            get
            {
                return m_EnabledMultiLocationFiring;
            }

            set
            {
                m_EnabledMultiLocationFiring = value;
                // Fire and FireLaser overwrite m_FiringLocation while multi-location firing is on.
                // Switching it off puts the start location back.
                if (!m_EnabledMultiLocationFiring && m_StartFiringLocation != null)
                {
                    // Set to typical start position
                    m_FiringLocation = m_StartFiringLocation;
                }
            }
        }

        public void AddColliderToIgnoreCollision(Collider2D collider)
        {
            m_CollidersToIgnoreCollisionsWith.Add(collider);
        }

        public void RemoveColliderToIgnoreCollision(Collider2D collider)
        {
            m_CollidersToIgnoreCollisionsWith.Remove(collider);
        }

        /// <summary>
        /// Advancing the timer here is what drives the chained FireBulletInArc calls of a staggered
        /// arc.
        /// </summary>
        protected void Update()
        {
            if (m_BetweenBulletTimer != null)
            {
                m_BetweenBulletTimer.Update();
            }
        }

        public void Init(HeliConfig config, int difficulty, List<Transform> firingLocations = null)
        {
            // A null config leaves whichever config was stored before.
            if (config != null)
            {
                m_HeliConfigs = config;
                m_PlaneConfigs = null;
            }
            m_StartFiringLocation = m_FiringLocation;

            m_Pool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();
            m_ProjectileController = InGameServiceLocator.Instance.GetService<ProjectileController>();
            m_RegularProjectilePrefab = m_FiringData.ProjectilePrefab;
            m_PlayerMovingSpeed = 7.0f;

            m_Target = m_ParentEntity.PlayerCar.transform;

            // Assigned after the config is stored, so the setter reads the new config's tables.
            Difficulty = difficulty;

            // A null or empty list keeps the previous locations. The list is copied, so later
            // changes to the caller's list have no effect here.
            if (firingLocations != null && firingLocations.Count > 0)
            {
                m_FiringLocations = new List<Transform>(firingLocations);
            }
        }

        /// <summary>
        /// Same as the HeliConfig overload, except it does not record m_StartFiringLocation.
        /// </summary>
        public void Init(PlaneConfig config, int difficulty, List<Transform> firingLocations = null)
        {
            if (config != null)
            {
                m_PlaneConfigs = config;
                m_HeliConfigs = null;
            }
            m_Pool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();
            m_ProjectileController = InGameServiceLocator.Instance.GetService<ProjectileController>();
            m_RegularProjectilePrefab = m_FiringData.ProjectilePrefab;
            m_PlayerMovingSpeed = 7.0f;

            m_Target = m_ParentEntity.PlayerCar.transform;

            Difficulty = difficulty;

            if (firingLocations != null && firingLocations.Count > 0)
            {
                m_FiringLocations = new List<Transform>(firingLocations);
            }
        }

        /// <summary>
        /// Sets one damage for all three attack kinds; a later Difficulty assignment replaces it
        /// with config values again.
        /// </summary>
        public void OverrideDamage(float damage)
        {
            m_FiringData.Damage = damage;
            m_FiringMissileData.Damage = damage;
            m_FiringLaserData.Damage = damage;
        }

        /// <summary>
        /// duration is only used by ArcStaggered, where it is spread across the arc's shots.
        /// </summary>
        public void Attack(FlyingBossEntity.sShot shot, float duration = 0.0f)
        {
            switch (shot.AttackType)
            {
                case eAttackType.Arc:
                    {
                        AudioManager.Instance.PlaySFX(m_BurstSFX);
                        ArcBurst(shot.ArcDirection, shot.ArcAngle, shot.ProjectileInArc, shot.ProjectileSpeedMod, shot.ArcGapAngle, shot.ArcGapPosition);
                    }
                    break;
                case eAttackType.SingleShot:
                    {
                        AudioManager.Instance.PlaySFX(m_NormalShotSFX);
                        // ArcDirection serves as the rotation offset added to the shot's base
                        // direction.
                        Fire(shot.ArcDirection, m_FiringData.Speed * shot.ProjectileSpeedMod, m_FiringData.Damage, shot.IsAimed);
                    }
                    break;
                case eAttackType.Missile:
                    {
                        FireMissile(shot.ProjectileSpeedMod);
                    }
                    break;
                case eAttackType.Laser:
                    {
                        FireLaser(shot);
                    }
                    break;
                case eAttackType.PickUp:
                    {
                        SpawnPickup(shot);
                    }
                    break;
                case eAttackType.ArcStaggered:
                    {
                        AudioManager.Instance.PlaySFX(m_BurstSFX);
                        m_CurrentShotSequence.Clear();
                        m_CurrentShotSequenceIndex = 0;
                        // Replaces any sequence still in progress and starts again from its first
                        // shot.
                        m_CurrentShotSequence = LoadArcStaggeredShots(shot, duration);
                        // The first bullet fires immediately; each later one is chained through
                        // m_BetweenBulletTimer.
                        FireBulletInArc();
                    }
                    break;
            }
        }

        /// <summary>
        /// Example: direction 0, angle 90, 5 bullets gives a step of 18 and a start of -45, so
        /// shots go at -45, -27, -9, 9 and 27. A gap of 20 at position 0 spans -10 to 10 and
        /// removes -9 and 9. With zero bullets the loop never runs.
        /// </summary>
        private void ArcBurst(float arcDirection, float arcAngle, int numberOfBullets, float speedMod = 1.0f, float gapAngle = 0.0f, float gapPosition = 0.0f)
        {
            float angleIncrease = arcAngle / numberOfBullets;
            float fireRotation = 0.0f;

            fireRotation += arcDirection;
            fireRotation -= (arcAngle / 2.0f);
            float bulletSpeed = m_FiringData.Speed * speedMod;

            float gapLeftEnd = 0.0f;
            float gapRightEnd = 0.0f;
            // With no gap, both ends stay 0, so the test below passes for every rotation and
            // nothing is skipped.
            if(gapAngle > 0.0f)
            {
                gapLeftEnd = arcDirection + gapPosition - gapAngle / 2.0f;
                gapRightEnd = arcDirection + gapPosition + gapAngle / 2.0f;
            }

            for (int counter = 0; counter < numberOfBullets; counter++)
            {
                if (fireRotation <= gapLeftEnd || fireRotation >= gapRightEnd)
                {
                    Fire(fireRotation, bulletSpeed, m_FiringData.Damage, false);
                }
                fireRotation += angleIncrease;
            }
        }

        /// <summary>
        /// Uses the same angles and gap rule as ArcBurst, but builds a list of shots instead of
        /// firing them. Each shot waits duration / ProjectileInArc; for example, 1 s over 5 shots
        /// gives 0.2 s. Shots removed by the gap are not added, so the total wait becomes shorter
        /// than duration.
        /// </summary>
        private List<FlyingBossEntity.sShot> LoadArcStaggeredShots(FlyingBossEntity.sShot shot, float duration)
        {
            List<FlyingBossEntity.sShot> generatedShootList = new List<FlyingBossEntity.sShot>();
            float angleIncrease = shot.ArcAngle / shot.ProjectileInArc;
            float fireRotation = 0.0f;
            float fireDelay = duration / shot.ProjectileInArc;

            fireRotation += shot.ArcDirection;
            fireRotation -= (shot.ArcAngle / 2.0f);

            float gapLeftEnd = 0.0f;
            float gapRightEnd = 0.0f;
            if (shot.ArcGapAngle > 0.0f)
            {
                gapLeftEnd = shot.ArcDirection + shot.ArcGapPosition - shot.ArcGapAngle / 2.0f;
                gapRightEnd = shot.ArcDirection + shot.ArcGapPosition + shot.ArcGapAngle / 2.0f;
            }

            for (int counter = 0; counter < shot.ProjectileInArc; counter++)
            {
                if (fireRotation <= gapLeftEnd || fireRotation >= gapRightEnd)
                {
                    FlyingBossEntity.sShot generatedShoot = new FlyingBossEntity.sShot();
                    generatedShoot.ArcDirection = fireRotation;
                    generatedShoot.ProjectileSpeedMod = shot.ProjectileSpeedMod;
                    generatedShoot.Delay = fireDelay;

                    generatedShootList.Add(generatedShoot);
                }
                fireRotation += angleIncrease;
            }
            return generatedShootList;
        }

        /// <summary>
        /// Fires the shot at the current index. If more shots remain, it restarts the timer with
        /// the next shot's Delay and registers itself as the callback, walking the list one shot
        /// per timeout. The sequence must contain at least one shot.
        /// </summary>
        private void FireBulletInArc()
        {
            FlyingBossEntity.sShot shot = m_CurrentShotSequence[m_CurrentShotSequenceIndex];

            float fireRotation = shot.ArcDirection;
            float bulletSpeed = m_FiringData.Speed * shot.ProjectileSpeedMod;
            Fire(fireRotation, bulletSpeed, m_FiringData.Damage, false);

            m_CurrentShotSequenceIndex++;
            if (m_CurrentShotSequence.Count > m_CurrentShotSequenceIndex)
            {
                m_BetweenBulletTimer.Start(m_CurrentShotSequence[m_CurrentShotSequenceIndex].Delay);
                m_BetweenBulletTimer.m_OnDone = FireBulletInArc;
            }
        }

        private void Fire(float rotation, float speed, float damage, bool isAimed = false)
        {
            // Cycles through the firing locations one shot at a time, wrapping to the first after
            // the last.
            if (EnabledMultiLocationFiring && m_FiringLocations != null)
            {
                m_FiringLocation = m_FiringLocations[m_NextFiringLocationIndex];

                m_NextFiringLocationIndex++;

                if (m_NextFiringLocationIndex >= m_FiringLocations.Count)
                {
                    m_NextFiringLocationIndex = 0;
                }
            }

            GameObject projectile = m_Pool.GetProjectile(m_RegularProjectilePrefab);
            projectile.transform.position = m_FiringLocation.position + m_CenterOffset;

            if (isAimed)
            {
                // Leads the target. Distance divided by speed approximates flight time, and
                // multiplying by a third of the car's vertical speed gives how far ahead along up
                // to aim. For example, a distance of 20 at speed 10 is 2 s; a vertical speed of 6
                // gives an aim point 4 units above the car.
                float roadDistance = Vector3.Distance(m_FiringLocation.position, m_Target.position);
                float movingDistance = (roadDistance / speed) * (m_ParentEntity.PlayerCar.VerticalSpeed / 3.0f);
                Vector3 direction = (m_Target.position + Vector3.up * movingDistance) - m_FiringLocation.position;
                direction.Normalize();
                float targetRotation = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                // Atan2 measures from the x axis while the projectile travels along its up axis,
                // so 90 degrees are subtracted to make up point along the direction.
                projectile.transform.rotation = Quaternion.Euler(0.0f, 0.0f, targetRotation - 90.0f);
            }
            else
            {
                projectile.transform.up = m_FiringLocation.up;
            }

            // The rotation argument is added to the base heading in z; x and y are zeroed to keep
            // the projectile in the 2D plane.
            Vector3 vec = projectile.transform.localEulerAngles;
            vec.x = 0.0f;
            vec.y = 0.0f;
            vec.z += rotation;
            projectile.transform.localEulerAngles = vec;

            ProjectileComponent component = projectile.GetComponent<ProjectileComponent>();

            // The player moving speed is added on top of the shot speed.
            component.Init(m_FiringData.MaxLifetime, speed + m_PlayerMovingSpeed, m_FiringData.Damage, true);

            if (m_CollidersToIgnoreCollisionsWith != null)
            {
                for (int counter = 0; counter < m_CollidersToIgnoreCollisionsWith.Count; counter++)
                {
                    // Stops the new projectile from hitting the listed colliders.
                    Physics2D.IgnoreCollision(m_CollidersToIgnoreCollisionsWith[counter], component.Collider(), true);
                }
            }

            m_ProjectileController.Add(component);
        }

        /// <summary>
        /// Missiles cycle through their own launch points and take each point's rotation. With no
        /// launch points, they spawn at the firing location and keep the rotation the pool gave
        /// them. Each missile is assigned the player car's collider as its target.
        /// </summary>
        private void FireMissile(float speedModifier)
        {
            GameObject missile = m_Pool.GetProjectile(m_FiringMissileData.ProjectilePrefab);

            if (m_MissileFiringLocations.Count > 0)
            {
                missile.transform.position = m_MissileFiringLocations[m_PreviousMissileLaunchedIndex].position + m_CenterOffset;
                missile.transform.rotation = m_MissileFiringLocations[m_PreviousMissileLaunchedIndex].rotation;

                m_PreviousMissileLaunchedIndex++;

                if (m_PreviousMissileLaunchedIndex >= m_MissileFiringLocations.Count)
                {
                    m_PreviousMissileLaunchedIndex = 0;
                }
            }
            else
            {
                missile.transform.position = m_FiringLocation.position + m_CenterOffset;
            }

            MissileComponent component = missile.GetComponent<MissileComponent>();

            component.Init(m_FiringMissileData.MaxLifetime, m_FiringMissileData.Speed * speedModifier, m_FiringMissileData.Damage, true);

            if (m_CollidersToIgnoreCollisionsWith != null)
            {
                for (int counter = 0; counter < m_CollidersToIgnoreCollisionsWith.Count; counter++)
                {
                    Physics2D.IgnoreCollision(m_CollidersToIgnoreCollisionsWith[counter], component.Collider(), true);
                }
            }

            component.AssignTarget(m_ParentEntity.PlayerCar.Collider);

            m_ProjectileController.Add(component);
        }

        /// <summary>
        /// Advances the shared round-robin location exactly as Fire does, so bullets and lasers
        /// alternate through the same sequence.
        /// </summary>
        private void FireLaser(FlyingBossEntity.sShot shot)
        {
            if (EnabledMultiLocationFiring && m_FiringLocations != null)
            {
                m_FiringLocation = m_FiringLocations[m_NextFiringLocationIndex];

                m_NextFiringLocationIndex++;

                if (m_NextFiringLocationIndex >= m_FiringLocations.Count)
                {
                    m_NextFiringLocationIndex = 0;
                }
            }

            GameObject laser = m_Pool.GetProjectile(m_FiringLaserData.ProjectilePrefab);

            laser.transform.position = m_FiringLocation.position + m_CenterOffset;
            laser.transform.up = m_FiringLocation.up;
            Vector3 vec = laser.transform.localEulerAngles;
            vec.x = 0.0f;
            vec.y = 0.0f;
            vec.z += shot.ArcDirection;
            laser.transform.localEulerAngles = vec;

            LaserComponent component = laser.GetComponent<LaserComponent>();

            // The laser follows the firing location it was fired from, even after the rotation
            // moves on.
            component.FollowTransform = m_FiringLocation;
            // Speed is the larger of the floor and the configured speed, plus the player moving
            // speed; a configured 40 becomes 107. Duration and warning time come from the shot.
            component.Init(shot.LaserDuration, Mathf.Max(LASER_MIN_SPEED, m_FiringLaserData.Speed) + m_PlayerMovingSpeed, m_FiringLaserData.Damage, shot.LaserWarningTime);

            if (m_CollidersToIgnoreCollisionsWith != null)
            {
                for (int counter = 0; counter < m_CollidersToIgnoreCollisionsWith.Count; counter++)
                {
                    Physics2D.IgnoreCollision(m_CollidersToIgnoreCollisionsWith[counter], component.Collider(), true);
                }
            }

            m_ProjectileController.Add(component);
        }

        private void SpawnPickup(FlyingBossEntity.sShot shot)
        {
            // Spawns only when a pickup type is set and the parent's random value does not exceed
            // SpawnAbovePickupOdds, so higher odds spawn more often.
            if (shot.Pickup != CarUtilities.ePickup.NONE && m_ParentEntity.Random.value <= shot.SpawnAbovePickupOdds)
            {
                Vector3 pos = m_ParentEntity.transform.position;
                pos.z = -30.0f;
                m_ParentEntity.SpawnPickup(shot.Pickup, pos);
            }
        }
    }
}
