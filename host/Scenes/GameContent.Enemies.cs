// The game scene's enemies and bosses, with the bosses' modes and the segments that bring them (see GameContent.cs).
using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameScene;
using UnityEngine;
using Drone = TelraTia.BBDrift.Enemy.Drone.Drone;

namespace BBDrift.Scenes
{
    public static partial class GameContent
    {
        public const string COORDINATOR = "Prefabs/GameEntities/Enemies/RammerCoordinator";
        public const string MISSILE_DRONE = "Prefabs/GameEntities/Enemies/MissileDrone";
        public const string LASER_DRONE = "Prefabs/GameEntities/Enemies/LaserDrone";
        public const string RAMMER_TRIGGER = "Prefabs/GameEntities/Triggers/RammerTrigger";
        public const string BOSS_TRIGGER = "Prefabs/GameEntities/Triggers/BossTrigger";
        public const string BOSS_ROBOT_TRIGGER = "Prefabs/GameEntities/Triggers/BossRobotTrigger";
        public const string HELI_TRIGGER = "Prefabs/GameEntities/Triggers/HeliTrigger";
        public const string PLANE_TRIGGER = "Prefabs/GameEntities/Triggers/PlaneTrigger";
        public const string MORTAR = "Prefabs/GameEntities/Enemies/MortarCoordinator";
        public const string SKY_BOMB_BLAST = "Prefabs/GameEntities/Enemies/SkyBombBlast";
        public const string PLANE = "Prefabs/GameEntities/Enemies/Bosses/Boss_PlaneSeeker_1";
        public const string ONSLAUGHT = "Prefabs/GameEntities/Enemies/Bosses/Onslaught";
        public const string DRONE_MISSILE = "Prefabs/Projectiles/DroneMissile";
        private const string DRONE_LASER = "Prefabs/Projectiles/DroneLaser";
        private const string MORTAR_SHOT = "Prefabs/Enemies/MortarShot";
        private const string MORTAR_CRATER = "Prefabs/Enemies/MortarCrater";
        private const int HELI_TRIGGER_HASH = 2;

        private static Segment s_HeliEntry;
        private static Segment s_BossRoad;
        private static Segment s_PlaneEntry;
        private static Segment s_MortarFight;

        /// <summary>
        /// The scene's parts that the enemies and the bosses work with: the game over that a boss's defeat reaches, and
        /// the helicopters' banner with the icons' capture (ModeObjects).
        /// </summary>
        private static void Enemies(PlayerScene scene)
        {
            PlayerScene.SetField(scene.Root.GetComponentInChildren<GameModeController>(true), "m_GameOverController", scene.Root.GetComponentInChildren<GameOverController>(true));
            InGameRenderTexture portraits = scene.IconCapture;
            PlayerScene.SetField(scene.Root.GetComponentInChildren<GameModeHelicopterState>(true), "m_InfoPanel", HeliBanner(scene, portraits));

        }

