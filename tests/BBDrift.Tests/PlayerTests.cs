using System.Collections.Generic;
using Cinemachine;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Character;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia.BBDrift.GameScene.Health;
using TelraTia.BBDrift.Score;
using TelraTia.BudgeAnimations;
using TelraTia.Patterns.Pooling;
using TMPro;
using UnityEngine;
using BBDrift.Scenes;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>The tests' own uses of the player's scene: its start, and the road objects and contacts they set up.</summary>
    internal static class PlayerSceneTesting
    {
        /// <summary>Wakes the scene and runs its first frame; the loop runs from then on.</summary>
        public static void Start(this PlayerScene scene, bool running = true)
        {
            GameContent.EntityPrefabs();
            scene.Root.SetActive(true);
            scene.Pool.CreateProjectilePool(PlayerScene.BULLET, PlayerScene.ProjectilePrefab<ProjectileComponent>(scene.PrefabRoot, PlayerScene.BULLET), 4);
            scene.Pool.CreateProjectilePool(PlayerScene.MISSILE, PlayerScene.ProjectilePrefab<MissileComponent>(scene.PrefabRoot, PlayerScene.MISSILE), 2);
            ExecutionOrderParent.IsGameSceneRunning = running;
            StandIn.Step(1, 0.02f);
        }

        /// <summary>The projectiles in flight (the controller's children that are active).</summary>
        public static List<ProjectileComponent> FlyingProjectiles(this PlayerScene scene)
        {
            var flying = new List<ProjectileComponent>();
            foreach (Transform child in scene.Projectiles.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    flying.Add(child.GetComponent<ProjectileComponent>());
                }
            }
            return flying;
        }

        /// <summary>Turns the car into the robot, which fires.</summary>
        public static void GoToRobot(this PlayerScene scene)
        {
            scene.Car.GoToCar(true);
            StandIn.Step(30, 0.02f);
            scene.Car.GoToRobot();
            StandIn.Step(30, 0.02f);
        }

        /// <summary>
        /// A trigger contact found by the physics step: both colliders report it, as Unity calls both, between the
        /// frame's physics update (the mediator clears its pairs) and its late one, where the mediator handles them.
        /// </summary>
        public static void Contact(this PlayerScene scene, Collider2D a, Collider2D b)
        {
            scene.Mediator.OnPhysicsUpdate();
            a.SendMessage("OnTriggerEnter2D", b, SendMessageOptions.DontRequireReceiver);
            b.SendMessage("OnTriggerEnter2D", a, SendMessageOptions.DontRequireReceiver);
            scene.Mediator.OnLatePhysicsUpdate();
        }

        /// <summary>
        /// A contact that begins in a frame's physics step, reported by the start to both sides (two solid colliders'
        /// if <paramref name="collision"/>), between the frame's physics update and its late one, where the mediator
        /// handles it.
        /// </summary>
        public static void Contact(this RunScene run, Collider2D a, Collider2D b, bool collision = false)
        {
            run.Scene.Mediator.OnPhysicsUpdate();
            if (collision)
            {
                run.Collide(a, b);
            }
            else
            {
                run.Touch(a, b);
            }
            run.Scene.Mediator.OnLatePhysicsUpdate();
        }

    }

    /// <summary>
    /// The player's run: drive, car and robot, camera, shoot, boosts, pickups, score and the character data, each
    /// through the game scene's own objects; then the rules they rest on.
    /// </summary>
    public class PlayerTests : GameTest
    {
        /// <summary>The scenes are those of a player past the onboarding.</summary>
        public PlayerTests()
        {
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
        }

        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            StandIn.SetTouches();
            base.Dispose();
        }

        [Fact]
        public void CarMovesUpAtItsSpeedAndSteersTowardTheFingerWithinTheViewport()
        {
            var scene = new PlayerScene();
            scene.Start();
            scene.Context.GoToCar();
            float startY = scene.CameraMover.position.y;

            scene.Hold(new Vector2(0.9f, 0.5f), TouchPhase.Began);
            StandIn.Step(1, 0.02f);
            scene.Hold(new Vector2(1.2f, 0.5f), TouchPhase.Moved);
            StandIn.Step(10, 0.02f);

            // The run advances at the car's speed from the cars configuration (15 units a second)...
            Assert.Equal(15f, scene.Movement.VerticalSpeed);
            Assert.Equal(startY + 15f * 11 * 0.02f, scene.CameraMover.position.y, 2);
            // ...and the car heads for the finger, held at the viewport's right edge (the road is wider) and, as a car,
            // at the camera's tracking height; the catch-up speed is capped.
            Vector4 edges = scene.Cameras.GetScreenEdges();
            Vector2 goal = new Vector2(edges.y, Mathf.Lerp(edges.w, edges.z, 0.3f));
            Vector2 expected = Vector2.ClampMagnitude(15f * (goal - scene.Body.position), 100f);
            Assert.Equal(expected.x, scene.Body.velocity.x, 2);
            Assert.Equal(expected.y, scene.Body.velocity.y, 2);
        }

        /// <summary>Records the states a car context tells its observers it changed to.</summary>
        private class StateLog : IObserver
        {
            public readonly List<string> States = new List<string>();

            public void OnNotify(ISubject aSubject, object aArgs)
            {
                sNotification notification = (sNotification)aArgs;
                if (notification.Key == CarContext.ON_STATE_CHANGE_KEY)
                {
                    States.Add((string)notification.args[0]);
                }
            }
        }

        [Fact]
        public void CarTurnsIntoRobotAndBackThenDiesEachStateAnimatedAndTold()
        {
            var scene = new PlayerScene();
            scene.Start();
            var log = new StateLog();
            scene.Context.RegisterObserver(log);
            BudgeAnimator torso = scene.Context.AnimatedVisualParent.GetChild(0).GetComponent<BudgeAnimator>();

            scene.Car.GoToCar(true);
            Assert.Equal("BB_Transform_BottoCar", torso.CurrentAnimation);
            Assert.True(scene.Health.Invulnerable);
            StandIn.Step(30, 0.02f);
            Assert.Equal("BB_Idle", torso.CurrentAnimation);
            Assert.False(scene.Context.LegsTransform.gameObject.activeSelf);
            Assert.False(scene.Health.Invulnerable);

            scene.Car.GoToRobot();
            Assert.True(scene.Context.RobotCollider.enabled);
            Assert.False(scene.Context.CarCollider.enabled);
            StandIn.Step(30, 0.02f);
            Assert.Equal("BB_RunCycle", torso.CurrentAnimation);
            Assert.True(scene.Context.LegsTransform.gameObject.activeSelf);
            Assert.True(scene.Gun.CanFire);
            Assert.True(scene.Movement.AllowVerticalMovement);

            bool exploded = false;
            scene.Car.OnPlayerDeath(() => exploded = true);
            Assert.Equal("BB_Fall", torso.CurrentAnimation);
            StandIn.Step(30, 0.02f);
            Assert.True(exploded);

            Assert.Equal(new[]
            {
                "ROBOT_TO_CAR", "CAR_IDLE", "CAR_TO_ROBOT", "ROBOT_RUN", "ROBOT_DEATH", "ROBOT_DEATH_IDLE"
            }, log.States);
        }

        [Fact]
        public void CameraSwitchesZoomsWithSpeedAndShakesOnAHitByTheCameraConfig()
        {
            var scene = new PlayerScene();
            scene.Start();
            CinemachineVirtualCamera carCamera = scene.VirtualCameras[eCameraType.CAR];
            Assert.Equal(11, scene.VirtualCameras[eCameraType.LOADING].Priority);

            scene.Cameras.SwitchCamera(eCameraType.CAR);
            Assert.Equal(11, carCamera.Priority);
            Assert.Equal(10, scene.VirtualCameras[eCameraType.LOADING].Priority);
            // Before any zoom, the lens keeps its size.
            StandIn.Step(10, 0.02f);
            Assert.Equal(10f, carCamera.m_Lens.OrthographicSize);

            // From the config: no zoom at 15 u/s and below, 1.25 times at 32 u/s and above.
            scene.Cameras.SetVelocity(new Vector2(0f, 32f));
            StandIn.Step(150, 0.02f);
            Assert.Equal(12.5f, carCamera.m_Lens.OrthographicSize, 1);
            scene.Cameras.SetVelocity(new Vector2(0f, 15f));
            StandIn.Step(150, 0.02f);
            Assert.Equal(10f, carCamera.m_Lens.OrthographicSize, 1);

            // A hit of 30 % of the car's health shakes at the 50 % step's intensity (1) for the damage shake time.
            Application.targetFrameRate = 60;
            scene.Health.Hit(30f);
            Assert.True(scene.Cameras.IsShaking);
            StandIn.Step(1, 0.02f);
            Assert.InRange(scene.Shake.ShakeOffset.magnitude, 1e-6f, 1f * 0.05f * 0.02f * 60);
            StandIn.Step(25, 0.02f);
            Assert.False(scene.Cameras.IsShaking);
            Assert.Equal(Vector2.zero, scene.Shake.ShakeOffset);
            Application.targetFrameRate = -1;
        }

        [Fact]
        public void RobotFiresPooledBulletsAtItsRateThatDamageWhatTheyHitAndMissilesHome()
        {
            var scene = new PlayerScene();
            scene.Start();
            scene.GoToRobot();
            foreach (ProjectileComponent flying in scene.FlyingProjectiles())
            {
                flying.DestroyProjectile();
            }
            StandIn.Step(1, 0.02f);

            // Four shots a second (the character's rate), each worth a quarter of the blaster's damage per second.
            StandIn.Step(50, 0.02f);
            List<ProjectileComponent> bullets = scene.FlyingProjectiles();
            Assert.Equal(4, bullets.Count);
            float blasterDps = SingletonComponent<TelraTia.BBDrift.Configs.PlayerCarsDataManager>.Instance.GetCarStats(CarUtilities.eCars.BUMBLEBEE).WeaponData.BlasterDPS;
            Assert.Equal(blasterDps / 4f, bullets[0].Damage, 3);
            Assert.True(bullets[1].transform.position.y > bullets[3].transform.position.y);

            scene.Gun.CanFire = false;
            var obstacle = GameContent.Spawn<GameEntityDestructible>(scene, GameContent.STEEL_WALL, bullets[0].transform.position, "BreakableWall");
            scene.Contact(bullets[0].Collider(), obstacle.Collider());
            StandIn.Step(2, 0.02f);
            Assert.Equal(100f - blasterDps / 4f, obstacle.GetComponent<HealthComponent>().CurrentHealth, 3);
            Assert.False(bullets[0].gameObject.activeSelf);
            Assert.Equal(scene.Pool.transform, bullets[0].transform.parent.parent);

            // A missile turns toward the destructible it finds around it.
            obstacle.gameObject.SetActive(false);
            var target = GameContent.Spawn<GameEntityDestructible>(scene, GameContent.STEEL_WALL, new Vector2(4f, 4f), "BreakableWall");
            scene.MissileLauncher.ForceFire();
            MissileComponent missile = scene.Projectiles.GetComponentInChildren<MissileComponent>();
            Vector2 start = missile.transform.position;
            StandIn.Step(20, 0.02f);
            Assert.True(missile.Direction.x > 0.1f);
            Assert.True(Vector2.Distance(missile.transform.position, target.transform.position) < Vector2.Distance(start, target.transform.position));

            // Far up the road, it heads for the destructible ahead, not a nearer one behind it.
            target.gameObject.SetActive(false);
            missile.DestroyProjectile();
            StandIn.Step(1, 0.02f);
            scene.Car.transform.position = new Vector3(0f, 300f, 0f);
            var ahead = GameContent.Spawn<GameEntityDestructible>(scene, GameContent.STEEL_WALL, new Vector2(4f, 306f), "BreakableWall");
            GameContent.Spawn<GameEntityDestructible>(scene, GameContent.STEEL_WALL, new Vector2(-2f, 298f), "BreakableWall");
            scene.MissileLauncher.ForceFire();
            missile = scene.Projectiles.GetComponentInChildren<MissileComponent>();
            start = missile.transform.position;
            StandIn.Step(20, 0.02f);
            Assert.True(missile.Direction.x > 0.1f);
            Assert.True(Vector2.Distance(missile.transform.position, ahead.transform.position) < Vector2.Distance(start, ahead.transform.position));
        }

        [Fact]
        public void PickedBoostsLastTheirConfiguredTimeShieldingMagnetizingAndMultiplyingTheScore()
        {
            foreach (CarUtilities.ePickup unlocked in new[] { CarUtilities.ePickup.SHIELD_PICKUP, CarUtilities.ePickup.SCORE_PICKUP, CarUtilities.ePickup.MAGNET_PICKUP })
            {
                BoostDataManager.Instance.UpgradePickup(unlocked, false);
            }
            var scene = new PlayerScene();
            scene.Start();
            Collider2D collector = scene.Collector.GetComponent<Collider2D>();

            // Level 1 from the boost config: shield 6 s, score x2 for 8 s, magnet of radius 4 for 8 s.
            scene.Contact(collector, GameContent.Spawn<Shield>(scene, CarUtilities.GetPickupPath(CarUtilities.ePickup.SHIELD_PICKUP), Vector2.zero).Collider());
            scene.Contact(collector, GameContent.Spawn<TelraTia.BBDrift.GameScene.Score>(scene, CarUtilities.GetPickupPath(CarUtilities.ePickup.SCORE_PICKUP), Vector2.zero).Collider());
            scene.Contact(collector, GameContent.Spawn<Magnet>(scene, CarUtilities.GetPickupPath(CarUtilities.ePickup.MAGNET_PICKUP), Vector2.zero).Collider());
            Assert.True(scene.Boosts.IsActive(Boost.eType.SHIELD));
            Assert.True(scene.Boosts.IsActive(Boost.eType.SCORE));
            Assert.True(scene.Boosts.IsActive(Boost.eType.MAGNET));
            Assert.Equal(2f, scene.Score.BoostMultiplier);

            scene.Health.Hit(20f);
            Assert.Equal(scene.Health.MaxHealth, scene.Health.CurrentHealth);
            int coins = PlayerFunds.GetAmount<SoftCurrency>();
            SoftCurrencyPickup coin = GameContent.Spawn<SoftCurrencyPickup>(scene, CarUtilities.GetPickupPath(CarUtilities.ePickup.SOFT_CURRENCY_PICKUP), new Vector2(3f, 0f));
            StandIn.Step(1, 0.02f);
            Assert.True(coin.IsPickedUp);
            Assert.Equal(coins + 5, PlayerFunds.GetAmount<SoftCurrency>());

            StandIn.Step(300, 0.02f);
            Assert.False(scene.Boosts.IsActive(Boost.eType.SHIELD));
            Assert.True(scene.Boosts.IsActive(Boost.eType.SCORE));
            scene.Health.Hit(20f);
            Assert.Equal(scene.Health.MaxHealth - 20f, scene.Health.CurrentHealth);

            StandIn.Step(100, 0.02f);
            Assert.False(scene.Boosts.IsActive(Boost.eType.SCORE | Boost.eType.MAGNET));
            Assert.Equal(1f, scene.Score.BoostMultiplier);
        }

        [Fact]
        public void CollectedCoinsAndCrystalsGoToTheFundsRepairsHealAndACrateDropsOneOfItsPickups()
        {
            TelraTia.SeededRandom.Root.Initialize(7);
            var scene = new PlayerScene(s => s.AddService(PlayerScene.Add<HardCurrencySpawnController>(s.Root, "HardCurrencySpawner"), false));
            scene.Start();
            Collider2D collector = scene.Collector.GetComponent<Collider2D>();

            // From the pickups config: 5 coins (times the character's level multiplier, 1) and 1 crystal a pickup.
            int coins = PlayerFunds.GetAmount<SoftCurrency>();
            int crystals = PlayerFunds.GetAmount<HardCurrency>();
            scene.Contact(collector, GameContent.Spawn<SoftCurrencyPickup>(scene, CarUtilities.GetPickupPath(CarUtilities.ePickup.SOFT_CURRENCY_PICKUP), Vector2.zero).Collider());
            scene.Contact(collector, GameContent.Spawn<HardCurrencyPickup>(scene, CarUtilities.GetPickupPath(CarUtilities.ePickup.HARD_CURRENCY_PICKUP), Vector2.zero).Collider());
            Assert.Equal(coins + 5, PlayerFunds.GetAmount<SoftCurrency>());
            Assert.Equal(crystals + 1, PlayerFunds.GetAmount<HardCurrency>());
            Assert.Equal(5, scene.Currencies.GetAmount<SoftCurrency>());
            Assert.Equal(1, scene.Currencies.GetAmount<HardCurrency>());

            // A repair heals a quarter of the health at level 1.
            BoostDataManager.Instance.UpgradePickup(CarUtilities.ePickup.REPAIR_PICKUP, false);
            scene.Health.Hit(50f);
            scene.Contact(collector, GameContent.Spawn<Repair>(scene, CarUtilities.GetPickupPath(CarUtilities.ePickup.REPAIR_PICKUP), Vector2.zero).Collider());
            Assert.Equal(scene.Health.MaxHealth * 0.75f, scene.Health.CurrentHealth, 3);

            // A destroyed crate drops one of the pickups its attributes weigh (the boosts only once unlocked).
            foreach (CarUtilities.ePickup type in new[] { CarUtilities.ePickup.SOFT_CURRENCY_PICKUP, CarUtilities.ePickup.HARD_CURRENCY_PICKUP, CarUtilities.ePickup.REPAIR_PICKUP })
            {
                scene.Pool.CreatePickupPool(CarUtilities.GetPickupPath(type), GameContent.Prefab(CarUtilities.GetPickupPath(type)), 1);
            }
            Crate crate = GameContent.Spawn<Crate>(scene, GameContent.CRATE, new Vector2(2f, 6f), "Crate");
            scene.Pickups.NotInSegmentPickups.Clear();
            crate.OnDestroyEntity(Vector2.up, crate.transform.position);

            Pickup dropped = Assert.Single(scene.Pickups.NotInSegmentPickups);
            Assert.Contains(dropped.PickupType, new[] { CarUtilities.ePickup.SOFT_CURRENCY_PICKUP, CarUtilities.ePickup.HARD_CURRENCY_PICKUP, CarUtilities.ePickup.REPAIR_PICKUP });
            Assert.Equal(new Vector2(2f, 6f), (Vector2)dropped.transform.position);
        }

        [Fact]
        public void CoinClusterBreaksIntoABundleOfCoinsThatFountainOutAroundIt()
        {
            var scene = new PlayerScene();
            scene.Start();
            scene.Pool.CreatePickupPool(GameContent.COIN, GameContent.Prefab(GameContent.COIN), 10);
            scene.Pickups.NotInSegmentPickups.Clear();
            var centre = new Vector2(0f, 40f);

            ObjectClusterPickup cluster = GameContent.Spawn<ObjectClusterPickup>(scene, GameContent.COIN_CLUSTER, centre);

            // From the pickups config, a bundle of 5 to 10 coins takes the cluster's place, each fountaining out.
            List<Pickup> coins = scene.Pickups.NotInSegmentPickups;
            Assert.InRange(coins.Count, 5, 10);
            Assert.False(cluster.gameObject.activeSelf);
            Assert.All(coins, coin => Assert.Equal(centre, (Vector2)coin.transform.position));
            StandIn.Step(40, 0.02f);
            Assert.All(coins, coin => Assert.InRange(Vector2.Distance(centre, coin.transform.position), 1f, 2f));
            Assert.All(coins, coin => Assert.Equal(Vector3.one, coin.transform.localScale));
        }

        [Fact]
        public void ActionsScoreTimesTheMultiplierWhoseBarFillsAndFallsAndTheHighScoreIsSaved()
        {
            var scene = new PlayerScene();
            scene.Start();

            // From the score config: a near miss is worth 2; the bar needs more than 10 to reach x2.
            for (int i = 0; i < 6; i++)
            {
                GameEventDispatcher.DispatchEvent(new ScoreEvent(ScoreController.eScoreType.NEAR_MISS));
            }
            Assert.Equal(12, scene.Score.Score);
            Assert.Equal("x2", GetMultiplierText(scene));
            GameEventDispatcher.DispatchEvent(new ScoreEvent(ScoreController.eScoreType.NEAR_MISS));
            Assert.Equal(16, scene.Score.Score);
            Assert.Equal(16, scene.Score.ScoreTotalPerType[ScoreController.eScoreType.NEAR_MISS]);
            Assert.Equal("1600", scene.Score.transform.Find("ScoreText").GetComponent<TextMeshPro>().text);

            // Each points popup shows the points in the HUD's scale (x100) and goes back to its pool once played.
            Assert.Contains(scene.Score.GetComponentsInChildren<ScoreVisual>(), visual => visual.GetComponent<TextMeshPro>().text == "400");
            StandIn.Step(10, 0.02f);
            Assert.NotEmpty(scene.Score.GetComponentsInChildren<ScoreVisual>());
            StandIn.Step(20, 0.02f);
            Assert.Empty(scene.Score.GetComponentsInChildren<ScoreVisual>());

            // A hit empties the bar: back to x1.
            scene.Health.Hit(10f);
            Assert.Equal("x1", GetMultiplierText(scene));
            GameEventDispatcher.DispatchEvent(new ScoreEvent(ScoreController.eScoreType.NEAR_MISS));
            Assert.Equal(18, scene.Score.Score);

            scene.Score.OnRunComplete();
            Assert.Equal(18, SaveManager.Instance.Load("HIGH_SCORE", 0));
        }

        [Fact]
        public void CharacterStatsComeFromTheCarsConfigAtTheLevelsTheSaveHolds()
        {
            var cars = SingletonComponent<TelraTia.BBDrift.Configs.PlayerCarsDataManager>.Instance;

            // A locked character is at its start level: Sideswipe starts at the second evolution (5 levels each).
            Assert.Equal(5, cars.StatLevel(CarUtilities.eCars.SIDESWIPE, CarUtilities.eStat.BLASTER));
            cars.UnlockCar(CarUtilities.eCars.BUMBLEBEE, false);
            cars.UpgradeStat(CarUtilities.eCars.BUMBLEBEE, CarUtilities.eStat.HEALTH, false);
            cars.UpgradeStat(CarUtilities.eCars.BUMBLEBEE, CarUtilities.eStat.HEALTH, false);

            RestartSingletons();
            cars = SingletonComponent<TelraTia.BBDrift.Configs.PlayerCarsDataManager>.Instance;
            Assert.True(cars.HasUnlockedCharacter(CarUtilities.eCars.BUMBLEBEE));
            Assert.Equal(2, cars.StatLevel(CarUtilities.eCars.BUMBLEBEE, CarUtilities.eStat.HEALTH));
            // Health at level 2 (the third entry, 3): between the equation's points (1, 100) and (30, 400).
            TelraTia.BBDrift.Configs.PlayerCarsDataManager.CarStats stats = cars.GetCarStats(CarUtilities.eCars.BUMBLEBEE);
            Assert.Equal(3f, stats.HealthData.Level);
            Assert.Equal(100f + 300f * 2f / 29f, stats.HealthData.Health, 3);
            Assert.Equal(15f, cars.CarSpeeds.Min);
        }

        #region Rules

        [Fact]
        public void ScoreBoostCountsOnceAndDistanceIsScoredEachIncrementWhileTheRunGoes()
        {
            var scene = new PlayerScene(s => PlayerScene.Add<DistanceTracker>(s.Root, "DistanceTracker"));
            scene.Start(false);
            StandIn.Step(50, 0.02f);
            Assert.Equal(0, scene.Score.ScoreTotalPerType[ScoreController.eScoreType.DISTANCE]);

            // The intro runs at the robot's 7 u/s: one distance point every 10 units driven.
            ExecutionOrderParent.IsGameSceneRunning = true;
            StandIn.Step(150, 0.02f);
            Assert.Equal(2, scene.Score.ScoreTotalPerType[ScoreController.eScoreType.DISTANCE]);
            Assert.Empty(scene.Score.GetComponentsInChildren<ScoreVisual>());

            scene.Score.BoostMultiplier = 2f;
            Assert.Equal(20, scene.Score.GetScoreToAdd(10));
        }

        [Fact]
        public void ScoreConfigReadsEveryMultiplierStepItLists()
        {
            StandIn.RegisterResource("Configs/ScoreConfig", new TextAsset("{ \"Multipliers\": [1, 2], \"ScorePerMultiplierIncrement\": [10, 20, 30] }"));

            ScoreConfig config = Singleton<ConfigLoader>.Instance.ScoreConfig;

            Assert.Equal(new[] { 1, 2 }, config.Multipliers);
            Assert.Equal(new[] { 10, 20, 30 }, config.ScorePerMultiplierIncrement);
        }

        [Fact]
        public void EachStatLevelStopsAtTheEndOfItsOwnLevelTable()
        {
            var cars = SingletonComponent<TelraTia.BBDrift.Configs.PlayerCarsDataManager>.Instance;
            TelraTia.BBDrift.Configs.CarStatsConfiguration.CarStatConfigData bumblebee = cars.Config.Cars[CarUtilities.eCars.BUMBLEBEE];
            bumblebee.BlasterLevels = new[] { 1, 2, 3 };
            cars.Config.Cars[CarUtilities.eCars.BUMBLEBEE] = bumblebee;
            cars.UnlockCar(CarUtilities.eCars.BUMBLEBEE, false);
            for (int i = 0; i < 6; i++)
            {
                cars.UpgradeStat(CarUtilities.eCars.BUMBLEBEE, CarUtilities.eStat.BLASTER, false);
                cars.UpgradeStat(CarUtilities.eCars.BUMBLEBEE, CarUtilities.eStat.HEALTH, false);
            }

            Assert.Equal(2, cars.StatLevel(CarUtilities.eCars.BUMBLEBEE, CarUtilities.eStat.BLASTER));
            Assert.Equal(6, cars.StatLevel(CarUtilities.eCars.BUMBLEBEE, CarUtilities.eStat.HEALTH));
        }

        [Fact]
        public void BoostUpgradesArePaidSavedAndStopAtTheLastPricedLevel()
        {
            BoostDataManager boosts = BoostDataManager.Instance;
            Assert.False(boosts.IsPickupUnlocked(CarUtilities.ePickup.MAGNET_PICKUP));
            Assert.True(boosts.IsPickupUnlocked(CarUtilities.ePickup.SOFT_CURRENCY_PICKUP));
            // 600 coins afford the four 500-coin unlocks (magnet, repair, score, shield).
            PlayerFunds.GiveCurrency<SoftCurrency>("Test", 600);
            Assert.Equal(4, boosts.GetNotificationCount());

            boosts.UpgradePickup(CarUtilities.ePickup.MAGNET_PICKUP, true);
            Assert.Equal(100, PlayerFunds.GetAmount<SoftCurrency>());
            Assert.Equal(0, boosts.GetNotificationCount());
            for (int level = 2; level <= 5; level++)
            {
                boosts.UpgradePickup(CarUtilities.ePickup.MAGNET_PICKUP, false);
            }
            // Level 5 is the last: no price, not picked as a reward while another boost can still be upgraded.
            Assert.Equal(0, boosts.GetPickupUpgradeCost(CarUtilities.ePickup.MAGNET_PICKUP).Cost);
            Assert.Equal(CarUtilities.ePickup.SHIELD_PICKUP, boosts.PickUpgrade(new List<CarUtilities.ePickup> { CarUtilities.ePickup.MAGNET_PICKUP, CarUtilities.ePickup.SHIELD_PICKUP }));

            RestartSingletons();
            Assert.Equal(5, BoostDataManager.Instance.PickupLevel(CarUtilities.ePickup.MAGNET_PICKUP));
            Assert.Equal(5, BoostDataManager.Instance.BoostsStatuses[CarUtilities.ePickup.MAGNET_PICKUP]);
        }

        [Fact]
        public void UpsellTimersFollowTheSavedDates()
        {
            UpsellController upsell = UpsellController.Instance;
            Assert.True(upsell.IsBackupContinueAd());
            upsell.LastBackupAd = System.DateTime.Now;
            Assert.False(upsell.IsBackupContinueAd());
            upsell.LastBackupAd = System.DateTime.Now.AddMinutes(-31);
            Assert.True(upsell.IsBackupContinueAd());

            System.TimeSpan threeDays = System.TimeSpan.FromDays(3);
            Assert.Equal(threeDays, upsell.TimeLeftForStorePack(threeDays));
            upsell.StoreCharacterPackAppearanceDate = System.DateTime.Now.AddDays(-1);
            upsell.PurchasedFuelWithHardCurrencyCount++;

            RestartSingletons();
            Assert.InRange(UpsellController.Instance.TimeLeftForStorePack(threeDays).TotalHours, 47.9, 48.0);
            Assert.Equal(1, UpsellController.Instance.PurchasedFuelWithHardCurrencyCount);
        }

        [Fact]
        public void PlayersWhoSkipMostOfferedAdsAreSkippersAndTheProfileIsKept()
        {
            var profile = TelraTia.BBDrift.PlayerInsights.PlayerProfile.Instance.CurrentPlayerProfile;
            Assert.Equal(TelraTia.BBDrift.PlayerInsights.eAdWatchStatus.NONE, profile.AdWatchStatus);
            profile.OnAdPrompted("OUT_OF_FUEL");
            profile.OnAdPrompted("OUT_OF_FUEL");
            profile.OnAdWatched();
            Assert.Equal(TelraTia.BBDrift.PlayerInsights.eAdWatchStatus.WATCHER, profile.AdWatchStatus);
            profile.OnAdPrompted("CONTINUE");
            profile.CallForBackUpGiven = 2;
            TelraTia.BBDrift.PlayerInsights.PlayerProfile.Instance.SaveProfile();

            RestartSingletons();
            profile = TelraTia.BBDrift.PlayerInsights.PlayerProfile.Instance.CurrentPlayerProfile;
            Assert.Equal(TelraTia.BBDrift.PlayerInsights.eAdWatchStatus.SKIPPER, profile.AdWatchStatus);
            Assert.Equal(2, profile.CallForBackUpGiven);
        }

        [Fact]
        public void VignetteFadesInUnscaledTimeAndHidesAtOnce()
        {
            var vignetteObject = new GameObject("Vignette");
            vignetteObject.SetActive(false);
            MeshRenderer renderer = vignetteObject.AddComponent<MeshRenderer>();
            renderer.material = new Material(Shader.Find("Vignette"));
            Vignette vignette = vignetteObject.AddComponent<Vignette>();
            PlayerScene.SetField(vignette, "m_Renderer", renderer);
            vignetteObject.SetActive(true);
            Assert.False(renderer.enabled);

            Time.timeScale = 0.02f;
            vignette.Show(false);
            StandIn.Step(13, 0.02f);
            Assert.True(vignette.IsShowing);
            Assert.Equal(0.52f, renderer.material.color.a, 2);
            StandIn.Step(20, 0.02f);
            Assert.Equal(1f, renderer.material.color.a, 3);

            vignette.Hide(true);
            Assert.False(vignette.IsShowing);
            Assert.False(renderer.enabled);
            Time.timeScale = 1f;
        }

        [Fact]
        public void CamerasBackgroundsAndCanvasesFitTheScreensAspectRatio()
        {
            // A 9:16 screen (1080 x 1920) is narrower than the 12 units the road camera must show across.
            var cameraObject = new GameObject("RoadCamera");
            cameraObject.SetActive(false);
            CinemachineVirtualCamera virtualCamera = cameraObject.AddComponent<CinemachineVirtualCamera>();
            CinemachineFramingTransposer transposer = PlayerScene.Add<CinemachineFramingTransposer>(cameraObject, "cm");
            VirtualCameraResizer resizer = cameraObject.AddComponent<VirtualCameraResizer>();
            PlayerScene.SetField(resizer, "m_MinimumWidth", 12f);
            PlayerScene.SetField(resizer, "m_ResizeScreenYForDeviceSize", true);
            cameraObject.SetActive(true);
            Assert.Equal(12f * 1920f / 1080f, virtualCamera.m_Lens.OrthographicSize, 3);
            Assert.Equal(0.65f, transposer.m_ScreenY);

            Camera main = new GameObject("Main").AddComponent<Camera>();
            main.orthographicSize = 20f;
            Camera gui = new GameObject("GUI").AddComponent<Camera>();
            SetField(CameraManager.Instance, "m_MainCamera", main);
            SetField(CameraManager.Instance, "m_GUICamera", gui);
            var background = new GameObject("Background");
            background.transform.localScale = new Vector3(2f, 4f, 1f);
            background.AddComponent<ScaleFillCamera>();
            var canvasObject = new GameObject("HUD");
            canvasObject.SetActive(false);
            Canvas canvas = canvasObject.AddComponent<Canvas>();
            SetField(canvasObject.AddComponent<RalvoRo.AttachCanvasToCamera>(), "m_CameraToAttachTo", RalvoRo.eCameraTypes.GUI);
            canvasObject.SetActive(true);
            StandIn.Step();

            Assert.Equal(new Vector3(22f, 44f, 0f), background.transform.localScale);
            Assert.Equal(-25f, background.transform.position.z);
            Assert.Equal(RenderMode.ScreenSpaceCamera, canvas.renderMode);
            Assert.Same(gui, canvas.worldCamera);
        }

        #endregion

        private static string GetMultiplierText(PlayerScene scene)
        {
            return scene.Score.transform.Find("Multiplier/MultiplierText").GetComponent<TextMeshPro>().text;
        }
    }
}
