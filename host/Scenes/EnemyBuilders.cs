// The enemies' and the bosses' prefabs as the resources bundle holds them (the prefabs are not in this repository):
// blank art, and the bodies, colliders, health, animators, timelines and guns that the game's code reads. The game
// scene's content (GameContent.Enemies.cs) registers them, and the tests take them from here.
using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Health;
using TelraTia.BBDrift.Timeline;
using TelraTia.BudgeAnimations;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace BBDrift.Scenes
{
    public static class EnemyBuilders
    {
        public const string OFFROAD = "Prefabs/EnemyCars/RammerOffroad";
        public const string BREAKDOWN = "Prefabs/EnemyCars/RammerBreakdown";
        public const string HEALTH_BAR = "Prefabs/HealthBars/DestructableHealthBar";
        public const string PLANE_WARNING = "Prefabs/GameEntities/Enemies/PlaneWarning";
        public const string SKY_BOMB = "Prefabs/Projectiles/SkyBomb";
        public const string SPARKS = "Particles/LoopingSparks";
        public const string SMOKE = "Particles/SmokeTrail";

        public static readonly string[] HELI_CLIPS =
        {
            "Idle01", "StrafeLeft01", "StrafeRight01", "Tell", "PowerUpSecondPhase",
        };

        public static readonly string[] PLANE_CLIPS =
        {
            "IdlePlane", "StrafeLeft", "StrafeRight", "Tell", "LeftToTell", "RightToTell", "EnrageMode",
            "Transform_PlaneToRobot", "Transformation_RobotToPlane", "Plane_SwitchIdleToLeft", "Plane_SwitchIdleToRight",
            "Plane_StrafeLeft", "Plane_SrafeRight", "SwitchLeftToRight", "SwitchRightToLeft", "SwitchLeftToEnrage", "SwitchRightToEnrage",
            "EnrageToTell", "Damaged", "DamageLeft",
        };

        #region Art

        /// <summary>A sprite atlas whose sprites are 16-unit squares.</summary>
        public static AlriLixAtlasData Atlas(GameObject parent, string name, params string[] sprites)
        {
            var atlas = PlayerScene.Add<AlriLixAtlasData>(parent, name);
            var resolution = new AtlasDataResolution(1f);
            foreach (string sprite in sprites)
            {
                atlas.Sprites.Add(sprite);
                resolution.SpriteDataList.Add(sprite, new SpriteData
                {
                    name = sprite,
                    vertices = new[] { new Vector3(-8f, -8f, 0f), new Vector3(8f, 8f, 0f), new Vector3(8f, -8f, 0f), new Vector3(-8f, 8f, 0f) },
                    uvs = new Vector2[4],
                });
            }
            atlas.Resolutions.Add(resolution);
            return atlas;
        }

        public static AlriLix Sprite(GameObject parent, string name, AlriLixAtlasData atlas)
        {
            AlriLix sprite = PlayerScene.Add<AlriLix>(parent, name);
            sprite.gameObject.AddComponent<MeshFilter>();
            sprite.MeshRenderer.sharedMaterial = new Material(Shader.Find("AlriLix/Default"));
            PlayerScene.SetField(sprite, "m_AtlasData", atlas);
            return sprite;
        }

        /// <summary>A sprite animator with the given clips, as the prefabs hold them.</summary>
        public static BudgeAnimator Animator(GameObject parent, string name, params string[] clips)
        {
            var animatorObject = new GameObject(name);
            animatorObject.transform.SetParent(parent.transform);
            animatorObject.AddComponent<Animation>();
            var animator = animatorObject.AddComponent<BudgeAnimator>();
            PlayerScene.SetField(animator, "m_DefaultAnimations", clips.Select(c => PlayerScene.Clip(c, 0.25f)).ToArray());
            PlayerScene.SetField(animator, "m_PlayAutomatically", false);
            return animator;
        }

        /// <summary>A timeline fade with nothing to fade but the object's own renderers.</summary>
        public static T Fade<T>(GameObject target) where T : TimelineFade
        {
            var fade = target.AddComponent<T>();
            PlayerScene.SetField(fade, "m_AlriLixs", new List<AlriLix>());
            PlayerScene.SetField(fade, "m_additionnalRenderers", new List<Renderer>());
            PlayerScene.SetField(fade, "m_TextMeshes", new List<TextMesh>());
            PlayerScene.SetField(fade, "m_TextMeshesPro", new List<TextMeshPro>());
            PlayerScene.SetField(fade, "m_TextGlows", new List<TelraTia.BBDrift.TextUtilities.TextOutline>());
            return fade;
        }

        /// <summary>
        /// The capture of the in-game icons: the boss portraits, the event's and the missions' icons and the Decepticon
        /// logo drawn into a texture.
        /// </summary>
        public static InGameRenderTexture IconCapture(GameObject parent)
        {
            InGameRenderTexture capture = PlayerScene.Add<InGameRenderTexture>(parent, "IconCapture");
            Camera camera = PlayerScene.Add<Camera>(capture.gameObject, "CaptureCamera");
            camera.targetTexture = new RenderTexture(256, 256, 0);
            AlriLixAtlasData icons = Atlas(capture.gameObject, "Icons", "Chopper_Portrait", "Onslaught_Portrait", "Seeker_Portrait", "Megatron_Portrait",
                "EventIcon_Background", "EventIcon_Snowflake", "MissionIcon_Background", "MissionIcon_Ad", "MissionIcon_Armour", "MissionIcon_Blaster",
                "MissionIcon_Continue", "MissionIcon_Damage", "MissionIcon_DoubleCoins", "MissionIcon_DroneLaser", "MissionIcon_Homing", "MissionIcon_Lane",
                "MissionIcon_Laser", "MissionIcon_Magnet", "MissionIcon_Multiplier", "MissionIcon_Rammer", "MissionIcon_RoadTrip", "MissionIcon_RobotCoins",
                "MissionIcon_RobotCrystals", "MissionIcon_Shield", "MissionIcon_TriShot");
            PlayerScene.SetField(capture, "m_CaptureCamera", camera);
            PlayerScene.SetField(capture, "m_EventAtlas", icons);
            PlayerScene.SetField(capture, "m_MissionAtlas", icons);
            PlayerScene.SetField(capture, "m_BossPortrait", Sprite(capture.gameObject, "Portrait", icons));
            PlayerScene.SetField(capture, "m_DecepticonLogo", Sprite(capture.gameObject, "DecepticonLogo", Atlas(capture.gameObject, "Logo", "DecepticonLogo")));
            return capture;
        }

        private static TireTracks Tracks(GameObject parent, PlayerScene scene)
        {
            var tracks = PlayerScene.Add<TireTracks>(parent, "TireTracks");
            PlayerScene.SetField(tracks, "m_Anchors", new[] { PlayerScene.Add<Transform>(tracks.gameObject, "Left"), PlayerScene.Add<Transform>(tracks.gameObject, "Right") });
            PlayerScene.SetField(tracks, "m_Particles", new[] { PlayerScene.Add<ParticleSystem>(tracks.gameObject, "LeftSmoke"), PlayerScene.Add<ParticleSystem>(tracks.gameObject, "RightSmoke") });
            PlayerScene.SetField(tracks, "m_Shifter", scene.Shifter);
            PlayerScene.SetField(tracks, "m_LineMaterial", new Material(Shader.Find("Tracks")));
            return tracks;
        }

        #endregion

        #region The chase

        /// <summary>A rammer car of the resources bundle: body, collider, health, visuals, warning and tire tracks.</summary>
        public static GameObject RammerPrefab(PlayerScene scene, string name, RammerCoordinator.eRammerType type)
        {
            var car = new GameObject(name);
            car.transform.SetParent(scene.PrefabRoot.transform);
            var body = car.AddComponent<Rigidbody2D>();
            var collider = car.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(1f, 2f);
            var health = car.AddComponent<HealthComponent>();
            car.AddComponent<UnityEngine.Animator>();
            Fade<TimelineFade>(car);
            var flash = car.AddComponent<EnemyFlashOnDamaged>();
            PlayerScene.SetField(flash, "m_HealthComponent", health);
            var warning = PlayerScene.Add<RammerWarning>(car, "Warning");
            PlayerScene.SetField(warning, "m_Animators", new List<BudgeAnimator>
            {
                Animator(warning.gameObject, "Arrow0", "Idle_Off", "Flash_On"), Animator(warning.gameObject, "Arrow1", "Idle_Off", "Flash_On"),
            });
            var damage = PlayerScene.Add<TelraTia.BBDrift.VFX.ElectricityDamageEffect>(car, "Damage");

            EnemyRammer rammer = car.AddComponent<EnemyRammer>();
            PlayerScene.SetField(rammer, "m_RammerType", type);
            PlayerScene.SetField(rammer, "m_RigidBody", body);
            PlayerScene.SetField(rammer, "m_Collider", collider);
            PlayerScene.SetField(rammer, "m_HealthComponent", health);
            PlayerScene.SetField(rammer, "m_DamageFlash", flash);
            PlayerScene.SetField(rammer, "m_Visual", Sprite(car, "Visual", Atlas(scene.PrefabRoot, "RammerAtlas", "Rammer")));
            PlayerScene.SetField(rammer, "m_DamageStateSpriteIds", new string[0]);
            PlayerScene.SetField(rammer, "m_DeathExplosionAnchors", new List<Transform> { PlayerScene.Add<Transform>(car, "Explosion") });
            PlayerScene.SetField(rammer, "m_Warning", warning);
            PlayerScene.SetField(rammer, "m_Shadow", PlayerScene.Add<UnityEngine.Animator>(car, "Shadow"));
            PlayerScene.SetField(rammer, "m_DamageEffect", damage);
            PlayerScene.SetField(rammer, "m_TireTracks", Tracks(car, scene));
            return car;
        }

        /// <summary>
        /// A chase segment's rammer coordinator: its intro timeline brings two units in to their formation anchors, one
        /// car of each model it loads.
        /// </summary>
        public static RammerCoordinator Coordinator(RammerCoordinator coordinator)
        {
            GameObject coordinatorObject = coordinator.gameObject;
            var director = coordinatorObject.AddComponent<PlayableDirector>();
            var intro = PlayerScene.Timeline(3f);
            var anchors = new Transform[2];
            for (int i = 0; i < anchors.Length; ++i)
            {
                anchors[i] = PlayerScene.Add<Transform>(coordinatorObject, "Unit" + i);
                anchors[i].localPosition = new Vector3(i * 6f - 3f, -20f, 0f);
                intro.CreateTrack<UnityEngine.Timeline.AnimationTrack>(anchors[i].name);
            }
            director.playableAsset = intro;
            PlayerScene.SetField(coordinator, "m_Director", director);
            PlayerScene.SetField(coordinator, "m_UnitAnchors", anchors);
            PlayerScene.SetField(coordinator, "m_ExtraResourcesToLoad", new List<LoadingManager.LoadingElement>
            {
                new LoadingManager.LoadingElement(OFFROAD, LoadingManager.eAssetType.GameObject),
                new LoadingManager.LoadingElement(BREAKDOWN, LoadingManager.eAssetType.GameObject),
            });
            return coordinator;
        }

        /// <summary>A drone of a segment: it warns its lane, then fires the given projectile down it.</summary>
        public static TelraTia.BBDrift.Enemy.Drone.Drone Drone(TelraTia.BBDrift.Enemy.Drone.Drone drone, GameObject prefabs, string projectile)
        {
            GameObject droneObject = drone.gameObject;
            var laneWarning = PlayerScene.Add<LaneWarning>(droneObject, "LaneWarning");
            PlayerScene.SetField(laneWarning, "m_Animator", Animator(laneWarning.gameObject, "Arrows", "Opening", "Idle_On", "Closing", "Idle_Off"));
            var gun = PlayerScene.Add<FiringComponent>(droneObject, "Gun");
            PlayerScene.SetField(gun, "m_FiringLocation", gun.transform);
            var firingData = new BaseFiringComponent.FiringData(projectile);
            firingData.RowAngles = new[] { 180f };
            PlayerScene.SetField(drone, "m_ChargingSprite", Sprite(droneObject, "Charge", Atlas(prefabs, "DroneAtlas", "Charge")));
            PlayerScene.SetField(drone, "m_LaneWarning", laneWarning);
            PlayerScene.SetField(drone, "m_FiringComponent", gun);
            PlayerScene.SetField(drone, "m_FiringData", firingData);
            PlayerScene.SetField(drone, "m_TriggerDistance", 30f);
            PlayerScene.SetField(drone, "m_FiringRatio", 0.2f);
            return drone;
        }

        /// <summary>
        /// A laser of the pools (a drone's, or the player's laser boost): a warning, then a beam with its collider, which
        /// the beam's middle stretches along it.
        /// </summary>
        public static GameObject LaserPrefab<T>(GameObject prefabs, string path) where T : LaserComponent
        {
            GameObject prefab = PlayerScene.ProjectilePrefab<T>(prefabs, path);
            var laser = prefab.GetComponent<T>();
            PlayerScene.SetField(laser, "m_BeamWidth", 1f);
            foreach (string part in new[] { "m_WarningVisual", "m_BeamVisual", "m_SecondaryWarningVisual", "m_SecondaryBeamVisual" })
            {
                LaserBeamVisual visual = PlayerScene.Add<LaserBeamVisual>(prefab, part);
                Prefabs.Fill(visual, typeof(TelraTia.BBDrift.Scrolling.ScrollController));
                PlayerScene.SetField(laser, part, visual);
            }
            foreach ((string part, string visual) in new[] { ("m_BeamCollider", "m_BeamVisual"), ("m_SecondaryBeamCollider", "m_SecondaryBeamVisual") })
            {
                var beam = PlayerScene.Add<LaserCollider>(prefab.transform.Find(visual + "/m_MiddleAnchor").gameObject, part);
                beam.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                PlayerScene.SetField(laser, part, beam);
            }
            // The beam's collider is the laser's own, which its warning keeps off.
            UnityEngine.Object.DestroyImmediate(prefab.GetComponent<CircleCollider2D>());
            PlayerScene.SetField(laser, "m_Collider", prefab.transform.Find("m_BeamVisual/m_MiddleAnchor/m_BeamCollider").GetComponent<BoxCollider2D>());
            return prefab;
        }

        #endregion

        #region Flying bosses

        /// <summary>
        /// A flying boss as its prefab holds it: body, collider, health, shields, the movement controller with its
        /// animation handler (the handler watches the animator, as the prefab wires it) and the guns.
        /// </summary>
        public static T FlyingBoss<T>(PlayerScene scene, Transform parent, string id, bool isHelicopter, string[] clips, List<FlyingBossEntity.sPattern> patterns) where T : FlyingBossEntity
        {
            var bossObject = new GameObject(System.IO.Path.GetFileName(id));
            bossObject.SetActive(false);
            bossObject.transform.SetParent(parent);
            bossObject.AddComponent<Rigidbody2D>();
            var collider = bossObject.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(4f, 4f);
            collider.isTrigger = true;
            var health = bossObject.AddComponent<HealthComponent>();
            var movement = bossObject.AddComponent<HeliMovementController>();
            PlayerScene.SetField(movement, "m_IsHelicopter", isHelicopter);
            var animations = PlayerScene.Add<FlyingBossAnimationHandler>(bossObject, "Animations");
            var animator = Animator(animations.gameObject, "Visual", clips);
            PlayerScene.SetField(animations, "m_Animator", animator);
            PlayerScene.SetField(movement, "m_AnimationHandler", animations);
            var guns = PlayerScene.Add<HeliFiringComponent>(bossObject, "Guns");
            PlayerScene.SetField(guns, "m_FiringData", new BaseFiringComponent.FiringData(PlayerScene.BULLET));
            PlayerScene.SetField(guns, "m_FiringLocation", guns.transform);
            PlayerScene.SetField(guns, "m_CollidersToIgnoreCollisionsWith", new List<Collider2D>());

            T boss = bossObject.AddComponent<T>();
            PlayerScene.SetField(guns, "m_ParentEntity", boss);
            PlayerScene.SetField(boss, "m_ID", id);
            PlayerScene.SetField(boss, "m_Collider", collider);
            PlayerScene.SetField(boss, "m_SubEntities", new GameEntityCollidable[0]);
            PlayerScene.SetField(boss, "m_HealthComponent", health);
            PlayerScene.SetField(boss, "m_MovementController", movement);
            PlayerScene.SetField(boss, "m_FiringComponent", guns);
            PlayerScene.SetField(boss, "m_SideShieldPrefab", ShieldPrefab(scene.PrefabRoot));
            PlayerScene.SetField(boss, "m_FrontBackShieldPrefab", ShieldPrefab(scene.PrefabRoot));
            PlayerScene.SetField(boss, "m_ShieldCollider", PlayerScene.Add<BoxCollider2D>(bossObject, "ShieldCollider"));
            foreach (string anchor in new[] { "m_TopShieldAnchor", "m_DownShieldAnchor", "m_LeftShieldAnchor", "m_RightShieldAnchor" })
            {
                PlayerScene.SetField(boss, anchor, PlayerScene.Add<Transform>(bossObject, anchor));
            }
            PlayerScene.SetField(boss, "m_Patterns", patterns);
            var ramp = bossObject.AddComponent<MultiColorRampInitilizer>();
            PlayerScene.SetField(ramp, "m_RampData", ScriptableObject.CreateInstance<MultiColorRampData>());
            PlayerScene.SetField(boss, "m_ColorRampInitializer", ramp);
            var subjects = new List<MonoBehaviour> { animator };
            if (isHelicopter)
            {
                // The helicopter's tell: an animator of its own, shown while it plays, so the body's clip plays on under it.
                BudgeAnimator tell = Animator(animations.gameObject, "Tell", "Tell");
                tell.gameObject.SetActive(false);
                PlayerScene.SetField(animations, "m_TellHelicopterAnimator", tell);
                subjects.Add(tell);
            }
            PlayerScene.SetField(animations, "m_Subjects", subjects.ToArray());
            return boss;
        }

        /// <summary>The plane's parts on its flying boss: speed lines, its warning line and its sky bombs.</summary>
        public static PlaneEntity Plane(PlaneEntity plane, List<PlaneEntity.sChargePattern> charges, List<PlaneEntity.sBombimgPattern> bombings)
        {
            var speedLines = PlayerScene.Add<SpeedLine>(plane.gameObject, "SpeedLines");
            LineRenderer line = PlayerScene.Add<LineRenderer>(speedLines.gameObject, "Line");
            line.sharedMaterial = new Material(Shader.Find("SpeedLine"));
            PlayerScene.SetField(speedLines, "m_LineRenderers", new List<LineRenderer> { line });
            PlayerScene.SetField(plane, "m_SpeedLines", speedLines);
            PlayerScene.SetField(plane, "m_ColliderTransform", plane.transform);
            PlayerScene.SetField(plane, "m_WarningPrefabID", PLANE_WARNING);
            PlayerScene.SetField(plane, "m_SkyBombPrefabID", SKY_BOMB);
            PlayerScene.SetField(plane, "m_ChargingPatterns", charges);
            PlayerScene.SetField(plane, "m_BombingPatterns", bombings);
            return plane;
        }

        /// <summary>The warning line of the plane's dives, as the resources bundle holds it.</summary>
        public static GameObject PlaneWarningPrefab(GameObject prefabs)
        {
            var warningPrefab = new GameObject("PlaneWarning");
            warningPrefab.transform.SetParent(prefabs.transform);
            var warning = warningPrefab.AddComponent<RammerWarning>();
            PlayerScene.SetField(warning, "m_Animators", new List<BudgeAnimator> { Animator(warningPrefab, "Arrow", "Idle_Off", "Flash_On") });
            return warningPrefab;
        }

        /// <summary>A boss's health bar of the pools.</summary>
        public static GameObject HealthBarPrefab(GameObject prefabs)
        {
            var bar = new GameObject("DestructableHealthBar");
            bar.transform.SetParent(prefabs.transform);
            var healthBar = bar.AddComponent<DestructableHealthBar>();
            PlayerScene.SetField(healthBar, "m_HealthBarSprite", Sprite(bar, "Bar", Atlas(prefabs, "BarAtlas", "Bar")));
            return bar;
        }

        private static GameObject ShieldPrefab(GameObject prefabs)
        {
            var shield = new GameObject("Shield");
            shield.transform.SetParent(prefabs.transform);
            shield.AddComponent<Animation>();
            var animator = shield.AddComponent<BudgeAnimator>();
            PlayerScene.SetField(animator, "m_DefaultAnimations", new[] { PlayerScene.Clip("Boss_Shield_Start", 0.25f), PlayerScene.Clip("Boss_Shield_Idle", 0.25f), PlayerScene.Clip("Boss_Shield_End", 0.25f) });
            return shield;
        }

        /// <summary>A boss's death sequence: explosions at its anchors in turn.</summary>
        public static DeathSequencer DeathSequence(GameObject parent, int explosions)
        {
            DeathSequencer death = PlayerScene.Add<DeathSequencer>(parent, "DeathSequence");
            var anchors = PlayerScene.Add<Transform>(death.gameObject, "Explosions");
            for (int i = 0; i < explosions; ++i)
            {
                PlayerScene.Add<Transform>(anchors.gameObject, "Explosion" + i).localPosition = new Vector3(i, 0f, 0f);
            }
            PlayerScene.SetField(death, "m_ExplosionLocations", anchors);
            return death;
        }

        #endregion

        #region The mortar

        /// <summary>A mortar shot of the pools: crosshair, shadow and the shot's path.</summary>
        public static MortarShot MortarShotPrefab(GameObject prefabs)
        {
            var shotObject = new GameObject("MortarShot");
            shotObject.transform.SetParent(prefabs.transform);
            MortarShot shot = shotObject.AddComponent<MortarShot>();
            var crosshair = PlayerScene.Add<Transform>(shotObject, "Crosshair");
            PlayerScene.SetField(shot, "m_CrosshairAnchor", crosshair);
            PlayerScene.SetField(shot, "m_CrosshairSprite", Sprite(crosshair.gameObject, "CrosshairSprite", Atlas(prefabs, "ShotAtlas", "Crosshair")));
            var shadow = PlayerScene.Add<MeshRenderer>(shotObject, "Shadow");
            shadow.sharedMaterial = new Material(Shader.Find("Shadow"));
            PlayerScene.SetField(shot, "m_ShadowRenderer", shadow);
            PlayerScene.SetField(shot, "m_ShadowAnchor", shadow.transform);
            PlayerScene.SetField(shot, "m_ShotOrigin", PlayerScene.Add<Transform>(shotObject, "Origin"));
            PlayerScene.SetField(shot, "m_ShotDestination", PlayerScene.Add<Transform>(shotObject, "Destination"));
            return shot;
        }

        /// <summary>The crater a mortar shot leaves, as a road entity.</summary>
        public static MortarCrater CraterPrefab(GameObject prefabs)
        {
            var craterObject = new GameObject("MortarCrater");
            craterObject.transform.SetParent(prefabs.transform);
            var collider = craterObject.AddComponent<CircleCollider2D>();
            collider.isTrigger = true;
            craterObject.AddComponent<VisibilityUpdater>();
            MortarCrater crater = craterObject.AddComponent<MortarCrater>();
            collider.enabled = false;
            PlayerScene.SetField(crater, "m_Collider", collider);
            PlayerScene.SetField(crater, "m_SubEntities", new GameEntityCollidable[0]);
            PlayerScene.SetField(crater, "m_CraterSprite", Sprite(craterObject, "Crater", Atlas(prefabs, "CraterAtlas", "Crater")));
            PlayerScene.SetField(crater, "m_ExplosionParticles", PlayerScene.Add<ParticleSystem>(craterObject, "Explosion"));
            PlayerScene.SetField(crater, "m_MineVisuals", new GameObject("Mine"));
            PlayerScene.SetField(crater, "m_MineExplosionParticles", PlayerScene.Add<ParticleSystem>(craterObject, "MineExplosion"));
            return crater;
        }

        /// <summary>The mortar's onboarding: a vignette and a hand that shows which way to dodge.</summary>
        public static MortarOnboardingController MortarOnboarding(GameObject parent)
        {
            MortarOnboardingController onboarding = PlayerScene.Add<MortarOnboardingController>(parent, "MortarOnboarding");
            var vignette = PlayerScene.Add<TelraTia.BBDrift.GameScene.Cameras.Vignette>(onboarding.gameObject, "Vignette");
            MeshRenderer vignetteQuad = vignette.gameObject.AddComponent<MeshRenderer>();
            vignetteQuad.sharedMaterial = new Material(Shader.Find("Vignette"));
            PlayerScene.SetField(vignette, "m_Renderer", vignetteQuad);
            PlayerScene.SetField(onboarding, "m_Vignette", vignette);
            var hint = PlayerScene.Add<TelraTia.BBDrift.Hints.HandHint>(onboarding.gameObject, "Hint");
            var hand = Animator(hint.gameObject, "Hand", "IdleUp", "IdleDown", "Pointing", "SwipeUp", "SwipeDown");
            PlayerScene.SetField(hint, "m_HandAnimator", hand.gameObject.AddComponent<TelraTia.BBDrift.Hints.HandHintAnimator>());
            PlayerScene.SetField(onboarding, "m_Hint", hint);
            return onboarding;
        }

        /// <summary>The mortar's shots: the missiles' and the laser's guns, the shots' anchor and the craters' (in the world).</summary>
        public static MortarShotController MortarShots(GameObject parent, Transform craters)
        {
            var shots = PlayerScene.Add<MortarShotController>(parent, "MortarShots");
            PlayerScene.SetField(shots, "m_ShotAnchor", PlayerScene.Add<Transform>(shots.gameObject, "ShotAnchor"));
            PlayerScene.SetField(shots, "m_CraterAnchor", craters);
            foreach (string gun in new[] { "m_MissileFiringComponentLeft", "m_MissileFiringComponentRight", "m_LaserFiringComponent" })
            {
                FiringComponent firing = PlayerScene.Add<FiringComponent>(shots.gameObject, gun);
                PlayerScene.SetField(firing, "m_FiringLocation", firing.transform);
                PlayerScene.SetField(shots, gun, firing);
            }
            // A pattern of each kind: the three lanes a little ahead of the car (the mortar follows 8 units behind it).
            var targets = new List<Transform>();
            for (int lane = -1; lane <= 1; lane++)
            {
                Transform target = PlayerScene.Add<Transform>(shots.gameObject, "Target" + lane);
                target.localPosition = new Vector3(lane * 3f, 14f, 0f);
                targets.Add(target);
            }
            foreach (string patterns in new[] { "m_ShotPatterns", "m_ContinuousShotPatterns", "m_RandomWanderPositions" })
            {
                PlayerScene.SetField(shots, patterns, new List<MortarShotController.MortarShotPattern> { new MortarShotController.MortarShotPattern { ID = "Lanes", Targets = targets } });
            }
            return shots;
        }

        /// <summary>
        /// A mortar tank's visual (Onslaught's, Megatron's tank): the tank's and the turret's animators with a clip
        /// collection for each damage state, its damage arcs, tire tracks and the anchors of its guns and health bar.
        /// </summary>
        public static MortarVisualParent MortarVisual(PlayerScene scene, GameObject prefabs, string name)
        {
            MortarVisualParent visual = PlayerScene.Add<MortarVisualParent>(prefabs, name);
            MortarAnimator animator = PlayerScene.Add<MortarAnimator>(visual.gameObject, "Animator");
            var collections = new List<MortarAnimator.ClipCollection>();
            var clips = new List<string>();
            for (int state = 0; state < 3; state++)
            {
                var collection = new MortarAnimator.ClipCollection();
                foreach (string clip in new[] { "Idle", "TakeDamage", "TakeDamageTransition", "ShootLeft", "ShootRight", "ShootDouble" })
                {
                    PlayerScene.SetField(collection, "m_" + clip, PlayerScene.Clip(clip + state, 0.25f));
                    clips.Add(clip + state);
                }
                collections.Add(collection);
            }
            PlayerScene.SetField(animator, "m_StateClipCollections", collections);
            PlayerScene.SetField(animator, "m_TankAnimator", Animator(animator.gameObject, "Tank", clips.ToArray()));
            PlayerScene.SetField(animator, "m_TurretAnimator", Animator(animator.gameObject, "Turret", clips.ToArray()));
            var damage = PlayerScene.Add<TelraTia.BBDrift.VFX.ElectricityDamageEffect>(animator.gameObject, "DamageElectricity");
            PlayerScene.SetField(damage, "m_Arcs", new List<TelraTia.BBDrift.VFX.Electricity>());
            PlayerScene.SetField(animator, "m_DamageElectricity", damage);
            PlayerScene.SetField(visual, "m_Animator", animator);
            PlayerScene.SetField(visual, "m_TireTracks", Tracks(visual.gameObject, scene));
            foreach (string anchor in new[] { "m_HealthBarAnchor", "m_ShotOrigin", "m_LaserFiringLocation", "m_LeftMissileLocation", "m_RightMissileLocation" })
            {
                PlayerScene.SetField(visual, anchor, PlayerScene.Add<Transform>(visual.gameObject, anchor));
            }
            return visual;
        }

        #endregion
    }
}