        /// <summary>
        /// The enemies' and the bosses' prefabs of the resources bundle: the chase's rammers, coordinator, drones and
        /// their shots, and the segments' zones; the bosses, which the loading list loads for the run's boss (the
        /// Chopper's and Megatron's helicopters, the Seeker plane, and the tanks of Onslaught and Megatron that the mortar
        /// wears) with their health bar, death sequence, the plane's warning line and sky bombs, the mortar's shots and craters.
        /// </summary>
        public static void EnemyBundle(PlayerScene scene)
        {
            GameObject prefabs = scene.PrefabRoot;
            Bundle(prefabs, EnemyBuilders.RammerPrefab(scene, "RammerOffroad", RammerCoordinator.eRammerType.OFFROAD));
            Bundle(prefabs, EnemyBuilders.RammerPrefab(scene, "RammerBreakdown", RammerCoordinator.eRammerType.BREAKDOWN));
            RunScene.EntityPrefab<RammerCoordinator>(COORDINATOR, c => EnemyBuilders.Coordinator(c));
            RunScene.EntityPrefab<Drone>(MISSILE_DRONE, d => EnemyBuilders.Drone(d, prefabs, DRONE_MISSILE));
            RunScene.EntityPrefab<Drone>(LASER_DRONE, d => EnemyBuilders.Drone(d, prefabs, DRONE_LASER));
            Bundle(prefabs, PlayerScene.ProjectilePrefab<DroneMissile>(prefabs, DRONE_MISSILE));
            Bundle(prefabs, EnemyBuilders.LaserPrefab<DroneLaserComponent>(prefabs, DRONE_LASER));
            RunScene.EntityPrefab<GameEntityRammerTrigger>(RAMMER_TRIGGER, t => Zone(t, new Vector2(12f, 1f)));
            Bundle(prefabs, RunScene.ParticlePrefab(prefabs, "LoopingSparks"));

            RunScene.EntityPrefab<GameEntityTrigger>(BOSS_TRIGGER, trigger => BossZone(trigger, false));
            RunScene.EntityPrefab<GameEntityTrigger>(BOSS_ROBOT_TRIGGER, trigger => BossZone(trigger, true));
            RunScene.EntityPrefab<GameEntityTriggerable>(HELI_TRIGGER, heli =>
            {
                HeliTriggerable intro = Intro<HeliTriggerable>(heli);
                PlayerScene.SetField(intro, "m_HelicopterShadowSprite", EnemyBuilders.Sprite(intro.gameObject, "Shadow", EnemyBuilders.Atlas(prefabs, "ShadowAtlas",
                    "Chopper_CopterShadow", "Vortex_CopterShadow", "BlastOffShadow", "SlipstreamShadow", "SoundwaveShadow")));
                PlayerScene.SetField(intro, "m_RotorSprite", new GameObject("Rotor"));
            });
            RunScene.EntityPrefab<GameEntityTriggerable>(PLANE_TRIGGER, plane =>
            {
                PlayerScene.SetField(Intro<PlaneTriggerable>(plane), "m_Renderer", PlayerScene.Add<Transform>(plane.gameObject, "Shadow"));
                PlayerScene.SetField(plane, "m_ExtraResourcesToLoad", new List<LoadingManager.LoadingElement>
                {
                    new LoadingManager.LoadingElement(SKY_BOMB_BLAST, LoadingManager.eAssetType.GameEntity),
                });
            });
            RunScene.EntityPrefab<MortarCoordinator>(MORTAR, coordinator => Mortar(scene, coordinator));
            Bundle(prefabs, EnemyBuilders.HealthBarPrefab(prefabs));
            Bundle(prefabs, EnemyBuilders.DeathSequence(prefabs, 2).gameObject);
            Bundle(prefabs, RunScene.ParticlePrefab(prefabs, "SmokeTrail"));
            Bundle(prefabs, EnemyBuilders.PlaneWarningPrefab(prefabs));
            Bundle(prefabs, SkyBomb(prefabs));
            RunScene.EntityPrefab<GameEntityExplodable>(SKY_BOMB_BLAST, blast =>
            {
                Collider<CircleCollider2D>(blast).radius = 1.5f;
                PlayerScene.SetField(blast, "m_HealthComponent", blast.gameObject.AddComponent<TelraTia.BBDrift.GameScene.Health.HealthComponent>());
            });
            // The mortar's shot and crater, which its coordinator looks for in what it loads (among active objects): awake, far off the road.
            foreach (Component asset in new Component[] { EnemyBuilders.MortarShotPrefab(prefabs), EnemyBuilders.CraterPrefab(prefabs) })
            {
                asset.transform.SetParent(null);
                asset.transform.position = new Vector3(0f, -100000f, 0f);
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, asset.name, asset.gameObject);
            }
            Bundle(scene.PrefabRoot, EnemyBuilders.FlyingBoss<HeliEntity>(scene, scene.PrefabRoot.transform, RunScene.CHOPPER, true, EnemyBuilders.HELI_CLIPS, HeliPatterns()).gameObject);
            // Megatron's helicopter, with the onboarding's overrides and scripted patterns for the first loop's fight.
            HeliEntity megatron = EnemyBuilders.FlyingBoss<HeliEntity>(scene, scene.PrefabRoot.transform, RunScene.MEGATRON_HELI, true, EnemyBuilders.HELI_CLIPS, HeliPatterns());
            megatron.gameObject.AddComponent<BossFTUXOverride>();
            Bundle(scene.PrefabRoot, megatron.gameObject);
            HelicopterScriptedPattern ftuxPatterns = ScriptableObject.CreateInstance<HelicopterScriptedPattern>();
            ftuxPatterns.m_Patterns.Add(new FlyingBossEntity.sPattern { ID = "FTUXMegatron", Sequences = new List<FlyingBossEntity.sHeliSequence> { Hover(2) } });
            StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "FTUXMegatron", ftuxPatterns);
            PlaneEntity plane = EnemyBuilders.FlyingBoss<PlaneEntity>(scene, scene.PrefabRoot.transform, PLANE, false, EnemyBuilders.PLANE_CLIPS, new List<FlyingBossEntity.sPattern>
            {
                new FlyingBossEntity.sPattern { ID = "Robot", Sequences = new List<FlyingBossEntity.sHeliSequence> { Hover(3) } },
            });
            var dive = new PlaneEntity.sCharge { m_Type = PlaneEntity.eChargeType.NORMAL, m_From = new Vector2(0.2f, 1f), m_To = new Vector2(0.8f, 0f), m_WarningDuration = 0.5f, m_ChargeDuration = 1f };
            BombPattern bombs = ScriptableObject.CreateInstance<BombPattern>();
            bombs.m_Positions = new List<Vector2> { new Vector2(0.2f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(0.8f, 0.5f) };
            var bombingRun = new PlaneEntity.sCharge { m_Type = PlaneEntity.eChargeType.NORMAL, m_From = new Vector2(0f, 0.5f), m_To = new Vector2(1f, 0.5f), m_ChargeDuration = 1f };
            EnemyBuilders.Plane(plane, new List<PlaneEntity.sChargePattern>
            {
                new PlaneEntity.sChargePattern { ID = "Dive", m_Charges = new List<PlaneEntity.sCharge> { dive } },
            }, new List<PlaneEntity.sBombimgPattern>
            {
                new PlaneEntity.sBombimgPattern { ID = "Carpet", m_Charges = new List<PlaneEntity.sChargeBombCombo> { new PlaneEntity.sChargeBombCombo { Movement = bombingRun, BombPattern = bombs } } },
            });
            Bundle(scene.PrefabRoot, plane.gameObject);
            Bundle(scene.PrefabRoot, EnemyBuilders.MortarVisual(scene, scene.PrefabRoot, System.IO.Path.GetFileName(ONSLAUGHT)).gameObject);
            Bundle(scene.PrefabRoot, EnemyBuilders.MortarVisual(scene, scene.PrefabRoot, System.IO.Path.GetFileName(RunScene.MEGATRON_TANK)).gameObject);
        }

