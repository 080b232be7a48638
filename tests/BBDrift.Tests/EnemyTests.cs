using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Timeline;
using TMPro;
using UnityEngine;
using BBDrift.Scenes;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Rammers and drones, flying bosses, the mortar boss and the bosses' presentation.</summary>
    public class EnemyTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            StandIn.SetTouches();
            base.Dispose();
        }

        #region Scene

        private static RunScene StartRun(System.Action<PlayerScene> extra = null, System.Action<GameObject> states = null, string[] prefabs = null)
        {
            return RunSceneTesting.Begin(extra, states, prefabs);
        }

        #endregion

        #region Chase squads and drones

        /// <summary>A segment's entity of the resources bundle at the given place, as the segment spawner lays it.</summary>
        private static T Spawn<T>(RunScene run, string id, Vector2 position, int seed) where T : GameEntity
        {
            run.Scene.Pool.CreateEntityPool(id, Bundled(id), 1);
            T entity = (T)run.Scene.Pool.GetEntity(id);
            entity.transform.SetParent(run.Scene.Shifter.ShiftedTransform);
            entity.transform.position = position;
            entity.SeedRandom(new TelraTia.SeededRandom.Random(seed));
            entity.Initialize(null);
            return entity;
        }

        [Fact]
        public void ChaseSquadFormsUpAttacksThePlayerAndIsRammedDownAndADroneWarnsItsLaneThenFires()
        {
            RunScene run = StartRun(states: context => RunScene.State<GameModeChaseState>(context, eGameModeStateId.CHASE_STATE));
            run.Scene.Pool.CreateEnemyCarPool(EnemyBuilders.OFFROAD, Bundled(EnemyBuilders.OFFROAD), 1);
            run.Scene.Pool.CreateEnemyCarPool(EnemyBuilders.BREAKDOWN, Bundled(EnemyBuilders.BREAKDOWN), 1);
            run.Scene.Pool.CreateParticleSystemPool(EnemyBuilders.SPARKS, Bundled(EnemyBuilders.SPARKS), 1);
            run.Scene.Pool.CreateProjectilePool(GameContent.DRONE_MISSILE, Bundled(GameContent.DRONE_MISSILE), 2);
            run.Modes.SetCurrentState(eGameModeStateId.CHASE_STATE, TelraTia.BBDrift.GameModes.eBiomeId.DIRT, TelraTia.BBDrift.GameModes.eBiomeId.DIRT);
            var chase = (GameModeChaseState)run.Modes.CurrentGameModeState;

            // A chase segment brings a coordinator: its squad, one car of each model, waits at the intro's anchors.
            RammerCoordinator coordinator = Spawn<RammerCoordinator>(run, GameContent.COORDINATOR, new Vector2(0f, run.Scene.Car.transform.position.y + 20f), 5);
            chase.OnGameEntitiesSpawned(new List<GameEntity> { coordinator });
            List<EnemyRammer> squad = coordinator.CurrentPendingUnits.ToList();
            Assert.Equal(new[] { -3f, 3f }, squad.Select(u => u.transform.position.x));
            Assert.Equal(2, squad.Select(u => u.RammerType).Distinct().Count());
            Assert.All(squad, u => Assert.Equal(EnemyRammer.eAttackState.WAITING_FOR_TRIGGER, u.State));

            // Once the player passes it, the squad drives in (the intro timeline brings it from behind its anchors)
            // and takes its formation behind the player, spread across the road.
            squad.ForEach(u => u.transform.position += new Vector3(0f, -4f, 0f));
            for (int i = 0; i < 60 && !squad.TrueForAll(u => u.State == EnemyRammer.eAttackState.NEXT_TO_ATTACK); i++)
            {
                run.Drive(1);
            }
            Assert.Equal(2, coordinator.TotalActiveUnits);
            Assert.All(squad, u => Assert.Equal(EnemyRammer.eAttackState.NEXT_TO_ATTACK, u.State));
            Assert.Equal(-squad[0].transform.position.x, squad[1].transform.position.x, 2);
            Assert.All(squad, u => Assert.True(u.transform.position.y < run.Scene.Car.transform.position.y));

            // One charges up, warns and rams at the player's lane, faster than the player.
            EnemyRammer attacker = null;
            for (int i = 0; i < 100 && attacker == null; i++)
            {
                run.Drive(1);
                attacker = squad.FirstOrDefault(u => u.State == EnemyRammer.eAttackState.ATTACKING);
            }
            Assert.NotNull(attacker);
            Assert.Equal(run.Scene.Car.transform.position.x, attacker.AttackingX.Value, 2);
            Assert.True(attacker.Velocity.y > run.Scene.Movement.VerticalSpeed);

            // The player moves aside, then swerves into it as it comes alongside: one blow takes its health.
            Collider2D playerCollider = run.Scene.Context.CarCollider;
            for (int i = 0; i < 40 && attacker.Collider().bounds.min.y < playerCollider.bounds.min.y; i++)
            {
                run.Drive(1, fingerX: 0.65f);
            }
            int score = run.Scene.Score.Score;
            run.Drive(1, fingerX: 0.1f);
            // (The physics stops the player's swerve against the rammer's side.)
            Vector3 carPosition = run.Scene.Car.transform.position;
            run.Scene.Car.transform.position = new Vector3(attacker.transform.position.x + 1f, carPosition.y, carPosition.z);
            run.Contact(playerCollider, attacker.Collider(), true);
            Assert.Equal(EnemyRammer.eAttackState.DEAD, attacker.State);
            Assert.Contains(attacker, coordinator.CurrentDeadUnits);
            Assert.True(run.Scene.Score.Score > score);
            run.Drive(1);
            Assert.Equal(1, coordinator.TotalActiveUnits);

            // A drone ahead: once the player nears it, it flies in over its lane, warns it, fires down it and leaves.
            var drone = Spawn<TelraTia.BBDrift.Enemy.Drone.Drone>(run, GameContent.MISSILE_DRONE, new Vector2(2.5f, run.Scene.Car.transform.position.y + 40f), 1);
            var warning = drone.GetComponentInChildren<TelraTia.BudgeAnimations.BudgeAnimator>();
            run.Drive(34);
            Assert.Equal("Idle_On", warning.CurrentAnimation);
            Assert.Equal(2.5f, drone.transform.position.x, 3);
            Assert.Empty(run.Scene.FlyingProjectiles());
            run.Drive(16);
            Assert.Single(run.Scene.FlyingProjectiles());
            Assert.NotEqual("Idle_On", warning.CurrentAnimation);
            run.Drive(20);
            Assert.False(drone.gameObject.activeSelf);

            // A laser drone: it warns its lane, then its beam comes down it.
            run.Scene.Pool.CreateProjectilePool("Prefabs/Projectiles/DroneLaser", Bundled("Prefabs/Projectiles/DroneLaser"), 1);
            var laserDrone = Spawn<TelraTia.BBDrift.Enemy.Drone.Drone>(run, GameContent.LASER_DRONE, new Vector2(-2.5f, run.Scene.Car.transform.position.y + 40f), 1);
            DroneLaserComponent beam = null;
            for (int i = 0; i < 100 && beam == null; i++)
            {
                run.Drive(1);
                beam = run.Scene.FlyingProjectiles().OfType<DroneLaserComponent>().FirstOrDefault();
            }
            Assert.Equal(-2.5f, beam.transform.position.x, 2);
        }

        #endregion

        #region Flying bosses

        /// <summary>A flying boss of the resources bundle, as its trigger takes it from the pools, with the patterns the test gives it.</summary>
        internal static T Boss<T>(RunScene run, string id, List<FlyingBossEntity.sPattern> patterns = null) where T : FlyingBossEntity
        {
            run.Scene.Pool.CreateGameObjectPool(id, Bundled(id), 1);
            T boss = run.Scene.Pool.GetGameObject(id).GetComponent<T>();
            boss.transform.SetParent(run.Scene.Shifter.ShiftedTransform);
            if (patterns != null)
            {
                SetField(boss, "m_Patterns", patterns);
            }
            return boss;
        }

        /// <summary>A prefab of the resources bundle.</summary>
        internal static GameObject Bundled(string path)
        {
            return AssetBundleHelper.Instance.GetAssetFromBundle<GameObject>(AssetBundleHelper.BUMBLEBEE_RESOURCES_BUNDLE, path, false);
        }

        /// <summary>A player's shot that lands in the next frame's physics step, where the mediator hands out hits.</summary>
        private class Shot : MonoBehaviour, IPhysicsUpdate
        {
            public TelraTia.BBDrift.GameScene.Health.HealthComponent m_Target;
            public float m_Damage;

            public void OnPhysicsUpdate()
            {
                if (m_Target != null)
                {
                    m_Target.Hit(m_Damage);
                    m_Target = null;
                }
            }
        }

        [Fact]
        public void HelicopterFollowsItsPatternAndPowersUpForItsSecondPhaseAtHalfHealth()
        {
            RunScene run = StartRun();
            // One pattern: after a tell, fly to the left lane of the top row and fire two aimed shots on the way.
            var sequence = new FlyingBossEntity.sHeliSequence
            {
                ID = "LeftLane", Duration = 1f, ShowTellBefore = true, MovementType = HeliMovementController.eMovementType.GoToLane,
                Lane = 0, Height = 0, NumberOfBurst = 2, FiringStartDelay = 0.2f, FiringEndBuffer = 0.2f,
                Shot = new FlyingBossEntity.sShot { AttackType = HeliFiringComponent.eAttackType.SingleShot, IsAimed = true, ProjectileSpeedMod = 1f },
            };
            var patterns = new List<FlyingBossEntity.sPattern>
            {
                new FlyingBossEntity.sPattern { ID = "Strafe", Sequences = new List<FlyingBossEntity.sHeliSequence> { sequence } },
            };
            HeliEntity heli = Boss<HeliEntity>(run, RunScene.CHOPPER, patterns);
            heli.SeedRandom(new TelraTia.SeededRandom.Random(2));
            heli.Initialize(null);
            var animator = heli.GetComponentInChildren<TelraTia.BudgeAnimations.BudgeAnimator>();
            var tell = heli.GetComponentsInChildren<TelraTia.BudgeAnimations.BudgeAnimator>(true).Single(other => other.name == "Tell");

            // Its intro brings it over the road, then it tells its move and flies to the lane, shooting on the way.
            heli.OnIntroDone();
            run.Drive(16);
            Assert.Equal("Tell", tell.CurrentAnimation);
            Assert.Equal(0f, heli.transform.position.x, 3);
            Assert.True(heli.transform.position.y > run.Scene.Car.transform.position.y + 10f);
            // Both shots are out within the move's second: the first once the firing delay is over, not twice that.
            run.Drive(22);
            Assert.Equal(2, run.Scene.FlyingProjectiles().Count);
            run.Drive(6);
            Assert.Equal(-7.5f, heli.transform.position.x, 2);
            Assert.Equal(2, run.Scene.FlyingProjectiles().Count);

            // At half health it holds still and powers up for its second phase, shielded from the player's shots meanwhile.
            heli.HealthComponent.Hit(heli.HealthComponent.MaxHealth * 0.25f);
            Assert.False(heli.HealthComponent.Invulnerable);
            var shot = new GameObject("Shot").AddComponent<Shot>();
            shot.m_Target = heli.HealthComponent;
            shot.m_Damage = heli.HealthComponent.MaxHealth * 0.25f;
            run.Scene.Physics.RegisterBehaviour(shot);
            run.Drive(1);
            Assert.True(heli.HealthComponent.Invulnerable);
            Assert.Equal("PowerUpSecondPhase", animator.CurrentAnimation);
            float health = heli.HealthComponent.CurrentHealth;
            heli.HealthComponent.Hit(10f);
            Assert.Equal(health, heli.HealthComponent.CurrentHealth);

            // The power-up's end, a frame before the hold's, lifts the shield.
            run.Drive(4);
            Assert.False(heli.HealthComponent.Invulnerable);
            heli.HealthComponent.Hit(10f);
            Assert.Equal(health - 10f, heli.HealthComponent.CurrentHealth, 3);
        }

        [Fact]
        public void BossModeEndsWhenItsBossDiesAtTheEndOfItsDeathSequence()
        {
            RunScene run = StartRun(states: context => RunScene.State<GameModeHelicopterState>(context, eGameModeStateId.HELICOPTER_STATE), prefabs: new[] { GameModeEnemyState.DEATH_SEQUENCE_PATH });
            run.Modes.SetCurrentState(eGameModeStateId.HELICOPTER_STATE, TelraTia.BBDrift.GameModes.eBiomeId.DIRT, TelraTia.BBDrift.GameModes.eBiomeId.DIRT);
            var fight = (GameModeHelicopterState)run.Modes.CurrentGameModeState;
            var completed = new List<string>();
            run.Modes.StateComplete += (mode, biome) => completed.Add(mode.Value);

            // The boss's trigger zone spawns it and registers it with the fight, which waits for it.
            HeliEntity heli = Boss<HeliEntity>(run, RunScene.CHOPPER);
            heli.SeedRandom(new TelraTia.SeededRandom.Random(2));
            heli.Initialize(null);
            fight.RegisterBoss(heli);
            Assert.Equal(1, run.Modes.EnemiesRemaining);
            run.Drive(10);
            Assert.Empty(completed);

            // Shot down, it plays its death sequence; at its end the fight is won and the mode completes.
            heli.HealthComponent.Hit(heli.HealthComponent.MaxHealth);
            Assert.Equal(1, run.Modes.EnemiesRemaining);
            run.Drive(10);
            Assert.Equal(0, run.Modes.EnemiesRemaining);
            Assert.Equal(new[] { "HELICOPTER_STATE" }, completed);
        }

        [Fact]
        public void PlaneMakesItsChargeAndBombingRuns()
        {
            // The plane's shares of the fight: half as a robot, the rest in charges and bombing runs.
            StandIn.RegisterResource("Configs/PlaneConfig", new TextAsset(
                "{ \"Health\": [350], \"BombDropDamage\": [25], \"BulletDamage\": [10], \"BulletSpeeds\": [18], \"TargetRatioRobotMode\": 0.5, \"TargetRatioPlaneMode\": 0.3, \"TargetRatioBomberMode\": 0.2 }"));
            // The Seeker's prefab, its warning line, sky bombs and their blasts, and its health bar in the pools.
            RunScene run = StartRun(prefabs: new[] { EnemyBuilders.PLANE_WARNING });
            run.Scene.Pool.CreateProjectilePool(EnemyBuilders.SKY_BOMB, Bundled(EnemyBuilders.SKY_BOMB), 4);
            run.Scene.Pool.CreateEntityPool(GameContent.SKY_BOMB_BLAST, Bundled(GameContent.SKY_BOMB_BLAST), 3);
            run.Scene.Pool.CreateHealthBarPool(EnemyBuilders.HEALTH_BAR, Bundled(EnemyBuilders.HEALTH_BAR), 1);
            PlaneEntity plane = Boss<PlaneEntity>(run, GameContent.PLANE);
            plane.SeedRandom(new TelraTia.SeededRandom.Random(4));
            plane.Initialize(null);
            plane.OnIntroDone();

            // After its intro it fights as a robot, then it turns into a plane, shows the warning line of its dive and
            // charges down the screen past the player, shielded all the while.
            run.Drive(22);
            Assert.False(plane.HealthComponent.Invulnerable);
            run.Drive(20);
            var warningLine = run.Scene.CameraMover.GetComponentInChildren<RammerWarning>();
            Assert.NotNull(warningLine);
            Assert.True(plane.HealthComponent.Invulnerable);
            float lowest = float.MaxValue;
            for (int i = 0; i < 40; i++)
            {
                run.Drive(1);
                lowest = Mathf.Min(lowest, plane.transform.position.y - run.Scene.Car.transform.position.y);
            }
            Assert.True(lowest < 0f);

            // Later, a bombing run across the screen drops the pattern's bombs as it passes over their spots.
            List<Transform> bombsDropped = null;
            for (int i = 0; i < 140 && (bombsDropped == null || bombsDropped.Count < 3); i++)
            {
                run.Drive(1);
                bombsDropped = run.Scene.Root.GetComponentsInChildren<SkyProjectileComponent>().Select(b => b.transform).ToList();
            }
            Assert.Equal(3, bombsDropped.Count);
            Assert.Equal(3, bombsDropped.Select(b => Mathf.Round(b.position.x)).Distinct().Count());
        }

        #endregion

        /// <summary>
        /// The start's game scene (GameSceneLoader: the game's content) with its run under way, loaded by the flow as a
        /// player's play would; the run's start is cut short and its score reaches the boss's target (the test's case).
        /// </summary>
        private static GameSceneLoader StartBossRun(out FlowManager flow, int bossesDefeated = 0)
        {
            // A player past the onboarding, whose run's boss is the first not beaten.
            TelraTia.BBDrift.FTUX.FTUXManager.Instance.SkipFTUX();
            for (int i = 1; i <= bossesDefeated; i++)
            {
                BossDataManager.Instance.GetBossAtDifficulty(i).UpdateState(TelraTia.BBDrift.BossProgression.BossData.eBossState.DEFEATED);
            }
            GameSceneLoader loader = StartGameScene(out flow);
            SetField(loader.Run.Modes.CurrentGameModeState, "m_TargetLengthInUnits", 2);
            TelraTia.BBDrift.GameEvents.GameEventDispatcher.DispatchEvent(new TelraTia.BBDrift.Score.ScoreEvent(TelraTia.BBDrift.Score.ScoreController.eScoreType.ENTITY_DESTROY, loader.Run.Controller.BossScoreTarget));
            return loader;
        }

        /// <summary>
        /// A run from the start: the flow's boot to its first screen, then the game scene, its run going. The road is not
        /// the callers' case: the car is spared on it.
        /// </summary>
        internal static GameSceneLoader StartGameScene(out FlowManager flow)
        {
            flow = BootScene.Build();
            FlowManager boot = flow;
            Assert.True(StandIn.StepUntil(() => boot.CurrentView != null && !boot.IsBusy, 600));
            var loader = new GameSceneLoader();
            flow.TriggerAction("GO_TO_GAME_SCENE");
            Assert.True(StandIn.StepUntil(() => loader.Run != null && ExecutionOrderParent.IsGameSceneRunning && !boot.IsBusy, 600));
            loader.Run.Scene.Health.LockInvulnerable = true;
            return loader;
        }

        internal static bool DriveUntil(GameSceneLoader loader, System.Func<bool> condition, int frames, float steerX = 0.5f)
        {
            // (The start's frames: the run's while it plays, the menus' once it is over.)
            for (int i = 0; i < frames && !condition(); i++)
            {
                if (ExecutionOrderParent.IsGameSceneRunning && FlowManager.Instance.CurrentView == null)
                {
                    loader.Drive(steerX, 0.05f);
                }
                else
                {
                    StandIn.Step();
                }
            }
            return condition();
        }

        [Fact]
        public void ARunReachesTheChopperWhoseZoneBringsItInAndItsDefeatGivesTheBossCrateAndTheNextBoss()
        {
            // A player who bought the laser boost.
            TelraTia.BBDrift.BoostDataManager.Instance.UpgradePickup(TelraTia.BBDrift.CarUtilities.ePickup.LASER_PICKUP, false);
            FlowManager flow;
            GameSceneLoader loader = StartBossRun(out flow);
            var actions = new ActionRecorder();
            flow.RegisterObserver(actions);

            // The score reached, the start's end leads to the boss's mode; its segment's zone brings the Chopper in
            // with the boss banner, and it flies in over the road.
            Assert.True(DriveUntil(loader, () => loader.Run.Modes.CurrentGameModeState.m_GameModeStateId == "HELICOPTER_STATE", 400));
            HeliEntity heli = null;
            Assert.True(DriveUntil(loader, () => (heli = Object.FindObjectOfType<HeliEntity>()) != null, 400));
            Assert.Equal(RunScene.CHOPPER, heli.ID);
            BossIntroSequenceHeli banner = loader.Run.Scene.Root.GetComponentInChildren<BossIntroSequenceHeli>(true);
            Assert.Equal(InGameInfoPanel.eAnimationStates.BOSS_INCOMING, banner.CurrentState);
            Assert.True(banner.gameObject.activeInHierarchy);
            Assert.Equal(1, loader.Run.Modes.EnemiesRemaining);
            loader.Drive(0.5f, 0.05f);
            Assert.Empty(StandIn.Exceptions);

            // Over the right lane, where the car keeps, it drops a laser boost, which the car picks up; the beam shoots the
            // Chopper down, it explodes, the fight is won, and the run ends in the boss's crate, the next boss now up.
            Assert.True(DriveUntil(loader, () => Object.FindObjectsOfType<LaserComponent>().Any(laser => !(laser is DroneLaserComponent)), 400, 0.8f));
            Assert.True(DriveUntil(loader, () => actions.Actions.Contains("FREE_CRATE"), 2000, 0.8f));
            Assert.Equal(TelraTia.BBDrift.BossProgression.BossData.eBossState.DEFEATED, BossDataManager.Instance.GetBossAtDifficulty(1).State);
            Assert.Equal("Onslaught", BossDataManager.Instance.GetActiveBoss(true).BossName);
        }

        [Fact]
        public void TheChoppersAimedShotsWearTheCarDownAndTheRunEndsInTheContinuePopup()
        {
            FlowManager flow;
            GameSceneLoader loader = StartBossRun(out flow);
            Assert.True(DriveUntil(loader, () => Object.FindObjectOfType<HeliEntity>() != null, 800));
            loader.Run.Scene.Health.LockInvulnerable = false;
            float health = loader.Run.Scene.Health.CurrentHealth;

            // The player holds the middle of the road: the Chopper's shots, aimed at the car, hit it until it dies.
            Assert.True(DriveUntil(loader, () => loader.Run.Scene.Health.CurrentHealth < health, 400));
            Assert.True(DriveUntil(loader, () => flow.CurrentView is TelraTia.BBDrift.GameOver.GameOverContinuePopupView, 4000));
            Assert.Equal(0f, loader.Run.Scene.Health.CurrentHealth);
        }

        [Fact]
        public void OnslaughtsMortarChasesTheCarAndTheCraterOfAShotTheCarDodgedDamagesIt()
        {
            // The Chopper beaten, the run's boss is Onslaught: its segment's zone starts the mortar behind the player,
            // which follows the car and fires its first shot, a practice one, slowing time until the car dodges.
            FlowManager flow;
            GameSceneLoader loader = StartBossRun(out flow, 1);
            EnemyMortar mortar = null;
            Assert.True(DriveUntil(loader, () => (mortar = Object.FindObjectOfType<EnemyMortar>()) != null && Time.timeScale < 1f, 2000));
            Assert.Equal("MORTAR_STATE", loader.Run.Modes.CurrentGameModeState.m_GameModeStateId);
            Assert.True(mortar.transform.position.y < loader.Run.Scene.Car.transform.position.y);
            int health = mortar.Health;

            // The car dodges to the left and comes back: the shot's crater is left where the car was, and the mortar,
            // following the car, drives over it.
            for (int i = 0; i < 120; i++)
            {
                loader.Drive(i < 30 ? 0.2f : 0.5f, 0.05f);
            }
            Assert.Equal(0f, Object.FindObjectsOfType<MortarCrater>().Single(c => c.transform.position.y > 0f).transform.position.x, 1);
            Assert.True(mortar.Health < health);
        }

        [Fact]
        public void TheSeekersZoneTurnsTheCarIntoTheRobotWhoseShotsBringThePlaneDown()
        {
            // Two bosses beaten, the run's boss is the Seeker: its zone turns the car into the robot and brings the
            // plane in, which the robot's blaster shoots down (the robot dodges nothing here: it is spared).
            FlowManager flow;
            GameSceneLoader loader = StartBossRun(out flow, 2);
            var actions = new ActionRecorder();
            flow.RegisterObserver(actions);
            PlaneEntity plane = null;
            Assert.True(DriveUntil(loader, () => (plane = Object.FindObjectOfType<PlaneEntity>()) != null, 800));
            Assert.Equal("PLANE_STATE", loader.Run.Modes.CurrentGameModeState.m_GameModeStateId);
            Assert.True(DriveUntil(loader, () => loader.Run.Scene.Context.IsRobot && plane.HealthComponent.CurrentHealth < plane.HealthComponent.MaxHealth, 200));

            Assert.True(DriveUntil(loader, () => actions.Actions.Contains("FREE_CRATE"), 4000));
            Assert.Equal("Megatron", BossDataManager.Instance.GetActiveBoss(true).BossName);
        }

        [Fact]
        public void MegatronsFightIsHisHelicopterThenHisTankOnTheMortar()
        {
            // Three bosses beaten, the run's boss is Megatron: his first phase is his helicopter, shot down here.
            FlowManager flow;
            GameSceneLoader loader = StartBossRun(out flow, 3);
            HeliEntity heli = null;
            Assert.True(DriveUntil(loader, () => (heli = Object.FindObjectOfType<HeliEntity>()) != null, 800));
            Assert.Equal(RunScene.MEGATRON_HELI, heli.ID);
            Assert.True(DriveUntil(loader, () => heli.transform.position.y > loader.Run.Scene.Car.transform.position.y, 100));
            heli.HealthComponent.Hit(heli.HealthComponent.MaxHealth);

            // His second phase: the next segment brings the mortar in, wearing his tank.
            EnemyMortar mortar = null;
            Assert.True(DriveUntil(loader, () => (mortar = Object.FindObjectOfType<EnemyMortar>()) != null, 800));
            Assert.NotNull(mortar.transform.Find("Boss_Tank_Megatron(Clone)"));
            Assert.Equal("MULTI_TYPE_BOSS_STATE", loader.Run.Modes.CurrentGameModeState.m_GameModeStateId);
        }

        #region The mortar boss

        [Fact]
        public void MortarsFirstShotIsAPracticeAimedAtTheCarThatTheOnboardingHelpsDodgeAndLeavesACrater()
        {
            RunScene run = StartRun();
            var mortarObject = new GameObject("Mortar");
            mortarObject.SetActive(false);
            mortarObject.transform.SetParent(run.Scene.Shifter.ShiftedTransform);
            EnemyMortar mortar = mortarObject.AddComponent<EnemyMortar>();

            MortarOnboardingController onboarding = EnemyBuilders.MortarOnboarding(run.Scene.Root);
            GameObject world = run.Scene.Shifter.ShiftedTransform.gameObject;
            MortarShotController shots = EnemyBuilders.MortarShots(world, PlayerScene.Add<Transform>(world, "Craters"));
            shots.ShotPrefab = EnemyBuilders.MortarShotPrefab(run.Scene.PrefabRoot);
            shots.CraterPrefab = EnemyBuilders.CraterPrefab(run.Scene.PrefabRoot);
            shots.ShotOrigin = PlayerScene.Add<Transform>(shots.gameObject, "Canon");

            // A first fight: the onboarding asks for a practice shot, the mortar's first.
            onboarding.Initialize(run.Scene.Car, mortar);
            Assert.True(onboarding.DoPracticeShot);
            int locked = 0;
            shots.Initialize(run.Scene.Car, new TelraTia.SeededRandom.Random(3), useDouble => locked++, onboarding);
            // (The mortar, asleep here, drives its shots each frame.)
            System.Action<int, float> fight = (frames, fingerX) =>
            {
                for (int i = 0; i < frames; i++)
                {
                    run.Drive(1, fingerX: fingerX);
                    shots.UpdateShots();
                }
            };

            // The practice shot's crosshair follows the car, then locks on it: time slows and the pause is blocked
            // while a hint shows which way to dodge.
            fight(55, 0.5f);
            Assert.Equal(MortarShotController.eShotType.PRACTICE, shots.CurrentShotType);
            Assert.Equal(1, locked);
            MortarShot practice = shots.GetComponentInChildren<MortarShot>();
            Assert.Equal(run.Scene.Car.transform.position.x, practice.AimPosition.x, 2);
            Assert.Equal(0.25f, Time.timeScale, 3);
            Assert.False(run.Pause.CanPause);

            // The player dodges to the left: the shot lands where it was aimed and leaves a crater; the onboarding
            // moves on to guiding the player to the mortar.
            Vector2 aim = practice.AimPosition;
            Transform craters = run.Scene.Shifter.ShiftedTransform.Find("Craters");
            fight(10, 0.1f);
            MortarCrater crater = craters.GetComponentInChildren<MortarCrater>();
            Assert.NotNull(crater);
            Assert.Equal(aim.x, crater.transform.position.x, 2);
            Assert.True(run.Scene.Car.transform.position.x < aim.x - 3.35f);
            Assert.False(run.Scene.Movement.FollowFinger);
        }

        #endregion

        #region Rules: aiming and damage effects

        [Fact]
        public void CrosshairsCloseOnTheirTargetAtTheAimSpeedAndOnlyTheCarsIgnoresTheLookAhead()
        {
            Transform target = new GameObject("Target").transform;
            target.position = new Vector3(4f, 0f, 0f);
            var pattern = new TelraTia.BBDrift.Enemy.Aiming.FixedTargetAimingStrategy(target, 2f);
            var car = new TelraTia.BBDrift.Enemy.Aiming.CarTargetAimingStrategy(target, 2f);
            var continuous = new TelraTia.BBDrift.Enemy.Aiming.ContinuousTargetAimingStrategy(target, 2f);

            // A pattern's crosshair starts mid-road, the others on their target.
            Assert.Equal(Vector2.zero, pattern.CurrentPosition);
            Assert.Equal(new Vector2(4f, 0f), car.CurrentPosition);
            Assert.Equal(new Vector2(4f, 0f), continuous.CurrentPosition);

            // Where a shot aimed for a second will land: 2 units on, except for the car's, which the car may dodge.
            target.position = new Vector3(4f, 3f, 0f);
            Assert.Equal(new Vector2(1.6f, 1.2f), pattern.GetUpdatedPosition(pattern.CurrentPosition, 1f));
            Assert.Equal(new Vector2(4f, 0f), car.GetUpdatedPosition(new Vector2(4f, 0f), 1f));
            Assert.Equal(new Vector2(4f, 2f), continuous.GetUpdatedPosition(new Vector2(4f, 0f), 1f));

            // Each update moves by the aiming time passed since the previous one.
            car.UpdateTime(0.5f);
            Assert.Equal(new Vector2(4f, 1f), car.GetUpdatedPosition(new Vector2(4f, 0f)));
            car.UpdateTime(1.5f);
            Assert.Equal(new Vector2(4f, 3f), car.GetUpdatedPosition(new Vector2(4f, 1f)));
        }

        [Fact]
        public void DamageArcsRunWhileEnabledUpToTheNumberAsked()
        {
            var enemy = new GameObject("Enemy");
            enemy.SetActive(false);
            var effect = PlayerScene.Add<TelraTia.BBDrift.VFX.ElectricityDamageEffect>(enemy, "Damage");
            var arcs = new List<TelraTia.BBDrift.VFX.Electricity>();
            for (int i = 0; i < 3; ++i)
            {
                var arc = PlayerScene.Add<TelraTia.BBDrift.VFX.Electricity>(effect.gameObject, "Arc" + i);
                PlayerScene.SetField(arc, "m_Bolts", new TelraTia.BBDrift.VFX.ElectricityBolt[0]);
                arcs.Add(arc);
            }
            PlayerScene.SetField(effect, "m_Arcs", arcs);
            enemy.SetActive(true);

            effect.SetEnabled(false);
            effect.TargetActive = 2;
            Assert.All(arcs, a => Assert.False(a.gameObject.activeSelf));

            // Enabled after a hit, then a second hit: more arcs, never more than the effect has.
            effect.SetEnabled(true);
            Assert.Equal(new[] { true, true, false }, arcs.Select(a => a.gameObject.activeSelf));
            effect.TargetActive += 2;
            Assert.All(arcs, a => Assert.True(a.gameObject.activeSelf));

            effect.SetEnabled(false);
            Assert.All(arcs, a => Assert.False(a.gameObject.activeSelf));
        }

        #endregion

        #region Present bosses

        [Fact]
        public void BossBannerAndMegatronShowTheirTextsAndTheDeathSequenceExplodesThenReportsDone()
        {
            MegatronDialoguePanel megatron = null;
            DeathSequencer death = null;
            RunScene run = StartRun(scene =>
            {
                PlayerScene.SetField(scene.InfoPanel, "m_PortraitCapture", EnemyBuilders.IconCapture(scene.Root));

                // Megatron's panel, as the persistent objects take it from the resources bundle.
                Prefabs.RegisterMegatronPanel();
                megatron = Object.Instantiate(EnemyTests.Bundled("MegatronDialoguePanel").GetComponent<MegatronDialoguePanel>(), scene.Root.transform);
                death = EnemyBuilders.DeathSequence(scene.Root, 3);
            });
            TextMeshPro banner = run.Scene.InfoPanel.transform.Find("Text").GetComponent<TextMeshPro>();

            // The run's first frame shows the boss to reach, in the player's language.
            run.Scene.Score.ShowCurrentBossPanel(0f);
            Assert.True(run.Scene.InfoPanel.gameObject.activeSelf);
            Assert.Equal("REACH 15000 POINTS TO FACE CHOPPER", banner.text);
            run.Drive(50);
            Assert.False(run.Scene.InfoPanel.gameObject.activeSelf);

            // Megatron's taunt blocks the pause while it shows.
            megatron.PlayMegatronInGameTaunt("BOSS_QUOTE_MEGATRON");
            Assert.Equal("Bow before your master!", PanelText(megatron, "m_DialogueText"));
            Assert.Equal("MEGATRON", PanelText(megatron, "m_Text"));
            Assert.False(run.Pause.CanPause);
            run.Drive(50);
            Assert.False(megatron.gameObject.activeSelf);
            Assert.True(run.Pause.CanPause);

            // The boss's death: time slows to half, an explosion and its smoke trail every 0.2 s (game time) at each
            // anchor in turn (the explosions go back to their pool once played), then the sequence reports done.
            int done = 0;
            death.m_OnSequenceDone += () => done++;
            Transform[] anchors = death.transform.Find("Explosions").Cast<Transform>().ToArray();
            death.Play();
            Assert.Equal(new[] { 2, 0, 0 }, anchors.Select(a => a.childCount));
            run.Drive(5);
            Assert.Equal(new[] { 1, 1, 0 }, anchors.Select(a => a.childCount));
            Assert.Equal(0, done);
            run.Drive(5);
            Assert.Equal(new[] { 1, 1, 1 }, anchors.Select(a => a.childCount));
            Assert.Equal(1, done);
            Assert.Equal(0.5f, Time.timeScale, 3);
        }

        private static string PanelText(MegatronDialoguePanel panel, string name)
        {
            return panel.transform.Find(name).GetComponent<TextMeshPro>().text;
        }

        #endregion
    }
}
