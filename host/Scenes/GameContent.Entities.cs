// The prefabs of the entities that the modes' segments lay (see GameContent.Modes.cs), as the resources bundle holds
// them: blank art of the entities' sizes, and the components, colliders, timelines and data their code reads.
using System;
using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Timeline;
using TelraTia.BBDrift.VFX;
using TelraTia.BudgeAnimations;
using UnityEngine;
using UnityEngine.Playables;

namespace BBDrift.Scenes
{
    public static partial class GameContent
    {
        #region Paths

        public const string WALL = "Prefabs/GameEntities/Obstacles/BreakableWall";
        public const string STEEL_WALL = "Prefabs/GameEntities/Obstacles/SteelWall";
        public const string LONG_WALL = "Prefabs/GameEntities/Obstacles/ExpandableWall";
        public const string WARNED_WALL = "Prefabs/GameEntities/Obstacles/WarnedWall";
        public const string BARREL = "Prefabs/GameEntities/Obstacles/Barrel";
        public const string CONE = "Prefabs/GameEntities/Obstacles/Cone";
        public const string CRATE = "Prefabs/GameEntities/Obstacles/Crate";
        public const string JUMP = "Prefabs/GameEntities/Obstacles/Jump";
        public const string RAIL_BLOCK = "Prefabs/GameEntities/Obstacles/RailBlock";
        public const string SEASONAL = "Prefabs/GameEntities/Obstacles/SeasonalTarget";
        public const string EVENT_TARGET = "Prefabs/GameEntities/Obstacles/EventTarget";
        public const string ROBOT_WALL = "Prefabs/GameEntities/RobotMode/RobotWall";
        public const string BARRIER = "Prefabs/GameEntities/RobotMode/BarrierWall";
        public const string PLATE = "Prefabs/GameEntities/RobotMode/PressurePlate";
        public const string COIL = "Prefabs/GameEntities/RobotMode/TeslaCoil";
        public const string LIGHTNING = "Prefabs/GameEntities/RobotMode/TeslaCoilLightning";
        public const string HEX = "Prefabs/GameEntities/RobotMode/DecepticonHex";
        public const string TURRET = "Prefabs/GameEntities/Turrets/StraightTurret";
        public const string DOUBLE_TURRET = "Prefabs/GameEntities/Turrets/DoubleTurret";
        public const string ROTATING_TURRET = "Prefabs/GameEntities/Turrets/RotatingTurret";
        public const string SPRINKLER = "Prefabs/GameEntities/Turrets/SprinklerTurret";
        public const string AIMING_TURRET = "Prefabs/GameEntities/Turrets/AimingTurret";
        public const string WINDMILL = "Prefabs/GameEntities/Turrets/LaserWindmill";
        public const string TO_ROBOT = "Prefabs/GameEntities/Triggers/CarToRobot";
        public const string TO_CAR = "Prefabs/GameEntities/Triggers/RobotToCar";
        public const string EVENT_ZONE = "Prefabs/GameEntities/Triggers/EventZone";
        public const string BILLBOARD = "Prefabs/GameEntities/Triggers/Billboard";
        public const string SLOW_ZONE = "Prefabs/GameEntities/Triggers/SpeedZone";
        public const string DIRT_ZONE = "Prefabs/GameEntities/Triggers/DirtTerrain";
        public const string ASPHALT_ZONE = "Prefabs/GameEntities/Triggers/AsphaltTerrain";
        public const string DODGE_ON = "Prefabs/GameEntities/Triggers/ColorDodgeOn";
        public const string DODGE_OFF = "Prefabs/GameEntities/Triggers/ColorDodgeOff";
        public const string COIN = "Prefabs/Pickups/SoftCurrencyPickup";
        public const string CRYSTAL = "Prefabs/Pickups/HardCurrencyPickup";
        public const string DYNAMIC_CRYSTAL = "Prefabs/Pickups/DynamicCurrencyPickup";
        public const string COIN_CLUSTER = "Prefabs/Pickups/CoinCluster";
        public const string REPAIR = "Prefabs/Pickups/RepairPickup";
        public const string WALL_PARTICLES = "Particles/OnDestroyed/WallParticles";
        public const string HEALTH_BAR = "Prefabs/HealthBars/DestructableHealthBar";

        /// <summary>The turrets' visuals, which their loaders take from the pools.</summary>
        private static readonly string[] TURRET_VISUALS = { "Prefabs/TurretVisuals/Turret_Blaster", "Prefabs/TurretVisuals/Turret_Double_Blaster", "Prefabs/TurretVisuals/Turret_Wall" };

        /// <summary>Each boost's pickup, by its type.</summary>
        private static readonly Dictionary<CarUtilities.ePickup, Type> BOOSTS = new Dictionary<CarUtilities.ePickup, Type>
        {
            { CarUtilities.ePickup.MAGNET_PICKUP, typeof(Magnet) }, { CarUtilities.ePickup.SHIELD_PICKUP, typeof(Shield) },
            { CarUtilities.ePickup.HOMING_PICKUP, typeof(Homing) }, { CarUtilities.ePickup.TRI_SHOT_PICKUP, typeof(TriShot) },
            { CarUtilities.ePickup.LASER_PICKUP, typeof(Laser) }, { CarUtilities.ePickup.SCORE_PICKUP, typeof(TelraTia.BBDrift.GameScene.Score) },
            { CarUtilities.ePickup.DAMAGE_PICKUP, typeof(Damage) },
        };