        /// <summary>The enemies' and the bosses' prefabs that the loading list loads into the pools.</summary>
        private static IEnumerable<string> EnemyPrefabs()
        {
            return new[] { EnemyBuilders.HEALTH_BAR, GameModeEnemyState.DEATH_SEQUENCE_PATH, EnemyBuilders.PLANE_WARNING, EnemyBuilders.SKY_BOMB, EnemyBuilders.SPARKS, EnemyBuilders.SMOKE, DRONE_MISSILE, DRONE_LASER };
        }

        /// <summary>
        /// The bosses' game modes under the game-mode context, each with the boss banner and the rain: the Chopper's
        /// helicopter, Onslaught's mortar (its fight on an empty road), the Seeker's plane, and Megatron's phases.
        /// </summary>
        private static void BossModes(GameObject context)
        {
            InGameInfoPanel banner = context.transform.root.GetComponentInChildren<InGameInfoPanel>(true);
            TelraTia.BBDrift.VFX.RainController rain = Prefabs.Fill(PlayerScene.Add<TelraTia.BBDrift.VFX.RainController>(context, "Rain"));
            var modes = new GameModeBossState[]
            {
                RunScene.State<GameModeHelicopterState>(context, eGameModeStateId.HELICOPTER_STATE),
                RunScene.State<GameModeMortarState>(context, eGameModeStateId.MORTAR_STATE),
                RunScene.State<GameModePlaneState>(context, eGameModeStateId.PLANE_STATE),
                RunScene.State<GameModeMultiTypeBossState>(context, eGameModeStateId.MULTI_TYPE_BOSS_STATE),
            };
            foreach (GameModeBossState mode in modes)
            {
                PlayerScene.SetField(mode, "m_InfoPanel", banner);
                PlayerScene.SetField(mode, "m_BossIntroLocalizedKey", LocalizationUtilities.BOSS_INCOMING);
                PlayerScene.SetField(mode, "m_RainController", rain);
            }
            PlayerScene.SetField(modes[1], "m_EmptySegments", new List<Segment> { s_BossRoad });
            PlayerScene.SetField(modes[3], "m_HeliSpawnSegment", s_HeliEntry);
            PlayerScene.SetField(modes[3], "m_MortarSpawnSegment", s_MortarFight);
            PlayerScene.SetField(modes[3], "m_PlaneSpawnSegment", s_PlaneEntry);
            PlayerScene.SetField(modes[3], "m_MainSegment", s_BossRoad);
        }

