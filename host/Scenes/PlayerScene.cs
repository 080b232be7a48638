// The game scene of a run, built in code as the scene and the character prefabs hold them (the scenes are not in
// this repository): the start plays it, and the tests build it.
using System.Collections.Generic;
using Cinemachine;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Character;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia.BBDrift.GameScene.Health;
using TelraTia.BBDrift.Score;
using TelraTia.BudgeAnimations;
using TelraTia.Patterns.Pooling;
using TMPro;
using UnityEngine;

namespace BBDrift.Scenes
{
    /// <summary>
    /// The game scene's objects around the player, built as the scene and the character prefabs hold them: services,
    /// execution order, cameras, pools, score HUD and the player car with its states, weapons and boosts.
    /// </summary>
    public class PlayerScene
    {
        public const string BUNDLE = "bumblebee_resources.unity3d";
        public const string BULLET = "Prefabs/Projectiles/Bullet";
        public const string MISSILE = "Prefabs/Projectiles/Missile";
        public const string LASER = "Prefabs/Projectiles/Laser";
        public const string EXPLOSION = "Particles/Explosion";
        public const float TRANSFORM_LENGTH = 0.5f;

        public GameObject Root;
        public InGameServiceLocator Services;
        public ExecutionOrderParent ExecutionOrder;
        public PhysicsUpdateController Physics;
        public Camera MainCamera;
        public RoadObjectPool Pool;
        public WorldShifter Shifter;
        public CamerasController Cameras;
        public CameraShakeController Shake;
        public readonly Dictionary<eCameraType, CinemachineVirtualCamera> VirtualCameras = new Dictionary<eCameraType, CinemachineVirtualCamera>();
        public ProjectileController Projectiles;
        public PickupController Pickups;
        public ScoreController Score;
        public MultiplierBar MultiplierBar;
        public InGameInfoPanel InfoPanel;
        /// <summary>The capture of the in-game icons (boss portraits, mission icons, the Decepticon logo) the banners draw.</summary>
        public InGameRenderTexture IconCapture;
        public CollisionMediator Mediator;
        public CurrencyUpdater Currencies;
        public PlayerCar Car;
        public PlayerMovementController Movement;
        public Rigidbody2D Body;
        public Transform CameraMover;
        public CarContext Context;
        public HealthComponent Health;
        public BoostController Boosts;
        public PickupCollector Collector;
        public FiringComponent Gun;
        public FiringComponent MissileLauncher;
        public ViewportTouchHandler Steering;
        public readonly List<MonoBehaviour> Ordered = new List<MonoBehaviour>();
        /// <summary>The inactive holder of the prefabs the scene's pools and bundles give out.</summary>
        public GameObject PrefabRoot;

        private readonly List<MonoBehaviour> m_Services = new List<MonoBehaviour>();

        public static T SetField<T>(T target, string name, object value)
        {
            for (System.Type type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return target;
                }
            }
            throw new System.MissingFieldException(target.GetType().Name, name);
        }

        public static T Add<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        public static AnimationCurve Curve(float startTime, float startValue, float endTime, float endValue)
        {
            return new AnimationCurve(new Keyframe(startTime, startValue), new Keyframe(endTime, endValue));
        }

        public static UnityEngine.Timeline.TimelineAsset Timeline(float length)
        {
            var timeline = ScriptableObject.CreateInstance<UnityEngine.Timeline.TimelineAsset>();
            timeline.durationMode = UnityEngine.Timeline.TimelineAsset.DurationMode.FixedLength;
            timeline.fixedDuration = length;
            return timeline;
        }

        public static AnimationClip Clip(string name, float length)
        {
            var clip = new AnimationClip { name = name };
            clip.SetCurve("", typeof(Transform), "localPosition.x", Curve(0f, 0f, length, 1f));
            return clip;
        }

