namespace TelraTia.BBDrift.Common
{
    using System.Collections.Generic;
    using BBDrift.BossProgression;
    using BBDrift.FTUX;
    using BBDrift.GameModes;
    using BBDrift.GameScene;
    using BBDrift.Score;
    using UnityEngine;

    /// <summary>
    /// State trigger that when triggered will trigger all its 
    /// trigger's entities
    /// </summary>
    public class GameEntityTrigger : GameEntityCollidable
    {
        /// <summary>
        /// LINKED_TRIGGERABLE_NUM_KEYS data keys are derived from this format. Each holds the hash
        /// code of one linked entity.
        /// </summary>
        public const string LINKED_TRIGGERABLE_KEY = "LINKED_TRIGGER{0}";
        // private data
        private const int LINKED_TRIGGERABLE_NUM_KEYS = 4;
        public static readonly string[] LINKED_TRIGGERABLE_KEYS = GameEntityData.GetIterativeKeys(LINKED_TRIGGERABLE_KEY, LINKED_TRIGGERABLE_NUM_KEYS);

        [SerializeField] protected CarContext.eCarStates m_StateToTriggerTo;
        [SerializeField] protected bool m_HasStateChange = true;
        [SerializeField] protected bool m_TurnOffOnTrigger = true;

        /// <summary>
        /// Triggerables will do a series of actions when this GameEntityTrigger invokes "Trigger"
        /// </summary>
        public List<GameEntityTriggerable> m_ToTrigger = new List<GameEntityTriggerable>();

        protected bool m_IsTriggerActive = true;

        private List<GameEntity> m_Entities;

        /// <summary>
        /// A reference to all spawned game entities this trigger can target
        /// </summary>
        public List<GameEntity> Entities
        {
            get { return m_Entities; }
        }

        /// <summary>
        /// Type of object to collide with - means nothing for this type of collider.
        /// </summary>
        /// <returns> Always return CollisionMediator.eColliderType.STATE_TRIGGER </returns>
        public override CollisionMediator.eColliderType ColliderType()
        {
            return CollisionMediator.eColliderType.STATE_TRIGGER;
        }

        /// <summary>
        /// Checks to see if the trigger is currently enabled.
        /// </summary>
        public bool IsTriggerActive
        {
            get { return m_IsTriggerActive; }
        }

        /// <summary>
        /// Entry callback when a 2d collider enters the trigger.
        /// </summary>
        /// <param name="other"> The other 2D Collider </param>
        public override void OnTriggerEnter2D(Collider2D other)
        {
            // Listeners hear about the raw overlap first. The trigger's own effect waits until the
            // mediator calls DoTriggerEnter.
            if (OnTriggerEnter != null)
            {
                OnTriggerEnter(this, other);
            }

            SingletonComponent<CollisionMediator>.Instance.AddTriggerEnter2D(m_Collider, other);
        }

        /// <summary>
        /// Called when "Collision" is detected by the Collision Mediator.
        /// </summary>
        /// <param name="other">  The other 2D Collider  </param>
        public override void DoTriggerEnter(ICollisionHandler other)
        {
            // An inactive trigger ignores collisions. With m_TurnOffOnTrigger set, it fires once
            // until InternalInit or OnDependenciesSpawned re-arms it.
            if (m_IsTriggerActive)
            {
                // 1.) Set the player state if it has a modification
                if (m_HasStateChange)
                {
                    SetState(other);
                }

                // 2.) Disable this trigger if it needs to do it
                if (m_TurnOffOnTrigger)
                {
                    m_IsTriggerActive = false;
                }

                // 3.) Set all entities states
                for (int a = 0; a < m_ToTrigger.Count; ++a)
                {
                    // Every linked triggerable receives this trigger as its source entity.
                    m_ToTrigger[a].Trigger(this);
                }
            }
        }