        /// <summary>
        /// The chase's segments: a squad of rammers with a drone firing missiles down its lane; another squad with a
        /// drone's laser and a zone that makes a rammer stop.
        /// </summary>
        private static IEnumerable<string> EnemySegments()
        {
            var squad = RunScene.Segment("Chase_Squad", eGameModeStateId.CHASE_STATE, eBiomeId.DIRT, 4,
                Entity(COORDINATOR, 0f, 20f), Entity(MISSILE_DRONE, 2.5f, 40f));
            var lasers = RunScene.Segment("Chase_Lasers", eGameModeStateId.CHASE_STATE, eBiomeId.DIRT, 4,
                Entity(COORDINATOR, 0f, 20f), Entity(LASER_DRONE, -2.5f, 40f), Entity(RAMMER_TRIGGER, 0f, 55f));
            lasers.m_GameEntities[2].m_BoolData.Add("PAUSE", true);
            return new[] { "Segments/" + squad.name, "Segments/" + lasers.name };
        }

        /// <summary>
        /// The bosses' segments of the loading list: for each boss, the segment whose zone brings it in (the banner, and
        /// the boss's own intro), and the road of the fight.
        /// </summary>
        private static IEnumerable<string> BossSegments()
        {
            s_HeliEntry = BossSegment("Heli_Entry", eGameModeStateId.HELICOPTER_STATE, eBiomeId.DIRT, GameModeState.eTransitionState.ENTRY, HELI_TRIGGER);
            s_PlaneEntry = BossSegment("Plane_Entry", eGameModeStateId.PLANE_STATE, eBiomeId.CITY, GameModeState.eTransitionState.ENTRY, PLANE_TRIGGER);
            s_MortarFight = BossSegment("Mortar_Fight", eGameModeStateId.MORTAR_STATE, eBiomeId.DIRT, GameModeState.eTransitionState.MAIN, MORTAR);
            // The bosses' road: a Decepticon hex rises by the side of the road.
            s_BossRoad = RunScene.Segment("Boss_Road", eGameModeStateId.HELICOPTER_STATE, eBiomeId.DIRT, 2, Entity(HEX, -6f, 20f, "DecepticonHex"));
            var planeRoad = RunScene.Segment("Plane_Road", eGameModeStateId.PLANE_STATE, eBiomeId.CITY, 2);
            return new[] { s_HeliEntry, s_PlaneEntry, s_MortarFight, s_BossRoad, planeRoad }.Select(s => "Segments/" + s.name).ToList();
        }

        private static Segment BossSegment(string name, eGameModeStateId mode, eBiomeId biome, GameModeState.eTransitionState part, string boss)
        {
            GameEntityData trigger = Entity(mode.IsRobot() ? BOSS_ROBOT_TRIGGER : BOSS_TRIGGER, 0f, 10f);
            GameEntityData bossData = Entity(boss, 0f, 30f);
            bossData.m_HashCode = HELI_TRIGGER_HASH;
            trigger.m_IntData.Add(string.Format(GameEntityTrigger.LINKED_TRIGGERABLE_KEY, 0), HELI_TRIGGER_HASH);
            Segment segment = RunScene.Segment(name, mode, biome, 2, trigger, bossData);
            segment.m_TransitionType = part;
            return segment;
        }

