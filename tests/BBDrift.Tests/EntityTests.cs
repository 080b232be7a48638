using System;
using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene.Health;
using UnityEngine;
using BBDrift.Scenes;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>The run's world (entities, collisions, health, obstacles, turrets, triggers).</summary>
    public class EntityTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            StandIn.SetTouches();
            base.Dispose();
        }

        #region Collide, take damage, heal and die

        [Fact]
        public void MediatorHandlesAContactOnceBothSidesReportedIt()
        {
            RunScene run = RunSceneTesting.Begin();
            run.Drive(30);
            var wall = GameContent.Spawn<GameEntityCollidable>(run.Scene, GameContent.WALL, run.Scene.Car.transform.position, "BreakableWall");
            int entered = 0;
            wall.OnTriggerEnter += (entity, other) => entered++;
            Collider2D car = run.Scene.Context.CarCollider;
            float health = run.Scene.Health.CurrentHealth;

            // One side's report alone is not a contact.
            RunScene.Report(car, "OnTriggerEnter2D", wall.Collider());
            run.Scene.Mediator.OnLatePhysicsUpdate();
            Assert.Equal(health, run.Scene.Health.CurrentHealth);

            // Both reports: the wall hears of the car, and the car takes the wall's collision damage (30).
            run.Contact(car, wall.Collider());
            Assert.Equal(health - 30f, run.Scene.Health.CurrentHealth);
            Assert.Equal(1, entered);
        }

        [Fact]
        public void HealthComponentHitsHealsLocksAndDepletes()
        {
            var health = new GameObject("Car").AddComponent<HealthComponent>();
            var hits = new List<float>();
            var heals = new List<float>();
            int depleted = 0;
            health.OnHit += hits.Add;
            health.OnHealed += heals.Add;
            health.OnHealthDepleted += () => depleted++;
            health.Initialize(100f);

            health.Hit(30f);
            health.Heal(50f);
            health.LockInvulnerable = true;
            health.Hit(40f);
            health.LockInvulnerable = false;
            health.Hit(150f);
            health.Hit(10f);

            // The heal stops at the maximum, the locked hit does nothing, the last hit takes only what is left.
            Assert.Equal(new[] { 30f, 0f, 100f }, hits);
            Assert.Equal(new[] { 30f }, heals);
            Assert.Equal(0f, health.CurrentHealth);
            Assert.Equal(1, depleted);
        }

        #endregion

        #region Road obstacles

        [Fact]
        public void ShotBarrelExplodesHurtingThePlayerNearbyAndDestroyingTheWallBesideIt()
        {
            RunScene run = RunSceneTesting.Begin();
            run.Scene.Context.CarCollider.gameObject.layer = LayerMask.NameToLayer("Player");
            run.Drive(30);
            // The barrel lies where the car will be when it goes off.
            Vector2 car = run.Scene.Car.transform.position;
            var barrel = GameContent.Spawn<GameEntityExplodable>(run.Scene, GameContent.BARREL, car + new Vector2(0f, 4f), "Barrel");
            var wall = GameContent.Spawn<GameEntityDestructible>(run.Scene, GameContent.STEEL_WALL, car + new Vector2(2.5f, 4f), "BreakableWall");
            var farWall = GameContent.Spawn<GameEntityDestructible>(run.Scene, GameContent.STEEL_WALL, car + new Vector2(0f, 8f), "BreakableWall");
            float health = run.Scene.Health.CurrentHealth;
            int score = run.Scene.Score.Score;

            // The player's shots take the barrel's 20 health: it is destroyed and goes off a quarter second later.
            barrel.GetComponent<HealthComponent>().Hit(20f);
            Assert.True(run.Scene.Score.Score > score);
            Assert.Equal(health, run.Scene.Health.CurrentHealth);
            run.Drive(6);

            // Its blast hurts the player within 2 units (20) and obstacles within 3 (100): the wall beside it falls.
            Assert.Equal(health - 20f, run.Scene.Health.CurrentHealth);
            Assert.Equal(0f, wall.GetComponent<HealthComponent>().CurrentHealth);
            Assert.Equal(100f, farWall.GetComponent<HealthComponent>().CurrentHealth);
        }

        /// <summary>A contact that goes on for the frames, as the physics reports it each step, and its end.</summary>
        private static void Hold(RunScene run, Collider2D a, Collider2D b, int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                RunScene.Report(a, "OnTriggerStay2D", b);
                RunScene.Report(b, "OnTriggerStay2D", a);
                run.Scene.Mediator.OnLatePhysicsUpdate();
                run.Drive(1);
            }
            RunScene.Report(a, "OnTriggerExit2D", b);
            RunScene.Report(b, "OnTriggerExit2D", a);
            run.Scene.Mediator.OnLatePhysicsUpdate();
        }

        [Fact]
        public void PressurePlateHeldForItsTimeOpensTheBarrierItIsLinkedToAndItsLights()
        {
            RunScene run = RunSceneTesting.Begin();
            run.Drive(30);
            Vector2 car = run.Scene.Car.transform.position;
            var barrier = GameContent.Spawn<BarrierWall>(run.Scene, GameContent.BARRIER, car + new Vector2(-4.75f, 30f), "RobotWall", ("EXPANDABLE_WIDTH_KEY", 3));
            barrier.Data.m_HashCode = 2;
            var plate = GameContent.Spawn<PressurePlate>(run.Scene, GameContent.PLATE, car, null, ("LINKED_ACTIVATE0", 2), ("TIMER_HOLD_SECONDS", 1.5f),
                ("PROGRESS_DECAY_ACTIVE", true), ("PROGRESS_DECAY_RATE", 1f));
            plate.OnDependenciesSpawned(new List<GameEntity> { plate, barrier });
            GameObject lights = barrier.transform.Find("Lights/On").gameObject;
            Collider2D player = run.Scene.Context.CarCollider;

            // Held a second of its one and a half, then left for half a second: the barrier stays, its lights off.
            run.Contact(player, plate.Collider());
            Hold(run, player, plate.Collider(), 20);
            run.Drive(10);
            Assert.True(barrier.Collider().enabled);
            Assert.False(lights.activeSelf);

            // Back on it, the progress has decayed by what was left: a second more opens the barrier and lights it.
            run.Contact(player, plate.Collider());
            Hold(run, player, plate.Collider(), 16);
            Assert.True(barrier.Collider().enabled);
            Hold(run, player, plate.Collider(), 6);
            Assert.False(barrier.Collider().enabled);
            Assert.True(lights.activeSelf);
        }

        [Fact]
        public void TeslaCoilsLinkedByTheirDataAreJoinedByLightningThatHurtsUntilOneFalls()
        {
            RunScene run = RunSceneTesting.Begin();
            run.Scene.Pool.CreateEntityPool(GameContent.LIGHTNING, GameContent.Prefab(GameContent.LIGHTNING), 1);
            run.Drive(30);
            Vector2 car = run.Scene.Car.transform.position;
            var left = GameContent.Spawn<TeslaCoilDestructible>(run.Scene, GameContent.COIL, car + new Vector2(-2.5f, 10f), "TeslaCoil", (TeslaCoilDestructible.LINKED_COIL_KEYS[0], 4));
            var right = GameContent.Spawn<TeslaCoilDestructible>(run.Scene, GameContent.COIL, car + new Vector2(2.5f, 10f), "TeslaCoil");
            right.Data.m_HashCode = 4;
            left.OnDependenciesSpawned(new List<GameEntity> { left, right });
            right.OnDependenciesSpawned(new List<GameEntity> { left, right });

            // One bolt between the two, across the lane between them, hurting as a coil does (25).
            TeslaCoilLightning lightning = Assert.Single(UnityEngine.Object.FindObjectsOfType<TeslaCoilLightning>());
            Assert.Equal(car + new Vector2(0f, 10f), (Vector2)lightning.transform.position);
            Assert.Equal(5f, lightning.transform.localScale.x, 3);
            float health = run.Scene.Health.CurrentHealth;
            run.Contact(run.Scene.Context.CarCollider, lightning.Collider());
            Assert.Equal(health - 25f, run.Scene.Health.CurrentHealth);

            // A coil shot down takes its lightning with it.
            right.GetComponent<HealthComponent>().Hit(50f);
            Assert.False(lightning.gameObject.activeSelf);
        }

        #endregion

        #region Turrets and moving hazards

        [Fact]
        public void TurretFiresItsBurstsOnlyWhileSeenAndStopsOncePassed()
        {
            RunScene run = RunSceneTesting.Begin();
            run.Drive(30);
            var entity = GameContent.Spawn<GameEntityDestructible>(run.Scene, GameContent.TURRET, run.Scene.Car.transform.position + new Vector3(0f, 30f, 0f), "Turret");
            var turret = entity.GetComponent<TelraTia.BBDrift.GameScene.StraightShootingTurret>();
            TelraTia.BBDrift.GameScene.FiringComponent gun = turret.FiringComponents[0];
            // Its shots last long enough to be counted.
            gun.MaxLifetime = 10f;
            VisibilityUpdater visibility = turret.GetComponentInChildren<VisibilityUpdater>();

            // Off screen it holds its fire.
            run.Drive(10);
            Assert.Empty(run.Scene.FlyingProjectiles());

            // Seen by the camera: a burst of two shots a tenth of a second apart, the next burst a second later, each
            // shot dealing the turret's bullet damage.
            visibility.SendMessage("OnBecameVisible");
            Assert.Single(run.Scene.FlyingProjectiles());
            run.Drive(3);
            Assert.Equal(2, run.Scene.FlyingProjectiles().Count);
            Assert.Equal(10f, gun.Damage);
            run.Drive(20);
            Assert.Equal(4, run.Scene.FlyingProjectiles().Count);

            // Once the player has passed it, it fires no more.
            run.Drive(40);
            Assert.True(run.Scene.Car.transform.position.y > turret.transform.position.y);
            Assert.Equal(4, run.Scene.FlyingProjectiles().Count);
        }

        #endregion

        #region Trigger zones and triggerables

        /// <summary>A segment's zone that turns the car into the robot, across the road, linked (by its data) to a billboard of the segment.</summary>
        private static GameEntityTrigger TransformZone(RunScene run, float y, out GameEntityTriggerable linked)
        {
            linked = GameContent.Spawn<GameEntityTriggerable>(run.Scene, GameContent.BILLBOARD, new Vector2(6f, y));
            linked.Data.m_HashCode = 7;
            var zone = GameContent.Spawn<GameEntityTrigger>(run.Scene, GameContent.TO_ROBOT, new Vector2(0f, y), null, (GameEntityTrigger.LINKED_TRIGGERABLE_KEYS[0], 7));
            zone.OnDependenciesSpawned(new List<GameEntity> { zone, linked });
            return zone;
        }

        [Fact]
        public void TransformZoneTurnsTheCarIntoTheRobotOnlyInRobotModeAndFiresItsLinkedTriggerables()
        {
            RunScene run = RunSceneTesting.Begin();
            run.Drive(30);
            Collider2D car = run.Scene.Context.CarCollider;

            // While dodging, a transform zone leaves the car a car, but still sets off what it is linked to.
            run.Modes.SetCurrentState(eGameModeStateId.DODGING_STATE, eBiomeId.CITY, eBiomeId.CITY);
            GameEntityTriggerable linked;
            GameEntityTrigger zone = TransformZone(run, run.Scene.Car.transform.position.y, out linked);
            int triggered = 0;
            linked.OnTriggered += () => triggered++;
            run.Contact(car, zone.Collider());
            run.Drive(30);
            Assert.False(run.Scene.Context.IsRobot);
            Assert.Equal(1, triggered);
            Assert.False(zone.IsTriggerActive);

            // In the robot mode the next zone turns it into the robot.
            run.Modes.SetCurrentState(eGameModeStateId.ROBOT_STATE, eBiomeId.BASE, eBiomeId.BASE);
            zone = TransformZone(run, run.Scene.Car.transform.position.y, out linked);
            run.Contact(car, zone.Collider());
            run.Drive(30);
            Assert.True(run.Scene.Context.IsRobot);
        }

        [Fact]
        public void SpeedZonesSlowTheRunAndSpeedItBackAndAColourDodgeZoneFadesTheOverlayIn()
        {
            RunScene run = RunSceneTesting.Begin();
            run.Drive(30);
            Collider2D car = run.Scene.Context.CarCollider;
            float y = run.Scene.Car.transform.position.y;

            // The slow-down zone's data: 0.5 times the speed, reached in half a second; the next zone back to 1.
            run.Contact(car, GameContent.Spawn<SpeedChangeTrigger>(run.Scene, GameContent.SLOW_ZONE, new Vector2(0f, y), null,
                ("SPEED_MULTIPLIER_DATA_KEY", 0.5f), ("SPEED_LERP_TIME_DATA_KEY", 0.5f)).Collider());
            run.Drive(20);
            Assert.Equal(0.5f, Time.timeScale, 2);
            run.Contact(car, GameContent.Spawn<SpeedChangeTrigger>(run.Scene, GameContent.SLOW_ZONE, new Vector2(0f, run.Scene.Car.transform.position.y), null,
                ("SPEED_MULTIPLIER_DATA_KEY", 1f), ("SPEED_LERP_TIME_DATA_KEY", 0.5f)).Collider());
            run.Drive(20);
            Assert.Equal(1f, Time.timeScale, 2);

            // Past the city's zone, the colour dodge overlay fades in over its second.
            Renderer overlay = run.Scene.Root.transform.Find("ColorDodge").GetComponent<Renderer>();
            run.Contact(car, GameContent.Spawn<GameEntityColorDodgeTrigger>(run.Scene, GameContent.DODGE_ON, new Vector2(0f, run.Scene.Car.transform.position.y)).Collider());
            run.Drive(10);
            Assert.True(overlay.enabled);
            Assert.Equal(0.5f, overlay.material.GetFloat("_Blend"), 1);
        }

        #endregion

        #region Rules: boss progression, game mode ids, entity attributes, colour ramps

        [Fact]
        public void BossProgressionActivatesTheUpcomingBossAndMovesOnWhenItIsDefeated()
        {
            BossDataManager bosses = BossDataManager.Instance;
            BossData first = bosses.GetBossAtDifficulty(1);

            // A new player has no active boss until a run starts its fight; the onboarding's first run fights the final
            // boss, Megatron, with the first boss made active (its score is the run's target).
            Assert.Null(bosses.GetActiveBoss());
            Assert.Same(first, bosses.GetActiveBoss(forceSkipActiveCheck: true));
            Assert.Same(bosses.GetBossAtDifficulty(bosses.FinalBossDifficulty), bosses.GetActiveBoss(false, true));
            Assert.Same(first, bosses.GetActiveBoss());
            Assert.True(bosses.HasBoss);
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            Assert.Same(first, bosses.GetActiveBoss(false, true));
            Assert.Equal(1, bosses.UpdateDifficultyLevel());
            Assert.Equal("CHOPPER", first.LocalizedBossName);

            first.UpdateState(BossData.eBossState.DEFEATED);
            SaveManager.Instance.Save("LastDefeatedBoss", first.BossName);
            RestartSingletons();
            bosses = BossDataManager.Instance;

            // The progress is saved: the next boss waits, the difficulty rises, the leaderboard still shows the old state.
            Assert.False(bosses.HasBoss);
            Assert.Equal(2, bosses.DifficultyLevel);
            Assert.Equal(first.BossName, bosses.GetLastDefeatedBoss().BossName);
            Assert.Equal(BossData.eBossState.INACTIVE, bosses.GetLastDefeatedBoss().PreviousState);
            Assert.Same(bosses.GetBossAtDifficulty(2), bosses.GetUndefeatedBossWithLowestPoints());

            foreach (BossData boss in bosses.GetAllBossDatas())
            {
                boss.UpdateState(BossData.eBossState.DEFEATED);
            }
            Assert.Null(bosses.GetActiveBoss(false, true));
            Assert.Equal(bosses.FinalBossDifficulty, bosses.UpdateDifficultyLevel());
        }

        [Fact]
        public void GameModeIdsComeFromTheirNamesAndKnowBossRobotAndCarModes()
        {
            eGameModeStateId plane = "PLANE_STATE";

            Assert.Same(eGameModeStateId.PLANE_STATE, plane);
            Assert.Equal("DODGING_STATE", eGameModeStateId.DODGING_STATE.Value);
            Assert.True(eGameModeStateId.IsBoss(plane) && plane.IsRobot() && !plane.IsCar());
            Assert.True(eGameModeStateId.MORTAR_STATE.IsCar());
            Assert.False(eGameModeStateId.IsBoss(eGameModeStateId.ROBOT_STATE));
            // The multi-type boss leaves the car or robot choice to its phases.
            Assert.False(eGameModeStateId.MULTI_TYPE_BOSS_STATE.IsCar() || eGameModeStateId.MULTI_TYPE_BOSS_STATE.IsRobot());
            Assert.Throws<InvalidCastException>(() => { eGameModeStateId unknown = "NO_STATE"; });
        }

        [Fact]
        public void EntityAttributesScaleWithTheBossDifficulty()
        {
            EntityAttributesConfiguration.EntityAttributesData barrel = EntityAttributesDataManager.Instance.GetObjectAttribute("Barrel");
            EntityAttributesConfiguration.EntityAttributesData unknown = EntityAttributesDataManager.Instance.GetObjectAttribute("NoSuchObject");

            Assert.Equal(20f, barrel.Health);
            Assert.Equal(100, barrel.ExplosionObstacleDamage);
            Assert.Equal(-1f, unknown.Health);
            Assert.Equal(1f, unknown.ScoreModifier);

            // One boss down: the progression table gives objects 1.5 times their health.
            BossDataManager.Instance.GetBossAtDifficulty(1).UpdateState(BossData.eBossState.DEFEATED);
            Assert.Equal(30f, EntityAttributesDataManager.Instance.GetObjectAttribute("Barrel").Health);
        }

        [Fact]
        public void ColorizerMovesItsMaterialsFromOneRampToAnother()
        {
            var colorizer = new GameObject("Colorizer").AddComponent<ColorizeController>();
            var road = new Material(Shader.Find("AlriLix/Default"));
            var main = new MultiColorRampData.sColorRamp { Name = "Main", Colors = new[] { Color.black, Color.white } };
            var boss = new MultiColorRampData.sColorRamp { Name = "Boss", Colors = new[] { Color.red, Color.red } };
            colorizer.AddColorizeMaterials(new[] { road });

            colorizer.BeginTransition(main, boss, 1f);
            StandIn.Step(5, 0.1f);

            Assert.Equal(0.5f, road.GetColor("_RampColor0").r, 2);
            Assert.Equal(0.5f, road.GetColor("_RampColor1").g, 2);

            StandIn.Step(10, 0.1f);
            var wall = new Material(Shader.Find("AlriLix/Default"));
            colorizer.AddColorizeMaterials(new[] { wall });

            // The transition ends on the boss ramp, and a material registered afterwards takes it at once.
            Assert.Equal(Color.red, road.GetColor("_RampColor1"));
            Assert.Equal(Color.red, wall.GetColor("_RampColor0"));
        }

        #endregion
    }
}