        #endregion

        #region Scene

        /// <summary>
        /// What the modes and their entities use in the run's scene: the hard currency's spawn pacing (a scene service),
        /// the HUD's bullet blocker, the player's boost visuals, and the icon capture and texts of the robot mode's base
        /// banner.
        /// </summary>
        public static void ModeObjects(PlayerScene scene)
        {
            scene.AddService(PlayerScene.Add<HardCurrencySpawnController>(scene.Root, "HardCurrencySpawner"), false);

            // The score HUD, at the top of the screen, stops the enemies' bullets under it: its collider follows it in the
            // road's camera.
            UIBulletBlocker blocker = PlayerScene.Add<UIBulletBlocker>(scene.Score.gameObject, "BulletBlocker");
            Camera guiCamera = scene.Root.transform.Find("GUICamera").GetComponent<Camera>();
            blocker.transform.position = guiCamera.transform.position + new Vector3(0f, guiCamera.orthographicSize * 0.9f, 10f);
            UIBulletBlockerCollider blockerCollider = PlayerScene.Add<UIBulletBlockerCollider>(scene.Root, "BulletBlockerCollider");
            BoxCollider2D blockerBox = blockerCollider.gameObject.AddComponent<BoxCollider2D>();
            blockerBox.size = new Vector2(12f, 2f);
            blockerBox.isTrigger = true;
            PlayerScene.SetField(blockerCollider, "m_Collider", blockerBox);
            PlayerScene.SetField(blocker, "m_MainCameraCollider", blockerBox);

            var visuals = new List<PlayerBoostVisual>
            {
                BoostVisual<PlayerMagnetVisual>(scene, PlayerBoostVisual.eBoostVisualType.MAGNET),
                BoostVisual<PlayerShieldVisual>(scene, PlayerBoostVisual.eBoostVisualType.FULL_SHIELD),
                BoostVisual<PlayerBoostVisual>(scene, PlayerBoostVisual.eBoostVisualType.SIDE_SHIELD),
                BoostVisual<PlayerScoreBoostVisual>(scene, PlayerBoostVisual.eBoostVisualType.SCORE),
            };
            PlayerScene.SetField(scene.Boosts, "m_BoostVisuals", visuals);

            // The banner that the robot mode's base and the bosses show, with the icons' capture.
            scene.IconCapture = EnemyBuilders.IconCapture(scene.Root);
            PlayerScene.SetField(scene.InfoPanel, "m_PortraitCapture", scene.IconCapture);
            PlayerScene.SetField(scene.InfoPanel, "m_BaseIncomingLocalizedKey", "BASE_INCOMING");
            PlayerScene.SetField(scene.InfoPanel, "m_BaseDestroyedLocalizedKey", "BASE_DESTROYED");
        }

        /// <summary>A boost's visual around the player: its reveal, loop and fade-out animations.</summary>
        private static T BoostVisual<T>(PlayerScene scene, PlayerBoostVisual.eBoostVisualType type) where T : PlayerBoostVisual
        {
            T visual = PlayerScene.Add<T>(scene.Car.gameObject, type + "Visual");
            PlayerScene.SetField(visual, "m_BoostVisualType", type);
            Type animationType = typeof(PlayerBoostVisual).GetNestedType("sAnimation", System.Reflection.BindingFlags.NonPublic);
            object animation = Activator.CreateInstance(animationType);
            animationType.GetField("Animator").SetValue(animation, Animator(visual.gameObject, "Animator", "Reveal", "Loop", "FadeOut"));
            animationType.GetField("RevealAnimationKey").SetValue(animation, "Reveal");
            animationType.GetField("LoopAnimationKey").SetValue(animation, "Loop");
            animationType.GetField("FadeOutAnimationKey").SetValue(animation, "FadeOut");
            Array animations = Array.CreateInstance(animationType, 1);
            animations.SetValue(animation, 0);
            PlayerScene.SetField(visual, "m_Animations", animations);
            return Prefabs.Fill(visual);
        }

        /// <summary>The prefabs of the loading list that the modes' entities use.</summary>
        public static IEnumerable<string> ModePrefabs()
        {
            return TURRET_VISUALS.Concat(new[] { WALL_PARTICLES, HEALTH_BAR });
        }

        #endregion

        #region Entity prefabs

        /// <summary>
        /// An entity of the segments' prefabs, taken from the scene's pool and laid at <paramref name="position"/> in the
        /// world with its segment's data, as the segment spawner lays it.
        /// </summary>
        public static T Spawn<T>(PlayerScene scene, string path, Vector2 position, string attributeId = null, params (string Key, object Value)[] data) where T : GameEntity
        {
            scene.Pool.CreateEntityPool(path, Prefab(path), 1);
            T entity = (T)scene.Pool.GetEntity(path);
            entity.transform.SetParent(scene.Shifter.ShiftedTransform);
            entity.Data = Entity(path, position.x, position.y, attributeId, data);
            entity.Data.transform.SetTransform(entity.transform);
            entity.LoadEntityData();
            entity.SeedRandom(new TelraTia.SeededRandom.Random(1));
            entity.Initialize(null);
            return entity;
        }