        /// <summary>The zone that brings a boss in (its banner, its intro), turning the car into the robot where the fight is the robot's.</summary>
        private static void BossZone(GameEntityTrigger trigger, bool toRobot)
        {
            Zone(trigger, new Vector2(12f, 1f));
            PlayerScene.SetField(trigger, "m_HasStateChange", toRobot);
            PlayerScene.SetField(trigger, "m_StateToTriggerTo", CarContext.eCarStates.CAR_TO_ROBOT);
            PlayerScene.SetField(PlayerScene.Add<BossTriggerZone>(trigger.gameObject, "BossZone"), "m_ParentCollidableEntity", trigger);
        }

        /// <summary>The helicopters' boss banner: the in-game banner (which shows the robot mode's base too), with a rotor turning over the boss's portrait.</summary>
        private static BossIntroSequenceHeli HeliBanner(PlayerScene scene, InGameRenderTexture portraits)
        {
            // Active when the scene loads, as the in-game banner is: its own Awake hides it.
            BossIntroSequenceHeli banner = PlayerScene.Add<BossIntroSequenceHeli>(scene.InfoPanel.transform.parent.gameObject, "HeliBanner");
            var timeline = banner.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>();
            timeline.playOnAwake = false;
            PlayerScene.SetField(banner, "m_Timeline", timeline);
            PlayerScene.SetField(banner, "m_Sequence", PlayerScene.Timeline(1f));
            PlayerScene.SetField(banner, "m_Text", RunScene.Text(banner.gameObject, "Text"));
            PlayerScene.SetField(banner, "m_TextOutline", RunScene.Outline(banner.gameObject, "TextGlow"));
            PlayerScene.SetField(banner, "m_BossOutline", RunScene.Outline(banner.gameObject, "BossGlow"));
            PlayerScene.SetField(banner, "m_RobotSprite", PlayerScene.Add<MeshFilter>(banner.gameObject, "Portrait"));
            PlayerScene.SetField(banner, "m_PortraitCapture", portraits);
            banner.m_Rotor = PlayerScene.Add<Transform>(banner.gameObject, "Rotor");
            PlayerScene.SetField(banner, "m_BaseIncomingLocalizedKey", "BASE_INCOMING");
            PlayerScene.SetField(banner, "m_BaseDestroyedLocalizedKey", "BASE_DESTROYED");
            return banner;
        }

        /// <summary>The effects that a boss's intro sequence plays on its object: a shake, particles, a colour multiplier and a shader value.</summary>
        private static void IntroEffects(GameObject target)
        {
            var renderer = PlayerScene.Add<MeshRenderer>(target, "Flash");
            renderer.sharedMaterial = new Material(Shader.Find("AlriLix/Default"));
            target.AddComponent<TelraTia.BBDrift.Timeline.TimelineShake>();
            PlayerScene.SetField(target.AddComponent<TelraTia.BBDrift.Timeline.TimelineParticles>(), "m_ParticleSystem", PlayerScene.Add<ParticleSystem>(target, "Dust"));
            PlayerScene.SetField(target.AddComponent<TelraTia.BBDrift.Timeline.TimelineColorMultiplier>(), "m_Renderers", new Renderer[] { renderer });
            var shaderValue = target.AddComponent<TimelineShaderFloat>();
            PlayerScene.SetField(shaderValue, "m_MainRenderer", renderer);
            PlayerScene.SetField(shaderValue, "m_AdditionalRenderers", new Renderer[0]);
            PlayerScene.SetField(shaderValue, "m_ShaderProperty", "_Alpha");
        }

        /// <summary>A road-wide trigger zone of a segment.</summary>
        private static void Zone(GameEntityCollidable zone, Vector2 size)
        {
            Collider<BoxCollider2D>(zone).size = size;
        }