        /// <summary>A character visual in the resources bundle: an animator with the character's clips.</summary>
        private static void RegisterVisual(GameObject prefabs, string path, string prefix)
        {
            var visual = new GameObject(System.IO.Path.GetFileNameWithoutExtension(path));
            visual.transform.SetParent(prefabs.transform);
            visual.AddComponent<Animation>();
            var animator = visual.AddComponent<BudgeAnimator>();
            SetField(animator, "m_DefaultAnimations", new[]
            {
                Clip(prefix + "_Idle", 1f), Clip(prefix + "_RunCycle", 1f), Clip(prefix + "_RunCycleBack", 1f),
                Clip(prefix + "_Transform_CartoBot", TRANSFORM_LENGTH), Clip(prefix + "_Transform_BottoCar", TRANSFORM_LENGTH),
                Clip(prefix + "_Fall", TRANSFORM_LENGTH), Clip(prefix + "_Damage", 0.2f),
            });
            SetField(animator, "m_PlayAutomatically", false);
            StandIn.RegisterBundleAsset(BUNDLE, System.IO.Path.GetFileNameWithoutExtension(path), visual);
        }

        private static CharacterData BuildCharacter(CarUtilities.eCars character)
        {
            CharacterData data = ScriptableObject.CreateInstance<CharacterData>();
            data.m_Character = character;
            data.m_AnimationPrefix = "BB";
            data.m_VisualTorsoPrefabResourcePath = "Assets/BundleSources/bumblebee_resources/Prefabs/Characters/BumblebeeTorso.prefab";
            data.m_VisualLegsPrefabResourcePath = "Assets/BundleSources/bumblebee_resources/Prefabs/Characters/BumblebeeLegs.prefab";
            data.m_ProjectilePrefabPath = BULLET;
            data.m_SpecialProjectilePrefabPath = MISSILE;
            data.m_ProjectilesPerSeconds = 4f;
            data.m_RightGunEnabled = true;
            data.m_RightFiringAnchor = new Vector2(0.5f, 1f);
            data.m_ShieldScale = 1.5f;
            data.m_RunAnimationSpeed = 5f;
            data.m_CarToRobotAnimationSpeed = 5f;
            data.m_RobotToCarSpeed = 5f;
            data.m_LeftTireTrackPosition = new Vector2(-0.5f, -1f);
            data.m_RightTireTrackPosition = new Vector2(0.5f, -1f);
            data.m_ExplosionPositionsTimes = new Vector4[0];
            data.m_CarColliderData = new ColliderData { type = TelraTia.BBDrift.Common.eColliderType.BoxCollider2D, size = new Vector2(1f, 2f), isTrigger = true };
            data.m_RobotColliderData = new ColliderData { type = TelraTia.BBDrift.Common.eColliderType.BoxCollider2D, size = new Vector2(1.5f, 2f), isTrigger = true };
            data.m_ShieldColliderData = new ColliderData { type = TelraTia.BBDrift.Common.eColliderType.CircleCollider2D, radius = 2f, isTrigger = true };
            return data;
        }

        /// <summary>A pooled projectile prefab as the resources bundle holds it.</summary>
        public static GameObject ProjectilePrefab<T>(GameObject prefabs, string path) where T : ProjectileComponent
        {
            var prefab = new GameObject(System.IO.Path.GetFileName(path));
            prefab.transform.SetParent(prefabs.transform);
            var body = prefab.AddComponent<Rigidbody2D>();
            var collider = prefab.AddComponent<CircleCollider2D>();
            collider.radius = 0.2f;
            collider.isTrigger = true;
            T projectile = prefab.AddComponent<T>();
            if (projectile is MissileComponent)
            {
                SetField(projectile, "m_SeekNewTarget", true);
                SetField(projectile, "m_RotateAfterOvershootingTarget", true);
                SetField(projectile, "m_TargetLayers", (LayerMask)LayerMask.GetMask("Destructible"));
            }
            SetField(projectile, "m_ID", path);
            SetField(projectile, "m_Rigidbody", body);
            SetField(projectile, "m_Collider", collider);
            SetField(projectile, "m_DestroyParticlesKey", null);
            return prefab;
        }

        private static AlriLix Sprite(GameObject parent, string name)
        {
            AlriLix sprite = Add<AlriLix>(parent, name);
            sprite.gameObject.AddComponent<MeshFilter>();
            sprite.MeshRenderer.sharedMaterial = new Material(Shader.Find("AlriLix/Default"));
            return sprite;
        }

