/*
 * Sets up a turret whose firing components stay silent until its game entity is initialized and
 * its visual reports that it became visible. Awake subscribes to the entity's initialized and
 * removed events and to the visibility events. Init resets every firing component, loads the
 * visual, applies the difficulty color ramp and registers with the physics update controller.
 * Visibility changes switch the behaviour's enabled flag and every component's CanFire together.
 * Removal unhooks the loaded visual's events, unloads it and unregisters from physics, so a later
 * Init can reload and register again.
 */
namespace TelraTia.BBDrift.GameScene
{
    using TelraTia.BBDrift.Common;
    using TelraTia.BBDrift.ExecutionOrder;
    using UnityEngine;

    public class BaseTurret : MonoBehaviour, IPhysicsUpdate, IGameEntityDataLoader
    {
        [SerializeField] protected FiringComponent[] m_FiringComponents;
        [Header("Turret")]
        [SerializeField] protected TurretVisualLoader m_VisualLoader;
        [SerializeField] protected ProgressionColorRamp m_ProgressionRamp;
        [SerializeField] private VisibilityUpdater m_VisibilityUpdater; //Optional / loaded with visual
        [SerializeField] protected GameEntityDestructible m_GameEntity;
        [SerializeField] protected MultiArmTurretData m_MultiArmData;
        [Space]
        [SerializeField] protected bool m_StopShootingWhenPlayerPassed = true;
        protected PhysicsUpdateController m_PhysicsUpdater;
        /// <summary>
        /// Shared guard for Init, OnGameEntityRemoved and OnDestroy, so the turret is registered
        /// with the physics controller at most once and unregistered only while registered.
        /// </summary>
        protected bool m_PhysicsRegistered;

        /// <summary>
        /// True only when a player car exists, the flag is set and the car is higher on y. For
        /// example, a car at y = 12 and a turret at y = 10 gives true.
        /// </summary>
        protected bool PlayerPassedAndStopShooting => (m_GameEntity.PlayerCar && m_StopShootingWhenPlayerPassed &&
                                                      m_GameEntity.PlayerCar.transform.position.y > this.transform.position.y);

        public FiringComponent[] FiringComponents => m_FiringComponents;

        protected virtual void Awake()
        {
            m_PhysicsUpdater = InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();
            // An entity that was initialized before this Awake gets Init now. Because the
            // subscription below still happens, a later initialized event runs Init again, and the
            // physics guard prevents a second registration.
            if(m_GameEntity.IsInitialized == true)
            {
                Init();
            }
            m_GameEntity.m_OnInitialized += Init;
            m_GameEntity.m_OnRemoved += OnGameEntityRemoved;
            if (m_VisibilityUpdater != null)
            {
                m_VisibilityUpdater.BecameVisible += BecameVisible;
                m_VisibilityUpdater.BecameInvisible += BecameInvisible;
            }
        }

        protected virtual void OnDestroy()
        {
            if (m_PhysicsUpdater != null && m_PhysicsRegistered)
            {
                m_PhysicsUpdater.UnregisterBehaviour(this);
            }

            if(m_VisibilityUpdater != null)
            {
                m_VisibilityUpdater.BecameVisible -= BecameVisible;
                m_VisibilityUpdater.BecameInvisible -= BecameInvisible;
            }
        }

        public virtual void OnPhysicsUpdate() { }

        public virtual void Init()
        {
            // Everything starts disabled on each Init, and only BecameVisible turns the behaviour
            // and its firing back on.
            enabled = false;
            for (int i = 0; i != m_FiringComponents.Length; i++)
            {
                m_FiringComponents[i].CanFire = false;
                m_FiringComponents[i].Init(new BaseFiringComponent.FiringData());
                m_FiringComponents[i].Damage = m_GameEntity.AttributeData.TurretBulletDamage;
                // The entity's collider is removed before it is added, so each Init call ends with
                // that collider in the ignore list.
                m_FiringComponents[i].RemoveColliderToIgnoreCollision(m_GameEntity.Collider());
                m_FiringComponents[i].AddColliderToIgnoreCollision(m_GameEntity.Collider());
            }

            // InitializeVisual may replace m_ProgressionRamp with the loader's ramp, so it must
            // run before the ramp check below.
            InitializeVisual();

            if (m_ProgressionRamp != null)
            {
                m_ProgressionRamp.UpdateProgressionVisuals(m_GameEntity.CurrentDifficulty);
            }

            if(m_PhysicsRegistered == false)
            {
                m_PhysicsUpdater.RegisterBehaviour(this);
                m_PhysicsRegistered = true;
            }
        }

        protected virtual void BecameVisible()
        {
            enabled = true;
            foreach (FiringComponent firingComponent in m_FiringComponents)
            {
                firingComponent.CanFire = true;
            }
        }

        protected virtual void BecameInvisible()
        {
            enabled = false;
            foreach (FiringComponent firingComponent in m_FiringComponents)
            {
                firingComponent.CanFire = false;
            }
        }


        /// <summary>
        /// When multi-arm data is assigned, it decides which firing components are shown.
        /// </summary>
        public virtual void OnDataLoaded(GameEntityData data)
        {
            if (m_MultiArmData != null)
            {
                m_MultiArmData.ShowOrHideFiringComponents();
            }
        }

        protected void InitializeVisual()
        {
            if (m_VisualLoader != null)
            {
                // A visual is loaded only once. On that first load, the handlers move from the
                // previous visibility updater to the loader's updater, so events are not handled
                // twice. The new updater is also passed to any OnRailMovement child.
                if (m_VisualLoader.IsLoaded == false)
                {
                    m_VisualLoader.LoadVisual();
                    if (m_VisibilityUpdater != null)
                    {
                        m_VisibilityUpdater.BecameVisible -= BecameVisible;
                        m_VisibilityUpdater.BecameInvisible -= BecameInvisible;
                    }
                    m_VisibilityUpdater = m_VisualLoader.VisibilityUpdater;
                    if(m_VisibilityUpdater != null)
                    {
                        m_VisibilityUpdater.BecameVisible += BecameVisible;
                        m_VisibilityUpdater.BecameInvisible += BecameInvisible;

                        OnRailMovement onRailMovement = GetComponentInChildren<OnRailMovement>();
                        if (onRailMovement)
                            onRailMovement.ChangeVisibilityUpdater(m_VisibilityUpdater);
                    }
                }
                // This runs even when the visual was already loaded, and it overwrites the
                // serialized ramp with the loader's ramp, which may be null.
                m_ProgressionRamp = m_VisualLoader.ProgressionRamp;
            }
        }

        protected void OnGameEntityRemoved()
        {
            if (m_VisualLoader)
            {
                // Handlers are detached here only when they are on the loader's updater. A
                // serialized updater stays subscribed until OnDestroy.
                if (m_VisibilityUpdater != null && m_VisibilityUpdater == m_VisualLoader.VisibilityUpdater)
                {
                    m_VisibilityUpdater.BecameVisible -= BecameVisible;
                    m_VisibilityUpdater.BecameInvisible -= BecameInvisible;
                }
                m_VisualLoader.UnloadVisual();
            }
            if(m_PhysicsRegistered)
            {
                m_PhysicsUpdater.UnregisterBehaviour(this);
                // Clearing the flag lets a later Init register again.
                m_PhysicsRegistered = false;
            }
        }
    }
}