        /// <summary>A boss's intro: the triggerable of the entity, which plays its sequence and brings the boss in.</summary>
        private static T Intro<T>(GameEntityTriggerable entity) where T : TimelineTriggerable
        {
            T intro = PlayerScene.Add<T>(entity.gameObject, typeof(T).Name);
            var timeline = intro.gameObject.AddComponent<UnityEngine.Playables.PlayableDirector>();
            timeline.playOnAwake = false;
            timeline.extrapolationMode = UnityEngine.Playables.DirectorWrapMode.None;
            PlayerScene.SetField(intro, "m_Timeline", timeline);
            PlayerScene.SetField(intro, "m_Sequence", PlayerScene.Timeline(1f));
            PlayerScene.SetField(entity, "m_TriggerList", new List<Triggerable> { intro });
            IntroEffects(intro.gameObject);
            return intro;
        }

        /// <summary>The plane's sky bomb: its warning, its fall and its blast (an explodable of the pools).</summary>
        private static GameObject SkyBomb(GameObject prefabs)
        {
            GameObject bomb = PlayerScene.ProjectilePrefab<SkyProjectileComponent>(prefabs, EnemyBuilders.SKY_BOMB);
            SkyProjectileComponent projectile = bomb.GetComponent<SkyProjectileComponent>();
            PlayerScene.SetField(projectile, "m_ExplodableEntityPath", SKY_BOMB_BLAST);
            foreach (string part in new[] { "m_WarningVisuals", "m_FallingVisuals", "m_ImpactVisuals" })
            {
                PlayerScene.SetField(projectile, part, PlayerScene.Add<Transform>(bomb, part).gameObject);
            }
            PlayerScene.SetField(projectile, "m_BombExplosionSFX", new[] { AudioClip.Create("BombExplosion", 4410, 1, 44100, false) });
            PlayerScene.SetField(projectile, "m_WarningSprite", EnemyBuilders.Sprite(bomb, "Warning", EnemyBuilders.Atlas(prefabs, "BombAtlas", "Warning")));
            return bomb;
        }

        /// <summary>
        /// Onslaught's mortar, as its segment holds it: the tank that follows the player and its shots, its onboarding,
        /// its start behind the road and its intro sequence; its shots and craters are loaded with it.
        /// </summary>
        private static void Mortar(PlayerScene scene, MortarCoordinator coordinator)
        {
            GameObject root = coordinator.gameObject;
            var mortarObject = new GameObject("Mortar");
            mortarObject.transform.SetParent(root.transform);
            var body = mortarObject.AddComponent<Rigidbody2D>();
            var collider = mortarObject.AddComponent<BoxCollider2D>();
            collider.size = new Vector2(3f, 4f);
            collider.isTrigger = true;
            var health = mortarObject.AddComponent<TelraTia.BBDrift.GameScene.Health.HealthComponent>();
            var flash = mortarObject.AddComponent<EnemyFlashOnDamaged>();
            PlayerScene.SetField(flash, "m_HealthComponent", health);
            EnemyMortar mortar = mortarObject.AddComponent<EnemyMortar>();
            MortarShotController shots = EnemyBuilders.MortarShots(mortarObject, scene.Shifter.ShiftedTransform);
            PlayerScene.SetField(mortar, "m_RigidBody", body);
            PlayerScene.SetField(mortar, "m_Collider", collider);
            PlayerScene.SetField(mortar, "m_HealthComponent", health);
            PlayerScene.SetField(mortar, "m_DamageFlash", flash);
            PlayerScene.SetField(mortar, "m_ShotController", shots);
            PlayerScene.SetField(mortar, "m_FollowDistance", 8f);
            // Its missiles and laser are the enemies' own (the drones'), fired up the road at the car; they pass through the tank that fires them.
            PlayerScene.SetField(shots, "m_MissileFiringData", new BaseFiringComponent.FiringData(DRONE_MISSILE));
            PlayerScene.SetField(shots, "m_LaserFiringData", new BaseFiringComponent.FiringData(DRONE_LASER));
            foreach (FiringComponent gun in shots.GetComponentsInChildren<FiringComponent>(true))
            {
                PlayerScene.SetField(gun, "m_CollidersToIgnoreCollisionsWith", new List<Collider2D> { collider });
            }

            // The fight outlives its segment.
            PlayerScene.SetField(coordinator, "m_DoNotUnloadWithSegment", true);
            PlayerScene.SetField(coordinator, "m_OnboardingController", EnemyBuilders.MortarOnboarding(root));
            Transform start = PlayerScene.Add<Transform>(root, "Start");
            start.localPosition = new Vector3(0f, -40f, 0f);
            PlayerScene.SetField(coordinator, "m_StartAnchor", start);
            PlayerScene.SetField(coordinator, "m_Mortar", mortar);
            PlayerScene.SetField(coordinator, "m_ShotController", shots);
            UnityEngine.Playables.PlayableDirector intro = RunScene.Director(root, "Intro");
            intro.extrapolationMode = UnityEngine.Playables.DirectorWrapMode.None;
            PlayerScene.SetField(coordinator, "m_Timeline", intro);
            IntroEffects(intro.gameObject);
            PlayerScene.SetField(coordinator, "m_Sequence", PlayerScene.Timeline(1f));
            PlayerScene.SetField(coordinator, "m_ExtraResourcesToLoad", new List<LoadingManager.LoadingElement>
            {
                new LoadingManager.LoadingElement(MORTAR_SHOT, LoadingManager.eAssetType.GameObject),
                new LoadingManager.LoadingElement(MORTAR_CRATER, LoadingManager.eAssetType.GameObject),
            });
        }