        private T Service<T>(GameObject parent, string name, bool ordered) where T : MonoBehaviour
        {
            T service = Add<T>(parent, name);
            m_Services.Add(service);
            if (ordered)
            {
                Ordered.Add(service);
            }
            return service;
        }

        private void BuildCameras()
        {
            var mainCameraObject = new GameObject("MainCamera");
            mainCameraObject.transform.SetParent(Root.transform);
            mainCameraObject.tag = "MainCamera";
            MainCamera = mainCameraObject.AddComponent<Camera>();
            MainCamera.orthographic = true;
            MainCamera.orthographicSize = 10f;
            MainCamera.transform.position = new Vector3(0f, 0f, -10f);
            mainCameraObject.AddComponent<CinemachineBrain>();

            // The steering zone: a full-screen collider seen by the GUI camera, far from the road.
            var guiCamera = Add<Camera>(Root, "GUICamera");
            guiCamera.orthographic = true;
            guiCamera.orthographicSize = 960f;
            guiCamera.transform.position = new Vector3(10000f, 0f, -10f);
            SetField(CameraManager.Instance, "m_MainCamera", MainCamera);
            SetField(CameraManager.Instance, "m_GUICamera", guiCamera);
            Add<TouchManager>(Root, "TouchManager");
            Steering = Add<ViewportTouchHandler>(Root, "SteeringZone");
            Steering.transform.position = new Vector3(10000f, 0f, 0f);
            Steering.gameObject.AddComponent<BoxCollider>().size = new Vector3(1080f, 1920f, 1f);

            Cameras = Service<CamerasController>(Root, "Cameras", false);
            Shake = Add<CameraShakeController>(Cameras.gameObject, "Shake");
            var gameCameras = new List<CamerasController.GameCamera>();
            foreach (eCameraType type in new[] { eCameraType.LOADING, eCameraType.CAR, eCameraType.ROBOT })
            {
                var virtualCamera = Add<CinemachineVirtualCamera>(Cameras.gameObject, type + "Camera");
                virtualCamera.m_Lens.OrthographicSize = 10f;
                virtualCamera.gameObject.AddComponent<CameraShakeExtension>();
                SetField(virtualCamera.gameObject.AddComponent<CameraZoomController>(), "m_CinemachineCamera", virtualCamera);
                Add<CinemachineFramingTransposer>(virtualCamera.gameObject, "cm").m_ScreenY = 0.7f;
                gameCameras.Add(new CamerasController.GameCamera { m_CameraType = type, m_VirtualCamera = virtualCamera });
                VirtualCameras[type] = virtualCamera;
            }
            SetField(Cameras, "m_Cameras", gameCameras);
            SetField(Cameras, "m_CameraShakeController", Shake);
        }

        private void BuildPool()
        {
            Pool = RoadObjectPool(Root);
            m_Services.Add(Pool);
        }

        /// <summary>
        /// The scene's object pool, asleep until the execution order wakes it, with its mesh pools: a mesh and its
        /// renderer, and for the road's texture a skinned mesh whose bones follow the road's path (a bone a point).
        /// </summary>
        public static RoadObjectPool RoadObjectPool(GameObject parent)
        {
            RoadObjectPool pool = Add<RoadObjectPool>(parent, "RoadObjectPool");
            SetField(pool, "m_RegularMeshPool", MeshPool(pool.gameObject, false));
            SetField(pool, "m_SkinnedMeshPool", MeshPool(pool.gameObject, true));
            return pool;
        }

        private static GameObjectPool MeshPool(GameObject poolObject, bool skinned)
        {
            var meshPrefab = new GameObject(skinned ? "SkinnedMesh" : "RegularMesh");
            meshPrefab.transform.SetParent(poolObject.transform);
            meshPrefab.SetActive(false);
            if (skinned)
            {
                var bones = new Transform[31];
                for (int i = 0; i < bones.Length; i++)
                {
                    bones[i] = Add<Transform>(meshPrefab, "Bone" + i);
                }
                meshPrefab.AddComponent<SkinnedMeshRenderer>().bones = bones;
            }
            else
            {
                meshPrefab.AddComponent<MeshFilter>();
                meshPrefab.AddComponent<MeshRenderer>();
            }
            var pool = poolObject.AddComponent<GameObjectPool>();
            pool.Prefab = meshPrefab;
            return pool;
        }

