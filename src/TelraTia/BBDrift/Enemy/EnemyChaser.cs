/*
 * Controls an enemy car that chases the player. It steers sideways toward a target x and tilts to
 * match its sideways speed, and it eases its forward speed toward the player. The X and Y setters
 * write into one shared velocity vector and each pushes the whole vector to the rigidbody, so
 * callers can drive the two axes independently. Collision and trigger events go through a shared
 * mediator, which calls the empty virtual handlers that subclasses override. Initialize must run
 * first to supply the player car, the config and the random source used by the movement code.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Health;
using TelraTia.SeededRandom;
using UnityEngine;

namespace TelraTia.BBDrift.Enemy
{
    public class EnemyChaser : MonoBehaviour, ICollisionHandler, ISeed
    {
        /// <summary>
        /// Tuning defaults: the Y distance over which catch-up speed eases in, seconds to
        /// accelerate to the player's speed, the sideways steering gain, the maximum tilt in
        /// degrees and the tilt turn rate in degrees per second.
        /// </summary>
        protected const float DEFAULT_TARGET_EASING_DISTANCE_Y = 1.0f;
        protected const float DEFAULT_ACCELERATION_TIME = 0.5f;
        protected const float DEFAULT_STEERING_MULTIPLIER_X = 10.0f;
        protected const float MAX_ANGLE = 25.0f;
        protected const float MAX_DEGREES_PER_SECOND = 200.0f;

        [SerializeField] protected Rigidbody2D m_RigidBody = null;
        [SerializeField] protected BoxCollider2D m_Collider = null;
        [SerializeField] protected HealthComponent m_HealthComponent = null;
        [SerializeField] protected EnemyFlashOnDamaged m_DamageFlash = null;

        [Header("Handling"), SerializeField] protected float m_TargetEasingDistanceY = DEFAULT_TARGET_EASING_DISTANCE_Y;
        [SerializeField] protected float m_AccelerationTime = DEFAULT_ACCELERATION_TIME;
        [SerializeField] protected float m_SteeringMultiplierX = DEFAULT_STEERING_MULTIPLIER_X;

        protected Vector3 m_PreviousPosition;
        protected PlayerCar m_PlayerCar = null;
        protected EnemyConfig m_Config = null;
        protected TelraTia.SeededRandom.Random m_Random = null;
        /// <summary>
        /// A one-second timer, advanced on each SetTargetPosition call.
        /// </summary>
        protected BBDriftTimer m_InvulnerabilityTimer = new BBDriftTimer(1.0f, true);

        protected RoadObjectPool m_RoadObjectPool = null;

        /// <summary>
        /// Velocity shared by SetVelocityX and SetVelocityY; each one overwrites only its own
        /// component.
        /// </summary>
        protected Vector2 m_Velocity = Vector2.zero;

        /// <summary>
        /// Health is truncated to an int.
        /// </summary>
        public int Health { get { return (int)m_HealthComponent.CurrentHealth; } }

        protected virtual void Awake()
        {
            m_PreviousPosition = transform.position;

            m_RoadObjectPool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();
        }

        /// <summary>
        /// Physics callbacks are forwarded to the CollisionMediator, which later dispatches them to
        /// the Do* handlers.
        /// </summary>
        protected void OnTriggerEnter2D(Collider2D other)
        {
            SingletonComponent<CollisionMediator>.Instance.AddTriggerEnter2D(m_Collider, other);
        }

        protected void OnTriggerStay2D(Collider2D other)
        {
            SingletonComponent<CollisionMediator>.Instance.AddTriggerStay2D(m_Collider, other);
        }

        protected void OnTriggerExit2D(Collider2D other)
        {
            SingletonComponent<CollisionMediator>.Instance.AddTriggerExit2D(m_Collider, other);
        }

        protected void OnCollisionEnter2D(Collision2D collisionInfo)
        {
            SingletonComponent<CollisionMediator>.Instance.AddCollisionEnter2D(collisionInfo);
        }

        protected void OnCollisionStay2D(Collision2D collisionInfo)
        {
            SingletonComponent<CollisionMediator>.Instance.AddCollisionStay2D(collisionInfo);
        }

        protected void OnCollisionExit2D(Collision2D collisionInfo)
        {
            SingletonComponent<CollisionMediator>.Instance.AddCollisionExit2D(collisionInfo);
        }

        #region EnemyChaser
        public virtual void Initialize(int health, PlayerCar playerCar, EnemyConfig enemyConfig, TelraTia.SeededRandom.Random random)
        {
            m_HealthComponent.Initialize(health, false);
            m_PlayerCar = playerCar;
            m_Config = enemyConfig;

            m_Collider.enabled = true;

            SeedRandom(random);
        }

        public virtual void SetTargetPosition(Vector2 targetPosition)
        {
            m_InvulnerabilityTimer.Update();

            SetVelocityX(targetPosition.x);
            // Tilts toward the side of the target; Mathf.Sign returns 1 when the target is
            // straight ahead.
            SetVisualAngle(Mathf.Sign(targetPosition.x - transform.position.x));
        }

        protected virtual void SetVelocityX(float targetX)
        {
            // Sideways speed may grow by only acceleration times delta time per call above its
            // current speed, with a floor of 2. For example, with a gain of 10 and the target 0.5
            // away, the raw speed is 5. With a current speed of 1, the limit is 2 +
            // MortarAccelerationX * dt. If that is 20 * 0.02, the speed becomes 2.4, then it is
            // capped at MaxVelocityX and the sign is restored.
            float maxVelocityX = Mathf.Max(Mathf.Abs(m_Velocity.x), 2.0f);

            float distanceToTarget = (targetX - transform.position.x);
            m_Velocity.x = distanceToTarget * m_SteeringMultiplierX;

            float xDirection = Mathf.Sign(m_Velocity.x);

            m_Velocity.x = Mathf.Abs(m_Velocity.x);
            m_Velocity.x = Mathf.Min(m_Velocity.x, maxVelocityX + m_Config.MortarAccelerationX * Time.deltaTime);
            m_Velocity.x = Mathf.Min(m_Config.MaxVelocityX, m_Velocity.x) * xDirection;

            m_RigidBody.velocity = m_Velocity;
        }

        protected void SetVisualAngle(float direction)
        {
            // The tilt grows with sideways speed, reaching MAX_ANGLE at MaxVelocityX, and leans
            // opposite to the direction of travel. It turns by at most 200 degrees per second.
            float velocityRatio = Mathf.Abs(m_Velocity.x) / m_Config.MaxVelocityX;
            float targetAngle = Mathf.Lerp(0.0f, MAX_ANGLE, velocityRatio) * -direction;

            Vector3 currentAngle = transform.eulerAngles;
            currentAngle.z = Mathf.MoveTowardsAngle(currentAngle.z, targetAngle, MAX_DEGREES_PER_SECOND * Time.deltaTime);
            transform.eulerAngles = currentAngle;
        }

        protected void SetVelocityY(float targetY)
        {
            // For example, with a vertical speed of 10, an easing distance of 1, a
            // CatchUpVelocityDeltaY of 3 and the target 0.5 ahead, the cap is 10 + 0.5 * 3 = 11.5.
            // A target behind lowers the cap below the player's speed instead.
            float distanceToPlayer = targetY - transform.position.y;
            float distanceToTargetLerp = Mathf.Clamp01(Mathf.Abs(distanceToPlayer) / m_TargetEasingDistanceY);
            float maxVelocityY = m_PlayerCar.VerticalSpeed + Mathf.Sign(distanceToPlayer) * distanceToTargetLerp * m_Config.CatchUpVelocityDeltaY;

            // The chaser reaches the player's speed from rest in m_AccelerationTime seconds, for
            // example 10 / 0.5 = 20 units per second squared. If the cap drops, the speed falls to
            // it at once rather than slowing gradually.
            float accelerationY = m_PlayerCar.VerticalSpeed / m_AccelerationTime;
            m_Velocity.y += accelerationY * Time.deltaTime;
            m_Velocity.y = Mathf.Min(m_Velocity.y, maxVelocityY);

            m_RigidBody.velocity = m_Velocity;
        }
        #endregion

        #region ICollisionHandler
        /// <summary>
        /// Identifies this object to the CollisionMediator as an enemy car.
        /// </summary>
        public CollisionMediator.eColliderType ColliderType()
        {
            return CollisionMediator.eColliderType.ENEMY_CAR;
        }

        public Collider2D Collider()
        {
            return m_Collider;
        }

        public GameObject GameObject()
        {
            return gameObject;
        }

        /// <summary>
        /// Empty hooks called by the mediator; subclasses override the ones they need.
        /// </summary>
        public virtual void DoCollisionEnter(ICollisionHandler other, Collision2D collisionInfo) { }
        public virtual void DoCollisionEnterNoDamage(ICollisionHandler other, Collision2D collisionInfo) { }

        public virtual void DoCollisionStay(ICollisionHandler other, Collision2D collisionInfo) { }
        public virtual void DoCollisionStayNoDamage(ICollisionHandler other, Collision2D collisionInfo) { }

        public virtual void DoCollisionExit(ICollisionHandler other, Collision2D collisionInfo) { }
        public virtual void DoCollisionExitNoDamage(ICollisionHandler other, Collision2D collisionInfo) { }

        public virtual void DoTriggerEnter(ICollisionHandler other) { }
        public virtual void DoTriggerEnterNoDamage(ICollisionHandler other) { }

        public virtual void DoTriggerStay(ICollisionHandler other) { }
        public virtual void DoTriggerStayNoDamage(ICollisionHandler other) { }

        public virtual void DoTriggerExit(ICollisionHandler other) { }
        public virtual void DoTriggerExitNoDamage(ICollisionHandler other) { }
        #endregion

        #region ISeed
        public void SeedRandom(TelraTia.SeededRandom.Random random)
        {
            // Each chaser draws from its own instance obtained from the shared random source.
            m_Random = random.GetRandomInstance(this);
        }

        public int GetSeedOffset()
        {
            return 0;
        }
        #endregion
    }
}