        /// <summary>
        /// The Chopper's patterns, in turn: after a tell, it flies to the left lane of the top row, firing an aimed shot
        /// on the way; then it flies over the road's right lane, drops a laser boost there (the car's weapon against it)
        /// and hovers there while the laser lasts.
        /// </summary>
        private static List<FlyingBossEntity.sPattern> HeliPatterns()
        {
            var strafe = new FlyingBossEntity.sHeliSequence
            {
                ID = "Lane0", Duration = 1f, ShowTellBefore = true, MovementType = HeliMovementController.eMovementType.GoToLane,
                Lane = 0, Height = 0, NumberOfBurst = 1, FiringStartDelay = 0.2f, FiringEndBuffer = 0.2f,
                Shot = new FlyingBossEntity.sShot { AttackType = HeliFiringComponent.eAttackType.SingleShot, IsAimed = true, ProjectileSpeedMod = 1f },
            };
            var patterns = new List<FlyingBossEntity.sPattern> { new FlyingBossEntity.sPattern { ID = "Strafe", Sequences = new List<FlyingBossEntity.sHeliSequence> { strafe } } };
            var drop = new FlyingBossEntity.sHeliSequence
            {
                ID = "Right", Duration = 1f, MovementType = HeliMovementController.eMovementType.GoToLane, Lane = 5, Height = 0, Shot = new FlyingBossEntity.sShot(),
            };
            var hold = new FlyingBossEntity.sHeliSequence
            {
                ID = "Hold", Duration = 4f, MovementType = HeliMovementController.eMovementType.GoToLane, Lane = 5, Height = 0, NumberOfBurst = 1,
                Shot = new FlyingBossEntity.sShot { AttackType = HeliFiringComponent.eAttackType.PickUp, Pickup = CarUtilities.ePickup.LASER_PICKUP },
            };
            patterns.Add(new FlyingBossEntity.sPattern { ID = "Drop", Sequences = new List<FlyingBossEntity.sHeliSequence> { drop, hold } });
            return patterns;
        }

        private static FlyingBossEntity.sHeliSequence Hover(int lane)
        {
            return new FlyingBossEntity.sHeliSequence { ID = "Hover", Duration = 1f, MovementType = HeliMovementController.eMovementType.GoToLane, Lane = lane, Height = 1, Shot = new FlyingBossEntity.sShot() };
        }

        private static void Bundle(GameObject prefabs, GameObject prefab)
        {
            prefab.transform.SetParent(prefabs.transform);
            StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, prefab.name, prefab);
        }
    }
}