        private void BuildScoreHud(GameObject prefabs)
        {
            Score = Service<ScoreController>(Root, "Score", false);
            GameObject hud = Score.gameObject;
            var multiplierParent = new GameObject("Multiplier");
            multiplierParent.transform.SetParent(hud.transform);
            var multiplierText = Add<TextMeshPro>(multiplierParent, "MultiplierText");
            MultiplierBar = Add<MultiplierBar>(multiplierParent, "MultiplierBar");
            SetField(MultiplierBar, "m_BarSprites", new[] { Sprite(MultiplierBar.gameObject, "Fill") });
            SetField(MultiplierBar, "m_GlowSprite", Sprite(MultiplierBar.gameObject, "Glow"));
            SetField(MultiplierBar, "m_MultiplierUpParticles", Add<ParticleSystem>(MultiplierBar.gameObject, "Up"));
            SetField(MultiplierBar, "m_IdleParticles", Add<ParticleSystem>(MultiplierBar.gameObject, "Idle"));

            AlriLix fill = Sprite(multiplierParent, "MultiplierFill");
            var atlas = Add<AlriLixAtlasData>(prefabs, "ScoreAtlas");
            var resolution = new AtlasDataResolution(1f);
            foreach (string sprite in new[] { "MultiplierBarFull2", "MultiplierBarBlue" })
            {
                atlas.Sprites.Add(sprite);
                resolution.SpriteDataList.Add(sprite, new SpriteData { name = sprite, vertices = new Vector3[4], uvs = new Vector2[4], indices = new[] { 0, 1, 2 } });
            }
            atlas.Resolutions.Add(resolution);
            SetField(fill, "m_AtlasData", atlas);

            var visualPrefab = Add<ScoreVisual>(prefabs, "ScoreVisual");
            SetField(visualPrefab, "m_Text", visualPrefab.gameObject.AddComponent<TextMeshPro>());
            var popupTimeline = visualPrefab.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>();
            popupTimeline.playOnAwake = false;
            popupTimeline.playableAsset = Timeline(0.3f);
            popupTimeline.extrapolationMode = UnityEngine.Playables.DirectorWrapMode.None;
            SetField(visualPrefab, "m_Playable", popupTimeline);

            SetField(Score, "m_ScoreText", Add<TextMeshPro>(hud, "ScoreText"));
            SetField(Score, "m_MultiplierText", multiplierText);
            SetField(Score, "m_MultiplierPulse", Add<PulseHint>(multiplierParent, "Pulse"));
            SetField(Score, "m_MultiplierBar", MultiplierBar);
            SetField(Score, "m_MultiplierBarRightBound", Add<Transform>(multiplierParent, "RightBound"));
            SetField(Score, "m_MultiplierParent", multiplierParent);
            SetField(Score, "m_MultiplierFillSprite", fill);
            SetField(Score, "m_ScoreVisualPrefab", visualPrefab);
            SetField(Score, "m_ScoreVisualAnchor", Add<Transform>(hud, "ScoreVisuals"));
            SetField(Score, "m_BoostedVignette", Add<MeshRenderer>(hud, "BoostedVignette"));
            SetField(Score, "m_BoostedParticleSystem", Add<ParticleSystem>(hud, "BoostedParticles"));
            InfoPanel = Add<InGameInfoPanel>(hud, "InfoPanel");
            // The boss banner works with the game modes: the run scene (GameModeTests.RunScene) builds and shows it.
            InfoPanel.gameObject.SetActive(false);
            SetField(Score, "m_BossPanelHandler", SetField(Add<BossPanelHandler>(hud, "BossPanel"), "m_BossPanel", InfoPanel));
        }

        private FiringComponent Weapon(GameObject parent, string name, string projectile)
        {
            FiringComponent firing = Add<FiringComponent>(parent, name);
            SetField(firing, "m_PlayerMovementController", Movement);
            SetField(firing, "m_FiringLocation", firing.transform);
            SetField(firing, "m_StartFiringData", new BaseFiringComponent.FiringData(projectile));
            return firing;
        }