        /// <summary>
        /// GameEntity has spawned into the scene and will run any initilization need for all other entities as well
        /// </summary>
        /// <param name="entities"> List of spawned entities </param>
        public override void OnDependenciesSpawned(List<GameEntity> entities)
        {
            base.OnDependenciesSpawned(entities);

            // Re-armed on every spawn, so a trigger used up earlier fires again.
            m_IsTriggerActive = true;

            // Copy, so later changes to the caller's list do not alter Entities.
            m_Entities = new List<GameEntity>(entities);

            // trigger all entities
            m_ToTrigger.Clear();
            List<object> tempList = Data.GetIterativeList(LINKED_TRIGGERABLE_KEYS, LINKED_TRIGGERABLE_KEY, typeof(int));
            for (int i = 0; i < tempList.Count; ++i)
            {
                // Stored values must be boxed ints, or this cast throws.
                int entityHashCode = (int)tempList[i];

                // Matches by data hash code, must be a triggerable, and never links to itself. The
                // first match wins, and hashes with no spawned entity are skipped.
                GameEntity ge = entities.Find(x => x.Data.m_HashCode == entityHashCode && x is GameEntityTriggerable && x != this);

                if (ge != null)
                {
                    m_ToTrigger.Add(ge as GameEntityTriggerable);
                    // A hash listed twice adds the entity to m_ToTrigger twice, so it is triggered
                    // twice, but it is recorded as a dependency only once.
                    if (!m_EntityDependencies.Contains(ge))
                    {
                        m_EntityDependencies.Add(ge);
                    }
                }
            }
        }

        /// <summary>
        /// Initilization function that should be called on spawn
        /// </summary>
        protected override void InternalInit()
        {
            base.InternalInit();

            m_IsTriggerActive = true;
        }

        /// <summary>
        /// Moves the colliding player into the state this trigger targets, when the current game mode allows it
        /// </summary>
        /// <param name="other"> The colliding handler </param>
        private void SetState(ICollisionHandler other)
        {
            InGameServiceLocator serviceLocator = InGameServiceLocator.Instance;
            GameModeContext context = serviceLocator.GetService<GameModeContext>();
            eGameModeStateId currentGameMode = (eGameModeStateId)context.CurrentGameModeState.StateId;

            eBiomeId currentBiome = context.CurrentGameModeState.CurrentBiome;
            eBiomeId prevBiome = context.CurrentGameModeState.PreviousBiome;
            // Any biome change counts as a transition except moving from BASE to DIRT.
            bool isBiomeTransition = currentBiome != prevBiome && !(currentBiome == eBiomeId.DIRT && prevBiome == eBiomeId.BASE);
            bool isBossGameMode = false;
            bool isSpecialBoss = false;

            if (currentGameMode == eGameModeStateId.MULTI_TYPE_BOSS_STATE)
            {
                isBossGameMode = true;
                BossUtilities.eBossTypes bossType = serviceLocator.GetService<GameModeController>().CurrentBossType;
                // Boss fights of type NONE or PLANE count as special; they allow robot form and
                // block the switch back to car.
                isSpecialBoss = bossType == BossUtilities.eBossTypes.NONE || bossType == BossUtilities.eBossTypes.PLANE;
            }

            // Only the player car changes state; other colliders still fire the linked
            // triggerables.
            if (other.ColliderType() == CollisionMediator.eColliderType.PLAYER_CAR
                && other is PlayerMovementController
                && PlayerCar != null)
            {
                // The state is passed as its enum member name, so renaming a member changes what
                // is checked.
                bool changeIsNecessary = PlayerCar.Context.NeedsTransformation(m_StateToTriggerTo.ToString());
                switch (m_StateToTriggerTo)
                {
                    case CarContext.eCarStates.CAR_TO_ROBOT:
                        if (changeIsNecessary)
                        {
                            // Robot form is allowed in robot modes, in special boss fights, or
                            // while the FTUX special segments are unfinished.
                            if (currentGameMode.IsRobot() || (isBossGameMode && isSpecialBoss) || !FTUXManager.Instance.HasFinishedSpecialSegments)
                            {
                                PlayerCar.GoToRobot();
                            }
                        }
                        break;
                    case CarContext.eCarStates.ROBOT_TO_CAR:
                        if (changeIsNecessary)
                        {
                            // Car form is allowed in car modes, in non-special boss fights, while
                            // the FTUX special segments are unfinished, or during a biome
                            // transition.
                            if (currentGameMode.IsCar() || (isBossGameMode && !isSpecialBoss) || !FTUXManager.Instance.HasFinishedSpecialSegments || isBiomeTransition)
                            {
                                // Score is dispatched before the car transformation starts.
                                DispatchScoreEvent(ScoreController.eScoreType.BASE_DESTROY);
                                PlayerCar.GoToCar(false);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }
    }
}
