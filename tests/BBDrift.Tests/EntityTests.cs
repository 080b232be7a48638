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
    /// <summary>Jobs 8 to 11: the run's world (entities, collisions, health, obstacles, turrets, triggers).</summary>
    public class EntityTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            StandIn.SetTouches();
            base.Dispose();
        }

        /// <summary>A road obstacle of a segment, with the attributes of its id, on the destructibles' layer.</summary>
        private static T Obstacle<T>(RunScene run, string attributeId, Vector2 position) where T : GameEntityCollidable
        {
            var obstacleObject = new GameObject(attributeId);
            obstacleObject.SetActive(false);
            obstacleObject.transform.SetParent(run.Scene.Shifter.ShiftedTransform);
            obstacleObject.transform.position = position;
            obstacleObject.layer = LayerMask.NameToLayer("Destructible");
            var collider = obstacleObject.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            T obstacle = obstacleObject.AddComponent<T>();
            SetField(obstacle, "m_Collider", collider);
            SetField(obstacle, "m_SubEntities", new GameEntityCollidable[0]);
            if (obstacle is GameEntityDestructible)
            {
                SetField(obstacle, "m_HealthComponent", obstacleObject.GetComponent<HealthComponent>() ?? obstacleObject.AddComponent<HealthComponent>());
            }
            obstacle.Data.m_AttributeID = attributeId;
            obstacleObject.SetActive(true);
            obstacle.Initialize(null);
            return obstacle;
        }

        #region Job 8: collide, take damage, heal and die

        [Fact]
        public void MediatorHandlesAContactOnceBothSidesReportedIt()
        {
            RunScene run = RunSceneTesting.Begin();
            run.Drive(30);
            var wall = Obstacle<GameEntityCollidable>(run, "BreakableWall", run.Scene.Car.transform.position);
            int entered = 0;
            wall.OnTriggerEnter += (entity, other) => entered++;
            Collider2D car = run.Scene.Context.CarCollider;
            float health = run.Scene.Health.CurrentHealth;

            // One side's report alone is not a contact.
            RunScene.Report(car, "OnTriggerEnter2D", wall.Collider());
            run.Scene.Mediator.OnLatePhysicsUpdate();
            Assert.Equal(health, run.Scene.Health.CurrentHealth);

            // Both reports: the wall hears of the car, and the car takes the wall's collision damage (30).
            run.Scene.Mediator.OnPhysicsUpdate();
            run.Touch(car, wall.Collider());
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

        #region Job 9: road obstacles

        [Fact]
        public void ShotBarrelExplodesHurtingThePlayerNearbyAndDestroyingTheWallBesideIt()
        {
            RunScene run = RunSceneTesting.Begin();
            run.Scene.Context.CarCollider.gameObject.layer = LayerMask.NameToLayer("Player");
            run.Drive(30);
            // The barrel lies where the car will be when it goes off.
            Vector2 car = run.Scene.Car.transform.position;
            var barrel = Obstacle<GameEntityExplodable>(run, "Barrel", car + new Vector2(0f, 4f));
            var wall = Obstacle<GameEntityDestructible>(run, "BreakableWall", car + new Vector2(2.5f, 4f));
            var farWall = Obstacle<GameEntityDestructible>(run, "BreakableWall", car + new Vector2(0f, 8f));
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

        #endregion

        #region Job 10: turrets and moving hazards

        [Fact]
        public void TurretFiresItsBurstsOnlyWhileSeenAndStopsOncePassed()
        {
            RunScene run = RunSceneTesting.Begin();
            run.Drive(30);
            var turretObject = new GameObject("Turret");
            turretObject.SetActive(false);
            turretObject.transform.SetParent(run.Scene.Shifter.ShiftedTransform);
            turretObject.transform.position = run.Scene.Car.transform.position + new Vector3(0f, 30f, 0f);
            var collider = turretObject.AddComponent<BoxCollider2D>();
            var entity = turretObject.AddComponent<GameEntityDestructible>();
            SetField(entity, "m_Collider", collider);
            SetField(entity, "m_SubEntities", new GameEntityCollidable[0]);
            SetField(entity, "m_HealthComponent", turretObject.GetComponent<HealthComponent>());
            entity.Data.m_AttributeID = "Turret";
            var gun = PlayerScene.Add<TelraTia.BBDrift.GameScene.FiringComponent>(turretObject, "Gun");
            SetField(gun, "m_FiringLocation", gun.transform);
            var bullets = new TelraTia.BBDrift.GameScene.BaseFiringComponent.FiringData(PlayerScene.BULLET);
            bullets.MaxLifetime = 10f;
            SetField(gun, "m_StartFiringData", bullets);
            SetField(gun, "m_CollidersToIgnoreCollisionsWith", new List<Collider2D>());
            var visibility = PlayerScene.Add<VisibilityUpdater>(turretObject, "Visual");
            var turret = turretObject.AddComponent<TelraTia.BBDrift.GameScene.StraightShootingTurret>();
            SetField(turret, "m_FiringComponents", new[] { gun });
            SetField(turret, "m_GameEntity", entity);
            SetField(turret, "m_VisibilityUpdater", visibility);
            SetField(turret, "m_ProjectilesPerShot", 2);
            SetField(turret, "m_DelayBetweenProjectiles", 0.1f);
            SetField(turret, "m_DelayBetweenShots", 1f);
            turretObject.SetActive(true);
            entity.Initialize(null);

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

        #region Job 11: trigger zones and triggerables

        /// <summary>A segment's transform zone across the road, linked (by its data) to a triggerable of the segment.</summary>
        private static GameEntityTrigger TransformZone(RunScene run, float y, out GameEntityTriggerable linked)
        {
            var zoneObject = new GameObject("TransformZone");
            zoneObject.SetActive(false);
            zoneObject.transform.SetParent(run.Scene.Shifter.ShiftedTransform);
            zoneObject.transform.position = new Vector3(0f, y, 0f);
            var collider = zoneObject.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(20f, 1f);
            collider.isTrigger = true;
            var zone = zoneObject.AddComponent<GameEntityTrigger>();
            SetField(zone, "m_Collider", collider);
            SetField(zone, "m_SubEntities", new GameEntityCollidable[0]);
            SetField(zone, "m_StateToTriggerTo", TelraTia.BBDrift.GameScene.CarContext.eCarStates.CAR_TO_ROBOT);
            var linkedObject = new GameObject("Linked");
            linkedObject.transform.SetParent(run.Scene.Shifter.ShiftedTransform);
            linked = linkedObject.AddComponent<GameEntityTriggerable>();
            linked.SaveEntityData();
            zone.Data[string.Format(GameEntityTrigger.LINKED_TRIGGERABLE_KEY, 0)] = linked.Data.m_HashCode;
            zoneObject.SetActive(true);
            zone.Initialize(null);
            linked.Initialize(null);
            zone.OnDependenciesSpawned(new List<GameEntity> { zone, linked });
            return zone;
        }

        [Fact]
        public void TransformZoneTurnsTheCarIntoTheRobotOnlyInRobotModeAndFiresItsLinkedTriggerables()
        {
            RunScene run = RunSceneTesting.Begin(states: context =>
            {
                RunScene.State<GameModeDodgingState>(context, eGameModeStateId.DODGING_STATE);
                RunScene.State<GameModeRobotState>(context, eGameModeStateId.ROBOT_STATE);
            });
            run.Drive(30);
            Collider2D car = run.Scene.Context.CarCollider;

            // While dodging, a transform zone leaves the car a car, but still sets off what it is linked to.
            run.Modes.SetCurrentState(eGameModeStateId.DODGING_STATE, eBiomeId.CITY, eBiomeId.CITY);
            GameEntityTriggerable linked;
            GameEntityTrigger zone = TransformZone(run, run.Scene.Car.transform.position.y, out linked);
            int triggered = 0;
            linked.OnTriggered += () => triggered++;
            run.Touch(car, zone.Collider());
            run.Drive(30);
            Assert.False(run.Scene.Context.IsRobot);
            Assert.Equal(1, triggered);
            Assert.False(zone.IsTriggerActive);

            // In the robot mode the next zone turns it into the robot.
            run.Modes.SetCurrentState(eGameModeStateId.ROBOT_STATE, eBiomeId.BASE, eBiomeId.BASE);
            zone = TransformZone(run, run.Scene.Car.transform.position.y, out linked);
            run.Touch(car, zone.Collider());
            run.Drive(30);
            Assert.True(run.Scene.Context.IsRobot);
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