        private void BuildPlayer(GameObject prefabs)
        {
            GameObject player = new GameObject("Player");
            player.transform.SetParent(Shifter.ShiftedTransform);
            Car = player.AddComponent<PlayerCar>();
            m_Services.Add(Car);
            Body = player.AddComponent<Rigidbody2D>();
            Movement = player.AddComponent<PlayerMovementController>();
            Health = player.AddComponent<HealthComponent>();
            CameraMover = Add<Transform>(Shifter.ShiftedTransform.gameObject, "CameraMover");
            foreach (CinemachineVirtualCamera virtualCamera in VirtualCameras.Values)
            {
                virtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>().TrackedPoint = CameraMover.position;
            }

            var resources = Add<PlayerResourcesManager>(player, "Resources");
            // Each character's data, built as Bumblebee's is (its blank art).
            var characters = new List<CharacterData>();
            foreach (CarUtilities.eCars character in System.Enum.GetValues(typeof(CarUtilities.eCars)))
            {
                characters.Add(BuildCharacter(character));
            }
            RegisterVisual(prefabs, characters[0].m_VisualTorsoPrefabResourcePath, "BB");
            RegisterVisual(prefabs, characters[0].m_VisualLegsPrefabResourcePath, "BB");
            SetField(resources, "m_CharacterResources", characters);

            var contextObject = new GameObject("Context");
            contextObject.transform.SetParent(player.transform);
            Context = contextObject.AddComponent<CarContext>();
            SetField(Context, "m_AnimatedVisualParent", Add<Transform>(contextObject, "Visuals"));
            SetField(Context, "m_PlayerResourcesManager", resources);
            SetField(Context, "m_InvertedAlriLixShader", Shader.Find("AlriLix/Inverted"));

            Gun = Weapon(player, "Gun", BULLET);
            MissileLauncher = Weapon(player, "Missiles", MISSILE);
            // The laser boost's beams come out of the guns.
            Transform leftCanon = Add<Transform>(player, "LeftCanon");
            Transform rightCanon = Add<Transform>(player, "RightCanon");
            FiringComponent leftLaser = Weapon(leftCanon.gameObject, "LeftLaser", LASER);
            FiringComponent rightLaser = Weapon(rightCanon.gameObject, "RightLaser", LASER);

            State(contextObject, CarContext.eCarStates.CAR_IDLE);
            Transition<CarToRobotState>(contextObject, CarContext.eCarStates.CAR_TO_ROBOT, CarContext.eCarStates.ROBOT_RUN);
            SetField(State<RobotRunState>(contextObject, CarContext.eCarStates.ROBOT_RUN), "m_FiringComponent", Gun);
            Transition<RobotToCarState>(contextObject, CarContext.eCarStates.ROBOT_TO_CAR, CarContext.eCarStates.CAR_IDLE);
            Transition<DeathState>(contextObject, CarContext.eCarStates.CAR_DEATH, CarContext.eCarStates.CAR_DEATH_IDLE);
            Transition<DeathIdleState>(contextObject, CarContext.eCarStates.CAR_DEATH_IDLE, CarContext.eCarStates.CAR_DEATH_IDLE);
            Transition<RobotDeathState>(contextObject, CarContext.eCarStates.ROBOT_DEATH, CarContext.eCarStates.ROBOT_DEATH_IDLE);
            Transition<DeathIdleState>(contextObject, CarContext.eCarStates.ROBOT_DEATH_IDLE, CarContext.eCarStates.ROBOT_DEATH_IDLE);
            State<IntroState>(contextObject, CarContext.eCarStates.INTRO);
            Transition<DialogueState>(contextObject, CarContext.eCarStates.DIALOGUE, CarContext.eCarStates.ROBOT_RUN);

            Currencies = Add<CurrencyUpdater>(Root, "RunCurrencies");
            Boosts = Add<BoostController>(player, "Boosts");
            SetField(Boosts, "m_BoostVisuals", new List<PlayerBoostVisual>());
            SetField(Boosts, "m_HealthComponent", Health);
            SetField(Boosts, "m_DefaultFiringComponent", Gun);
            SetField(Boosts, "m_MissileFiringComponent", MissileLauncher);
            SetField(Boosts, "m_LeftLaserFiringComponent", leftLaser);
            SetField(Boosts, "m_RightLaserFiringComponent", rightLaser);

            Collector = Add<PickupCollector>(player, "PickupCollector");
            var collectorZone = Collector.gameObject.AddComponent<CircleCollider2D>();
            collectorZone.radius = 1.5f;
            collectorZone.isTrigger = true;
            SetField(Collector, "m_Collider", collectorZone);
            SetField(Collector, "m_CurrencyUpdater", Currencies);
            SetField(Collector, "m_BoostController", Boosts);

            var healthBar = Add<PlayerHealthBar>(Root, "HealthBar");
            SetField(healthBar, "m_HealthComponent", Health);
            SetField(healthBar, "m_HealthBarSprite", Sprite(healthBar.gameObject, "Fill"));
            SetField(healthBar, "m_HealthBarBackgroundSprite", Sprite(healthBar.gameObject, "Background"));
            SetField(healthBar, "m_HealthDifferenceSprite", Sprite(healthBar.gameObject, "Difference"));

            var tireTracks = Add<TireTracks>(player, "TireTracks");
            SetField(tireTracks, "m_Anchors", new[] { Add<Transform>(tireTracks.gameObject, "Left"), Add<Transform>(tireTracks.gameObject, "Right") });
            SetField(tireTracks, "m_Particles", new[] { Add<ParticleSystem>(tireTracks.gameObject, "LeftSmoke"), Add<ParticleSystem>(tireTracks.gameObject, "RightSmoke") });
            SetField(tireTracks, "m_Shifter", Shifter);
            SetField(tireTracks, "m_LineMaterial", new Material(Shader.Find("Tracks")));

            // The lane tracker reports to the missions, which this scene has not: it stays asleep.
            var laneTracker = new GameObject("LaneTracker");
            laneTracker.SetActive(false);
            laneTracker.transform.SetParent(player.transform);

            SetField(Movement, "m_TouchHandler", Steering);
            SetField(Movement, "m_Rigidbody", Body);
            SetField(Movement, "m_CameraMover", CameraMover);
            SetField(Movement, "m_CarContext", Context);
            SetField(Movement, "m_CamerasController", Cameras);
            SetField(Movement, "m_TireTracks", tireTracks);
            SetField(Movement, "m_SpeedLerpToMaxCurve", PlayerScene.Curve(0f, 0f, 1f, 1f));
            SetField(Movement, "m_PickALaneCarComponent", laneTracker.AddComponent<LaneTrackingCarComponent>());

            var glitchController = Add<GlitchController>(player, "Glitch");
            SetField(glitchController, "m_Material", new Material(Shader.Find("Glitch")));
            SetField(glitchController, "m_IntensityCurve", Curve(0f, 1f, 1f, 0f));

            SetField(Car, "m_PlayerHealth", Health);
            SetField(Car, "m_HealthBar", healthBar);
            SetField(Car, "m_CarContext", Context);
            SetField(Car, "m_PickupCollector", Collector);
            SetField(Car, "m_BoostController", Boosts);
            SetField(Car, "m_MovementController", Movement);
            SetField(Car, "m_CamerasController", Cameras);
            SetField(Car, "m_ScoreController", Score);
            SetField(Car, "m_FiringComponent", Gun);
            SetField(Car, "m_SpecialFiringComponent", MissileLauncher);
            SetField(Car, "m_LeftLaserFiringComponent", leftLaser);
            SetField(Car, "m_RightLaserFiringComponent", rightLaser);
            SetField(Car, "m_LeftCanon", leftCanon);
            SetField(Car, "m_RightCanon", rightCanon);
            SetField(Car, "m_InGameInfoPanel", InfoPanel);
            SetField(Car, "m_GlitchEffectController", glitchController);
            SetField(Car, "m_PlayerGlitchSpeedCurve", Curve(0f, 0f, 1f, 0f));
            SetField(Car, "m_RollOutSFXs", new AudioClip[0]);
        }