        /// <summary>A prefab of the resources bundle.</summary>
        public static GameObject Prefab(string path)
        {
            return AssetBundleHelper.Instance.GetAssetFromBundle<GameObject>(AssetBundleHelper.BUMBLEBEE_RESOURCES_BUNDLE, path, false);
        }

        /// <summary>The entity prefabs of the resources bundle that the modes' segments lay, with what they load.</summary>
        public static void EntityPrefabs()
        {
            StandIn.RegisterResource("DynamicConfigs/ProgressionColorRampProflie", ScriptableObject.CreateInstance<ProgressionColorRampProfiles>());
            var holder = new GameObject("ModePrefabs");
            holder.SetActive(false);
            StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "WallParticles", RunScene.ParticlePrefab(holder, "WallParticles"));
            var healthBar = PlayerScene.Add<TelraTia.BBDrift.GameScene.Health.DestructableHealthBar>(holder, "DestructableHealthBar");
            StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "DestructableHealthBar", Prefabs.Fill(healthBar).gameObject);
            foreach (string path in TURRET_VISUALS)
            {
                GameObject visual = Renderer(holder, System.IO.Path.GetFileName(path), 1.5f, 1.5f).gameObject;
                visual.AddComponent<VisibilityUpdater>();
                PlayerScene.Add<Transform>(visual, "RotatingAnchor");
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, visual.name, visual);
            }

            Walls();
            RobotObstacles();
            Turrets();
            Triggers();
            PickupPrefabs();
        }

        /// <summary>The road's walls: plain, destructible, explodable, expandable, warned of; cones, crates, a jump, a rail mover.</summary>
        private static void Walls()
        {
            Obstacle<GameEntityCollidable>(WALL, 2.4f, 1f);
            Obstacle<GameEntityDestructible>(STEEL_WALL, 2.4f, 1f);
            Obstacle<GameEntityExplodable>(BARREL, 1f, 1f);
            Expandable<GameEntityExpandable>(LONG_WALL);
            Obstacle<GameEntityCollidable>(WARNED_WALL, 2.4f, 1f, wall =>
            {
                ObstacleWarning warning = PlayerScene.Add<ObstacleWarning>(wall.gameObject, "Warning");
                PlayerScene.SetField(warning, "m_WarningAnimator", Animator(warning.gameObject, "Warning", "Opening", "Closing"));
                PlayerScene.SetField(warning, "m_LineAnimator", Animator(warning.gameObject, "Line", "Play"));
                PlayerScene.SetField(warning, "m_ArrowsAnimator", Animator(warning.gameObject, "Arrows", "BounceOnce"));
                PlayerScene.SetField(warning, "m_TriggerArea", PlayerScene.Add<Transform>(warning.gameObject, "TriggerArea"));
                warning.transform.Find("TriggerArea").localPosition = new Vector3(0f, -25f, 0f);
                PlayerScene.SetField(warning, "m_PlaceArrowsAroundCollider", true);
                PlayerScene.SetField(warning, "m_ObjectCollider", wall.Collider());
                PlayerScene.SetField(warning, "m_ArrowsCorner", Enumerable.Range(0, 4).Select(i => PlayerScene.Add<Transform>(warning.gameObject, "Corner" + i)).ToList());
                Prefabs.Fill(warning);
            });
            Obstacle<GameEntityCollidable>(CONE, 0.8f, 0.8f, cone =>
            {
                ObstacleCollidableIndicator indicator = PlayerScene.Add<ObstacleCollidableIndicator>(cone.gameObject, "Indicator");
                PlayerScene.SetField(indicator, "m_Entity", cone);
                Prefabs.Fill(indicator);
                RandomVisualGameObject visuals = PlayerScene.Add<RandomVisualGameObject>(cone.gameObject, "Visuals");
                PlayerScene.SetField(visuals, "m_Entity", cone);
                Prefabs.Fill(visuals, 2);
                RandomizeVisual sprite = PlayerScene.Add<RandomizeVisual>(cone.gameObject, "Sprite");
                PlayerScene.SetField(sprite, "m_Entity", cone);
                PlayerScene.SetField(sprite, "m_Sprite", Sprite(sprite.gameObject, "Cone", 0.8f, 0.8f, "Cone_Orange", "Cone_White"));
                PlayerScene.SetField(sprite, "m_SpriteNames", new[] { "Cone_Orange", "Cone_White" });
                Shadow(cone.gameObject);
            });
            Obstacle<Crate>(CRATE, 1.5f, 1.5f, crate =>
            {
                PlayerScene.Add<RandomizeRotation>(crate.gameObject, "Debris");
                Shadow(crate.gameObject);
            });
            Obstacle<Jump>(JUMP, 2.4f, 1f, jump =>
            {
                PlayerScene.SetField(jump, "m_HasStateChange", false);
                PlayerScene.SetField(jump, "m_JumpCurve", PlayerScene.Curve(0f, 0f, 1f, 1f));
                jump.gameObject.layer = 0;
            });
            Obstacle<GameEntityCollidable>(RAIL_BLOCK, 2f, 1f, block =>
            {
                Rigidbody2D body = block.gameObject.AddComponent<Rigidbody2D>();
                OnRailMovement rail = block.gameObject.AddComponent<OnRailMovement>();
                PlayerScene.SetField(rail, "m_Rigidbody", body);
                PlayerScene.SetField(rail, "m_Entity", block);
                PlayerScene.SetField(rail, "m_PingPong", true);
                PlayerScene.SetField(rail, "m_InitialSpeed", 2f);
                PlayerScene.SetField(rail, "m_RelativePositions", new[] { Vector2.zero, new Vector2(5f, 0f) });
                PlayerScene.SetField(rail, "m_VisibilityUpdater", Renderer(block.gameObject, "Visual", 2f, 1f).gameObject.AddComponent<VisibilityUpdater>());
                FollowTransform shadow = PlayerScene.Add<FollowTransform>(block.gameObject, "Shadow");
                PlayerScene.SetField(shadow, "m_TransformToFollow", block.transform.Find("Visual"));
                PlayerScene.SetField(shadow, "m_UpdateType", FollowTransform.UpdateType.FixedUpdate);
                PlayerScene.SetField(shadow, "m_FollowPositionX", true);
                PlayerScene.SetField(shadow, "m_FollowPositionY", true);
                PlayerScene.SetField(shadow, "m_FollowRotationZ", true);
                PlayerScene.SetField(shadow, "m_FollowScaleX", true);
                PlayerScene.Add<RotatorComponent>(block.gameObject, "Beacon");
            });
            Obstacle<GameEntitySeasonal>(SEASONAL, 1f, 1f, target =>
            {
                GameObject visuals = PlayerScene.Add<Transform>(target.gameObject, "Visuals").gameObject;
                Sprite(visuals, "Sprite", 1f, 1f, "Sedanne", "Cadillac");
                PlayerScene.SetField(target, "m_PreCollisionVisuals", visuals);
            });
            RunScene.EntityPrefab<GameEntityEventCollidable>(EVENT_TARGET);
        }

        /// <summary>The robot mode's obstacles: robot walls, a barrier wall with its pressure plate, tesla coils, a hex.</summary>
        private static void RobotObstacles()
        {
            Obstacle<GameEntityDestructible>(ROBOT_WALL, 2.4f, 1f);
            Expandable<BarrierWall>(BARRIER, barrier =>
            {
                PlayerScene.SetField(barrier, "m_LineRenderer", PlayerScene.Add<LineRenderer>(barrier.gameObject, "Line"));
                PlayerScene.SetField(barrier, "m_FadeTrigger", Prefabs.Fill(PlayerScene.Add<FadeOnTrigger>(barrier.gameObject, "Fade")));
                PlayerScene.SetField(barrier, "m_Triggerables", new List<Triggerable> { Switch(barrier.gameObject, "Lights") });
            });
            Obstacle<PressurePlate>(PLATE, 2.4f, 12f, plate =>
            {
                plate.gameObject.layer = 0;
                PlayerScene.SetField(plate, "m_PressurePlateSprite", Sprite(plate.gameObject, "Plate", 2.4f, 12f, "PressurePlate_ON", "PressurePlate_OFF"));
                PlayerScene.SetField(plate, "m_BarFillRenderer", Renderer(plate.gameObject, "BarFill", 2.4f, 0.5f));
            });
            Obstacle<TeslaCoilDestructible>(COIL, 1f, 1f, coil =>
            {
                AlriLixSequencer bulb = Sprite(PlayerScene.Add<AlriLixSequencer>(coil.gameObject, "Bulb"), 1f, 1f, "Bulb_0", "Bulb_1");
                var frames = PlayerScene.Add<AlriLixAnimationData>(bulb.gameObject, "Frames");
                var clip = new AlriLixAnimationClip { ClipName = "Spark", FPS = 10f, WrapMode = AlriLixAnimationClip.eWrapMode.ONCE };
                clip.ClipFrames.Add(new AlriLixAnimationFrame(bulb.AtlasData, 0));
                clip.ClipFrames.Add(new AlriLixAnimationFrame(bulb.AtlasData, 1));
                frames.AnimationClips.Add(clip);
                bulb.AnimationData = frames;
                PlayerScene.SetField(coil, "m_LightningBulb", bulb);
                PlayerScene.SetField(coil, "m_LightningBulbRotator", bulb.gameObject.AddComponent<RandomRotate>());
                // The lightning between the coils comes from its own pool.
                coil.ExtraResourcesToLoad.Add(new LoadingManager.LoadingElement(LIGHTNING, LoadingManager.eAssetType.GameEntity));
            });
            Obstacle<TeslaCoilLightning>(LIGHTNING, 1f, 0.5f, lightning =>
            {
                lightning.Data.m_AttributeID = "TeslaCoil";
                Renderer(lightning.gameObject, "Beam", 1f, 0.5f);
                ElectricityPath path = PlayerScene.Add<ElectricityPath>(lightning.gameObject, "Arc");
                Electricity arc = PlayerScene.Add<Electricity>(path.gameObject, "Electricity");
                var bolt = PlayerScene.Add<ElectricityBolt>(arc.gameObject, "Bolt");
                bolt.gameObject.AddComponent<LineRenderer>();
                PlayerScene.SetField(bolt, "m_PointDistance", 0.5f);
                PlayerScene.SetField(arc, "m_Bolts", new[] { bolt });
                PlayerScene.SetField(arc, "m_RefreshRate", new MinMaxFloat(0.1f, 0.1f));
                Prefabs.Fill(arc);
                var segment = new PathSegment();
                PlayerScene.SetField(segment, "m_PositionAnchors", new List<Transform> { PlayerScene.Add<Transform>(path.gameObject, "From"), PlayerScene.Add<Transform>(path.gameObject, "To") });
                path.transform.Find("To").localPosition = Vector3.right;
                PlayerScene.SetField(path, "m_Electricity", arc);
                PlayerScene.SetField(path, "m_TargetLength", 0.5f);
                PlayerScene.SetField(path, "m_Speed", 2f);
                PlayerScene.SetField(path, "m_EnableOnStart", true);
                PlayerScene.SetField(path, "m_PathSegments", new List<PathSegment> { segment });
                Prefabs.Fill(path);
            });
            Obstacle<DecepticonHex>(HEX, 2f, 2f, hex =>
                PlayerScene.SetField(hex, "m_VisibilityUpdater", Renderer(hex.gameObject, "Visual", 2f, 2f).gameObject.AddComponent<VisibilityUpdater>()));
        }

        /// <summary>The turrets: straight (one with two arms), rotating, sprinkler, player-aiming, and the laser windmill.</summary>
        private static void Turrets()
        {
            Turret<StraightShootingTurret>(TURRET, TurretVisualLoader.eVisualType.BLASTER, 1, 180f, Bursts);
            Turret<StraightShootingTurret>(DOUBLE_TURRET, TurretVisualLoader.eVisualType.DOUBLE_BLASTER, 2, 180f, turret =>
            {
                Bursts(turret);
                MultiArmTurretData arms = turret.gameObject.AddComponent<MultiArmTurretData>();
                PlayerScene.SetField(arms, "m_Entity", turret.GetComponent<GameEntity>());
                PlayerScene.SetField(arms, "m_Turret", turret);
                PlayerScene.SetField(turret, "m_MultiArmData", arms);
            });
            Turret<RotatingTurret>(ROTATING_TURRET, TurretVisualLoader.eVisualType.BLASTER, 1, 180f, turret =>
            {
                PlayerScene.SetField(turret, "m_TurretRotationSpeed", 90f);
                PlayerScene.SetField(turret, "m_DegreesBeforePausing", 90);
                PlayerScene.SetField(turret, "m_ProjectilesPerShot", 1);
                PlayerScene.SetField(turret, "m_DelayBetweenShots", 1f);
            });
            // It sweeps from the left to straight down and back.
            Turret<SprinklerTurret>(SPRINKLER, TurretVisualLoader.eVisualType.BLASTER, 1, 90f, turret =>
            {
                PlayerScene.SetField(turret, "m_TurretRotationSpeed", 60f);
                PlayerScene.SetField(turret, "m_RewindSpeed", 120f);
                PlayerScene.SetField(turret, "m_SprinklerArc", 90);
                PlayerScene.SetField(turret, "m_ProjectilesPerShot", 4);
            });
            Turret<PlayerAimingTurret>(AIMING_TURRET, TurretVisualLoader.eVisualType.BLASTER, 1, 180f, turret =>
            {
                PlayerScene.SetField(turret, "m_ProjectilesPerShot", 1);
                PlayerScene.SetField(turret, "m_DelayBetweenProjectiles", 0.1f);
                PlayerScene.SetField(turret, "m_DelayBetweenShots", 2f);
            });
            Turret<LaserWindmillTurret>(WINDMILL, TurretVisualLoader.eVisualType.WALL, 0, 0f, turret =>
            {
                GameEntityDestructible entity = turret.GetComponent<GameEntityDestructible>();
                GameObject rotationBase = PlayerScene.Add<Transform>(turret.gameObject, "Base").gameObject;
                var arms = new List<GameEntityCollidable>();
                for (int i = 0; i < 4; i++)
                {
                    var arm = PlayerScene.Add<GameEntityCollidable>(rotationBase, "Laser" + i);
                    arm.transform.localEulerAngles = new Vector3(0f, 0f, 90f * i);
                    arm.Data.m_AttributeID = "LaserWindmill";
                    Collider<BoxCollider2D>(arm).size = new Vector2(1f, 0.2f);
                    Collider<BoxCollider2D>(arm).offset = new Vector2(0.5f, 0f);
                    PlayerScene.SetField(arm, "m_SubEntities", new GameEntityCollidable[0]);
                    arms.Add(arm);
                }
                PlayerScene.SetField(turret, "m_RotationBase", rotationBase);
                PlayerScene.SetField(turret, "m_Lasers", arms.Select(arm => arm.gameObject).ToList());
                PlayerScene.SetField(entity, "m_SubEntities", arms.ToArray());
            });
        }

        /// <summary>Bursts of two shots a tenth of a second apart, a second between the bursts.</summary>
        private static void Bursts(StraightShootingTurret turret)
        {
            PlayerScene.SetField(turret, "m_ProjectilesPerShot", 2);
            PlayerScene.SetField(turret, "m_DelayBetweenProjectiles", 0.1f);
            PlayerScene.SetField(turret, "m_DelayBetweenShots", 1f);
        }

        /// <summary>
        /// A turret entity: the turret with its arms (each firing the bullet from its muzzle, turned by
        /// <paramref name="angle"/>), its visual's loader, on a destructible body.
        /// </summary>
        private static T Turret<T>(string path, TurretVisualLoader.eVisualType visual, int arms, float angle, Action<T> build) where T : BaseTurret
        {
            T turret = null;
            Obstacle<GameEntityDestructible>(path, 1.5f, 1.5f, entity =>
            {
                var firing = new FiringComponent[arms];
                for (int i = 0; i < arms; i++)
                {
                    firing[i] = PlayerScene.Add<FiringComponent>(entity.gameObject, "Arm" + i);
                    firing[i].transform.localPosition = new Vector3(0.5f * i, 0f, 0f);
                    firing[i].transform.localEulerAngles = new Vector3(0f, 0f, angle);
                    PlayerScene.SetField(firing[i], "m_FiringLocation", firing[i].transform);
                    PlayerScene.SetField(firing[i], "m_StartFiringData", new BaseFiringComponent.FiringData(PlayerScene.BULLET));
                    PlayerScene.SetField(firing[i], "m_CollidersToIgnoreCollisionsWith", new List<Collider2D>());
                }
                TurretVisualLoader loader = PlayerScene.Add<TurretVisualLoader>(entity.gameObject, "Visual");
                PlayerScene.SetField(loader, "m_VisualType", visual);
                PlayerScene.SetField(loader, "m_VisualAnchor", loader.transform);
                turret = entity.gameObject.AddComponent<T>();
                PlayerScene.SetField(turret, "m_FiringComponents", firing);
                PlayerScene.SetField(turret, "m_VisualLoader", loader);
                PlayerScene.SetField(turret, "m_GameEntity", entity);
                build(turret);
            });
            return turret;
        }

        /// <summary>
        /// The segments' trigger zones: the car and robot's transforms, a zone that sets off a billboard's triggerables,
        /// the slow-down zone, the terrains and the colour dodge.
        /// </summary>
        private static void Triggers()
        {
            foreach ((string path, CarContext.eCarStates state) in new[] { (TO_ROBOT, CarContext.eCarStates.CAR_TO_ROBOT), (TO_CAR, CarContext.eCarStates.ROBOT_TO_CAR) })
            {
                Zone<GameEntityTrigger>(path, zone => PlayerScene.SetField(zone, "m_StateToTriggerTo", state));
            }
            Zone<GameEntityTrigger>(EVENT_ZONE, zone => PlayerScene.SetField(zone, "m_HasStateChange", false));
            Zone<SpeedChangeTrigger>(SLOW_ZONE);
            Zone<GameEntityTerrainTrigger>(DIRT_ZONE, zone => PlayerScene.SetField(zone, "m_TireTrackColor", new Color(0.5f, 0.35f, 0.2f, 1f)));
            Zone<GameEntityTerrainTrigger>(ASPHALT_ZONE);
            Zone<GameEntityColorDodgeTrigger>(DODGE_ON, zone => PlayerScene.SetField(zone, "m_ColorDodgeOn", true));
            Zone<GameEntityColorDodgeTrigger>(DODGE_OFF);

            RunScene.EntityPrefab<GameEntityTriggerable>(BILLBOARD, billboard =>
            {
                var animate = PlayerScene.Add<AnimateOnTrigger>(billboard.gameObject, "Sign");
                PlayerScene.SetField(animate, "m_Animator", Animator(animate.gameObject, "Animator", "Idle", "Fall", "Fallen"));
                PlayerScene.SetField(animate, "m_UntriggeredAnimationKey", "Idle");
                PlayerScene.SetField(animate, "m_OnTriggerAnimationKey", "Fall");
                PlayerScene.SetField(animate, "m_OnTriggerAnimationDoneKey", "Fallen");
                PlayerScene.SetField(animate, "m_ShakeOnAnimationDone", true);
                var fade = PlayerScene.Add<FadeOnTrigger>(billboard.gameObject, "Lights");
                PlayerScene.SetField(fade, "m_Sprites", new List<AlriLix> { Sprite(fade.gameObject, "Light", 1f, 1f, "Light") });
                PlayerScene.SetField(fade, "m_Renderers", new List<MeshRenderer> { Renderer(fade.gameObject, "Glow", 1f, 1f) });
                var timeline = PlayerScene.Add<TimelineTriggerable>(billboard.gameObject, "Show");
                PlayerScene.SetField(timeline, "m_Timeline", RunScene.Director(timeline.gameObject, "Director"));
                PlayerScene.SetField(timeline, "m_Sequence", PlayerScene.Timeline(1f));
                TimelineEffects(timeline.gameObject);
                Triggerable sparks = Switch(billboard.gameObject, "Sparks");
                PlayerScene.SetField(billboard, "m_TriggerList", new List<Triggerable> { Prefabs.Fill(animate), fade, timeline, sparks });
            });
        }

        /// <summary>A triggerable that turns a part on and another off.</summary>
        private static Triggerable Switch(GameObject parent, string name)
        {
            Triggerable triggerable = PlayerScene.Add<Triggerable>(parent, name);
            GameObject on = PlayerScene.Add<Transform>(triggerable.gameObject, "On").gameObject;
            on.SetActive(false);
            PlayerScene.SetField(triggerable, "m_ToTurnOnOnTrigger", new List<GameObject> { on });
            PlayerScene.SetField(triggerable, "m_ToTurnOffOnTrigger", new List<GameObject> { PlayerScene.Add<Transform>(triggerable.gameObject, "Off").gameObject });
            return triggerable;
        }

        /// <summary>What a billboard's timeline drives: colour and shader values, particles, a shake.</summary>
        private static void TimelineEffects(GameObject parent)
        {
            MeshRenderer screen = Renderer(parent, "Screen", 2f, 1f);
            PlayerScene.SetField(PlayerScene.Add<TimelineColorMultiplier>(parent, "Colors"), "m_Renderers", new Renderer[] { screen });
            var shader = PlayerScene.Add<TimelineShaderFloat>(parent, "Shader");
            PlayerScene.SetField(shader, "m_MainRenderer", screen);
            PlayerScene.SetField(shader, "m_ShaderProperty", "_Multiplier");
            PlayerScene.SetField(shader, "m_AdditionalRenderers", new Renderer[0]);
            Prefabs.Fill(PlayerScene.Add<TimelineParticles>(parent, "Particles"));
            PlayerScene.Add<TimelineShake>(parent, "Shake");
            var steered = PlayerScene.Add<TimelineSteeredParticles>(parent, "Steered");
            SteeredParticles particles = PlayerScene.Add<SteeredParticles>(steered.gameObject, "Particles");
            particles.gameObject.AddComponent<ParticleSystem>();
            PlayerScene.SetField(steered, "m_ParticleSystem", particles);
        }

        /// <summary>The pickups: coins, crystals (and the dynamic ones), repairs, the coin cluster, each boost.</summary>
        private static void PickupPrefabs()
        {
            Pickup<SoftCurrencyPickup>(COIN, CarUtilities.ePickup.SOFT_CURRENCY_PICKUP);
            Pickup<HardCurrencyPickup>(CRYSTAL, CarUtilities.ePickup.HARD_CURRENCY_PICKUP);
            Pickup<Repair>(REPAIR, CarUtilities.ePickup.REPAIR_PICKUP);
            Pickup<ObjectClusterPickup>(COIN_CLUSTER, CarUtilities.ePickup.SOFT_CURRENCY_PICKUP, cluster =>
                PlayerScene.SetField(cluster, "m_ObjectDropped", CarUtilities.ePickup.SOFT_CURRENCY_PICKUP));
            Pickup<DynamicHardCurrencyPickup>(DYNAMIC_CRYSTAL, CarUtilities.ePickup.SOFT_CURRENCY_PICKUP, pickup =>
            {
                BudgeAnimator animator = Animator(pickup.gameObject, "Visual", "Coin", "Crystal");
                animator.gameObject.AddComponent<BudgeAnimatorStarter>();
                PlayerScene.SetField(pickup, "m_SoftCurrencyAnimation", "Coin");
                PlayerScene.SetField(pickup, "m_HardCurrencyAnimation", "Crystal");
            });
            foreach (KeyValuePair<CarUtilities.ePickup, Type> boost in BOOSTS)
            {
                typeof(GameContent).GetMethod(nameof(Pickup), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).MakeGenericMethod(boost.Value)
                    .Invoke(null, new object[] { CarUtilities.GetPickupPath(boost.Key), boost.Key, null });
            }
        }

        #endregion

        #region Builders

        /// <summary>
        /// An entity of the road as its prefab holds it: a trigger box of the given size on the destructibles' layer, and
        /// each of its parts a blank object.
        /// </summary>
        private static T Obstacle<T>(string path, float width, float height, Action<T> build = null) where T : GameEntityCollidable
        {
            return RunScene.EntityPrefab<T>(path, entity =>
            {
                entity.gameObject.layer = LayerMask.NameToLayer("Destructible");
                Collider<BoxCollider2D>(entity).size = new Vector2(width, height);
                if (entity is GameEntityDestructible)
                {
                    // The health that the shots find on the collider's object.
                    PlayerScene.SetField(entity, "m_HealthComponent", entity.GetComponent<TelraTia.BBDrift.GameScene.Health.HealthComponent>());
                }
                if (build != null)
                {
                    build(entity);
                }
                Prefabs.Fill(entity, typeof(ProgressionColorRamp));
            });
        }

        /// <summary>A wall that stretches over the lanes its data asks for: end caps and a middle piece a lane wide.</summary>
        private static T Expandable<T>(string path, Action<T> build = null) where T : GameEntityExpandable
        {
            return Obstacle<T>(path, 2.5f, 1f, wall =>
            {
                PlayerScene.SetField(wall, "m_Orientation", GameEntityExpandable.eOrientation.Horizontal);
                PlayerScene.SetField(wall, "m_LeftOrBotEndCap", Sprite(wall.gameObject, "LeftCap", 0.5f, 1f, "Cap", "CapBroken"));
                PlayerScene.SetField(wall, "m_RightOrTopEndCap", Sprite(wall.gameObject, "RightCap", 0.5f, 1f, "Cap", "CapBroken"));
                PlayerScene.SetField(wall, "m_CenterFillerPiece", Sprite(wall.gameObject, "Middle", 2f, 1f, "Middle", "MiddleBroken"));
                PlayerScene.SetField(wall, "m_LeftOrBotEndCapStates", new List<string> { "Cap", "CapBroken" });
                PlayerScene.SetField(wall, "m_RightOrTopEndCapStates", new List<string> { "Cap", "CapBroken" });
                PlayerScene.SetField(wall, "m_CenterFillerPieceStates", new List<string> { "Middle", "MiddleBroken", "" });
                if (build != null)
                {
                    build(wall);
                }
            });
        }

        /// <summary>A zone across the road that the player drives through.</summary>
        private static T Zone<T>(string path, Action<T> build = null) where T : GameEntityCollidable
        {
            return Obstacle<T>(path, 10f, 1f, zone =>
            {
                zone.gameObject.layer = 0;
                if (build != null)
                {
                    build(zone);
                }
            });
        }

        /// <summary>A pickup of the road and of the pickups' pools.</summary>
        private static T Pickup<T>(string path, CarUtilities.ePickup type, Action<T> build = null) where T : Pickup
        {
            return RunScene.EntityPrefab<T>(path, pickup =>
            {
                pickup.gameObject.layer = LayerMask.NameToLayer("Pickup");
                Collider<CircleCollider2D>(pickup).radius = 0.5f;
                PlayerScene.SetField(pickup, "m_PickupType", type);
                if (build != null)
                {
                    build(pickup);
                }
                Prefabs.Fill(pickup, typeof(BoostEffectController));
                if (pickup is Boost)
                {
                    // The boost's effect controller plays its particles on the player.
                    PlayerScene.SetField(pickup, "m_BakedInParticles", null);
                }
                Shadow(pickup.gameObject);
            });
        }

        private static T Collider<T>(GameEntityCollidable entity) where T : Collider2D
        {
            T collider = entity.gameObject.GetComponent<T>() ?? entity.gameObject.AddComponent<T>();
            collider.isTrigger = true;
            PlayerScene.SetField(entity, "m_Collider", collider);
            return collider;
        }

        /// <summary>An animator with the named clips, played when asked.</summary>
        private static BudgeAnimator Animator(GameObject parent, string name, params string[] clips)
        {
            BudgeAnimator animator = PlayerScene.Add<Animation>(parent, name).gameObject.AddComponent<BudgeAnimator>();
            PlayerScene.SetField(animator, "m_DefaultAnimations", clips.Select(clip => PlayerScene.Clip(clip, 0.5f)).ToArray());
            PlayerScene.SetField(animator, "m_PlayAutomatically", false);
            return animator;
        }

        /// <summary>A blank sprite of the given size, from an atlas of the named sprites.</summary>
        private static AlriLix Sprite(GameObject parent, string name, float width, float height, params string[] sprites)
        {
            return Sprite(PlayerScene.Add<AlriLix>(parent, name), width, height, sprites);
        }

        private static T Sprite<T>(T sprite, float width, float height, params string[] sprites) where T : AlriLix
        {
            sprite.gameObject.AddComponent<MeshFilter>();
            sprite.gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("AlriLix/Default"));
            AlriLixAtlasData atlas = Prefabs.Atlas(sprite.name, sprites);
            foreach (SpriteData data in atlas.Resolutions[0].SpriteDataList.Values)
            {
                data.vertices = Quad(width, height);
            }
            PlayerScene.SetField(sprite, "m_AtlasData", atlas);
            return sprite;
        }

        /// <summary>A blank quad of the given size.</summary>
        private static MeshRenderer Renderer(GameObject parent, string name, float width, float height)
        {
            MeshFilter filter = PlayerScene.Add<MeshFilter>(parent, name);
            filter.sharedMesh = new Mesh { vertices = Quad(width, height), triangles = new[] { 0, 1, 2, 0, 2, 3 } };
            MeshRenderer renderer = filter.gameObject.AddComponent<MeshRenderer>();
            renderer.sharedMaterial = new Material(Shader.Find("AlriLix/Default"));
            return renderer;
        }

        private static Vector3[] Quad(float width, float height)
        {
            return new[] { new Vector3(-width / 2f, -height / 2f), new Vector3(-width / 2f, height / 2f), new Vector3(width / 2f, height / 2f), new Vector3(width / 2f, -height / 2f) };
        }

        /// <summary>The entity's shadow on the road, offset from it.</summary>
        private static void Shadow(GameObject entity)
        {
            PlayerScene.Add<OffsetShadow>(entity, "Shadow");
        }

        #endregion
    }
}