        private T State<T>(GameObject context, CarContext.eCarStates id) where T : BaseCarState
        {
            T state = Add<T>(context, id.ToString());
            SetField(state, "m_CarStateID", id.ToString());
            return state;
        }

        private CarIdleState State(GameObject context, CarContext.eCarStates id)
        {
            CarIdleState state = State<CarIdleState>(context, id);
            SetField(state, "m_GearShiftingCurve", Curve(0f, 0f, 1f, 1f));
            return state;
        }

        private T Transition<T>(GameObject context, CarContext.eCarStates id, CarContext.eCarStates end) where T : TransitionState
        {
            T state = State<T>(context, id);
            SetField(state, "m_HealthComponent", Health);
            SetField(state, "m_OnEndState", end);
            return state;
        }

        private void BuildExecutionOrder()
        {
            var orderObject = new GameObject("ExecutionOrder");
            orderObject.transform.SetParent(Root.transform);
            ExecutionOrder = orderObject.AddComponent<ExecutionOrderParent>();
            Physics = Add<PhysicsUpdateController>(orderObject, "Physics");
            SetField(Physics, "m_FunctionType", ExecutionOrderController.eFunctionType.PhysicsUpdate);
            SetField(Physics, "m_Behaviors", new List<MonoBehaviour>(Ordered));
            m_Services.Add(Physics);
            foreach (ExecutionOrderController.eFunctionType function in new[] {
                ExecutionOrderController.eFunctionType.Awake, ExecutionOrderController.eFunctionType.Start,
                ExecutionOrderController.eFunctionType.Update, ExecutionOrderController.eFunctionType.LateUpdate,
                ExecutionOrderController.eFunctionType.FixedUpdate, ExecutionOrderController.eFunctionType.LateFixedUpdate })
            {
                var controller = Add<ExecutionOrderController>(orderObject, function.ToString());
                SetField(controller, "m_FunctionType", function);
                var behaviours = new List<MonoBehaviour>(Ordered);
                if (function == ExecutionOrderController.eFunctionType.Awake || function == ExecutionOrderController.eFunctionType.Update)
                {
                    behaviours.Add(Physics);
                }
                SetField(controller, "m_Behaviors", behaviours);
            }
        }

        /// <summary>
        /// Builds the scene inactive; <paramref name="extra"/> adds the test's own objects to it before it wakes.
        /// </summary>
        public PlayerScene(System.Action<PlayerScene> extra = null)
        {
            Root = new GameObject("GameScene");
            Root.SetActive(false);
            Services = Root.AddComponent<InGameServiceLocator>();
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            PrefabRoot = prefabs;

            BuildCameras();
            BuildPool();
            var shifted = new GameObject("World");
            shifted.transform.SetParent(Root.transform);
            Shifter = Service<WorldShifter>(Root, "WorldShifter", false);
            SetField(Shifter, "m_ShiftedTransform", shifted.transform);
            Projectiles = Service<ProjectileController>(Root, "Projectiles", false);
            SetField(Projectiles, "m_Shifter", Shifter);
            Pickups = Service<PickupController>(Root, "Pickups", false);
            BuildScoreHud(prefabs);
            BuildPlayer(prefabs);
            SetField(Shifter, "m_Target", Car.transform);
            Mediator = Add<CollisionMediator>(Root, "CollisionMediator");
            // The pools wake first: the car takes its colliders from them.
            Ordered.AddRange(new MonoBehaviour[] { Pool, Car, Movement, Cameras, Projectiles, Pickups, Score, MultiplierBar, Mediator });

            if (extra != null)
            {
                extra(this);
            }

            BuildExecutionOrder();
            SetField(Services, "m_Services", m_Services.ToArray());
        }

        public void AddService(MonoBehaviour service, bool ordered)
        {
            m_Services.Add(service);
            if (ordered)
            {
                Ordered.Add(service);
            }
        }

        /// <summary>
        /// A finger held on the screen at a viewport position (read by the steering zone from the next frame), and another
        /// finger's touch, if given.
        /// </summary>
        public void Hold(Vector2 viewport, TouchPhase phase, Touch? other = null)
        {
            var finger = new Touch { fingerId = 0, position = new Vector2(viewport.x * 1080f, viewport.y * 1920f), phase = phase };
            StandIn.SetTouches(other != null ? new[] { finger, other.Value } : new[] { finger });
        }
    }
}
