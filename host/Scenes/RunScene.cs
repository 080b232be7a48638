// The game scene of a run: the player's scene with the run's game modes, segment spawner, pause and loading, and
// the frames of the physics the engine would step. The start plays it, and the tests build it.
using System;
using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Score;
using TelraTia.BBDrift.TextUtilities;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace BBDrift.Scenes
{
    /// <summary>
    /// The game scene of a run: the player's scene (<see cref="PlayerScene"/>) with the run's game modes, segment
    /// spawner, pause and loading, built as the game scene holds them.
    /// </summary>
    public class RunScene
    {
        public const string CHOPPER = "Prefabs/GameEntities/Enemies/Bosses/Boss_Chopper";
        public const string MEGATRON_HELI = "Prefabs/GameEntities/Enemies/Bosses/Boss_AttackHeli_Megatron";
        public const string MEGATRON_TANK = "Prefabs/GameEntities/Enemies/Bosses/Boss_Tank_Megatron";

        public readonly PlayerScene Scene;
        public GameModeController Controller;
        public GameModeContext Modes;
        public SegmentSpawner Spawner;
        public PauseController Pause;
        public LoadingManager Loading;
        private bool m_IsFingerDown;
        private float m_FingerX;

        /// <summary>Whether the run's finger is on the screen.</summary>
        public bool IsFingerDown { get { return m_IsFingerDown; } set { m_IsFingerDown = value; } }

        /// <summary>A segment asset as the segment editor saves it, registered where the loading list finds it.</summary>
        public static Segment Segment(string name, eGameModeStateId mode, eBiomeId biome, int units, params GameEntityData[] entities)
        {
            Segment segment = ScriptableObject.CreateInstance<Segment>();
            segment.name = name;
            segment.m_Type = mode.Value;
            segment.m_Biome = biome;
            segment.m_TransitionType = GameModeState.eTransitionState.MAIN;
            segment.m_Difficulty = new MinMaxInt(1, 10);
            segment.m_UnitLengthCount = units;
            segment.m_RequiredUnlockedBoost = new List<CarUtilities.ePickup>();
            segment.m_GameEntities = entities.ToList();
            StandIn.RegisterResource("Segments/" + name, segment);
            return segment;
        }

        /// <summary>An entity prefab of the resources bundle, as the loading manager and the pools find it.</summary>
        public static T EntityPrefab<T>(string path, Action<T> build = null) where T : GameEntity
        {
            var prefab = new GameObject(System.IO.Path.GetFileName(path));
            prefab.SetActive(false);
            T entity = prefab.AddComponent<T>();
            PlayerScene.SetField(entity, "m_ID", path);
            if (build != null)
            {
                build(entity);
            }
            StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, System.IO.Path.GetFileName(path), prefab);
            return entity;
        }

        public static T State<T>(GameObject context, eGameModeStateId id) where T : GameModeState
        {
            T state = PlayerScene.Add<T>(context, id.Value);
            state.m_GameModeStateId = id.Value;
            return state;
        }

        /// <summary>
        /// Builds the run inactive: the modes of <paramref name="states"/> under the game-mode context, and the
        /// loading list with the given segments (boss segments of the helicopter in <paramref name="heliSegments"/>)
        /// and prefabs.
        /// </summary>
        public RunScene(Action<GameObject> states, IEnumerable<string> segments, IEnumerable<string> heliSegments = null, Action<PlayerScene> extra = null,
            IEnumerable<string> prefabs = null)
        {
            LoadingList list = ScriptableObject.CreateInstance<LoadingList>();
            JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("ScriptableObjects/LoadingList").text, list);
            list.segments.AddRange(segments);
            // The bosses' segments, each in the list of its boss's kind.
            foreach (string path in heliSegments ?? new string[0])
            {
                string mode = Resources.Load<Segment>(path).m_Type;
                (mode == eGameModeStateId.MORTAR_STATE ? list.mortarSegments : mode == eGameModeStateId.PLANE_STATE ? list.planeSegments : list.heliSegments).Add(path);
            }
            list.prefabs.AddRange(prefabs ?? new string[0]);

            Scene = new PlayerScene(scene =>
            {
                // The enemies' and the bosses' prefabs (the loading loads the run's boss: in the onboarding's first loop, Megatron's).
                GameContent.EnemyBundle(scene);
                var loadingObject = new GameObject("LoadingManager");
                loadingObject.SetActive(false);
                Loading = loadingObject.AddComponent<LoadingManager>();
                PlayerScene.SetField(Loading, "m_LoadingList", list);
                Loading.PriorityList = new List<LoadingManager.eAssetType>
                {
                    LoadingManager.eAssetType.Segment, LoadingManager.eAssetType.Material, LoadingManager.eAssetType.GameObject
                };
                loadingObject.SetActive(true);

                PlayerScene.Add<SwrveComponent>(scene.Root, "Swrve");
                BuildInfoPanel(scene.InfoPanel);
                BossPanelHandler bossPanel = scene.Root.GetComponentInChildren<BossPanelHandler>(true);
                PlayerScene.SetField(bossPanel, "m_BossScoreReachedPlayable", Director(bossPanel.gameObject, "ScoreReached"));
                PlayerScene.SetField(bossPanel, "m_BossScoreReachedExitPlayable", Director(bossPanel.gameObject, "ScoreReachedExit"));

                var contextObject = new GameObject("GameModes");
                contextObject.transform.SetParent(scene.Root.transform);
                Modes = contextObject.AddComponent<GameModeContext>();
                PlayerScene.SetField(Modes, "m_Colorizer", contextObject.AddComponent<ColorizeController>());
                states(contextObject);

                Spawner = PlayerScene.Add<SegmentSpawner>(scene.Root, "SegmentSpawner");
                Pause = PlayerScene.Add<PauseController>(scene.Root, "Pause");
                var dodgeOverlay = PlayerScene.Add<ColorDodgeTransitioner>(scene.Root, "ColorDodge");
                var overlay = dodgeOverlay.gameObject.AddComponent<MeshRenderer>();
                overlay.sharedMaterial = new Material(Shader.Find("ColorDodge"));
                PlayerScene.SetField(dodgeOverlay, "m_Renderer", overlay);
                Controller = PlayerScene.Add<GameModeController>(scene.Root, "GameModeController");
                PlayerScene.SetField(Controller, "m_Context", Modes);
                PlayerScene.SetField(Controller, "m_SegmentSpawner", Spawner);

                scene.AddService(Modes, false);
                scene.AddService(Spawner, false);
                scene.AddService(Pause, false);
                scene.AddService(dodgeOverlay, false);
                scene.AddService(Controller, false);

                if (extra != null)
                {
                    extra(scene);
                }
            });
        }

        /// <summary>The in-game banner: a timeline, its texts and their glows, and the icon capture.</summary>
        private static void BuildInfoPanel(InGameInfoPanel panel)
        {
            var timeline = panel.gameObject.AddComponent<PlayableDirector>();
            timeline.playOnAwake = false;
            PlayerScene.SetField(panel, "m_Timeline", timeline);
            PlayerScene.SetField(panel, "m_Sequence", PlayerScene.Timeline(1f));
            PlayerScene.SetField(panel, "m_Text", Text(panel.gameObject, "Text"));
            PlayerScene.SetField(panel, "m_TextOutline", Outline(panel.gameObject, "TextGlow"));
            PlayerScene.SetField(panel, "m_BossOutline", Outline(panel.gameObject, "BossGlow"));
            PlayerScene.SetField(panel, "m_RobotSprite", PlayerScene.Add<MeshFilter>(panel.gameObject, "Portrait"));
            panel.gameObject.SetActive(true);
        }

        public static PlayableDirector Director(GameObject parent, string name)
        {
            PlayableDirector director = PlayerScene.Add<PlayableDirector>(parent, name);
            director.playOnAwake = false;
            director.playableAsset = PlayerScene.Timeline(1f);
            return director;
        }

        public static TextMeshProBoundedText Text(GameObject parent, string name)
        {
            TextMeshPro text = PlayerScene.Add<TextMeshPro>(parent, name);
            TextMeshProBoundedText bounded = text.gameObject.AddComponent<TextMeshProBoundedText>();
            PlayerScene.SetField(bounded, "m_TextMeshPro", text);
            PlayerScene.SetField(bounded, "m_MaxWidth", 100f);
            return bounded;
        }

        public static TextOutline Outline(GameObject parent, string name)
        {
            TextOutline outline = PlayerScene.Add<TextOutline>(parent, name);
            PlayerScene.SetField(outline, "m_Text", outline.gameObject.AddComponent<TextMeshPro>());
            MeshRenderer glow = outline.gameObject.AddComponent<MeshRenderer>();
            glow.sharedMaterial = new Material(Shader.Find("TextGlow"));
            PlayerScene.SetField(outline, "m_OutlineRenderer", glow);
            return outline;
        }

        /// <summary>A particle effect of the pools, as the resources bundle holds it.</summary>
        public static GameObject ParticlePrefab(GameObject parent, string name)
        {
            var prefab = new GameObject(name);
            prefab.transform.SetParent(parent.transform);
            prefab.AddComponent<ParticleSystem>();
            prefab.AddComponent<SelfCleaningParticleSystem>();
            return prefab;
        }

        /// <summary>
        /// A run left to the game scene's boot (GameScene), inactive until the root wakes: its modes are those of
        /// <paramref name="states"/> (by default its start alone), its road of <paramref name="segments"/> (and the
        /// bosses' <paramref name="heliSegments"/>), the pause shows the intro from loading, the pools are filled once
        /// loaded, and the game over takes the run's random.
        /// </summary>
        public static RunScene Boot(Action<PlayerScene> extra = null, string[] prefabs = null, Action<GameObject> states = null, IEnumerable<string> segments = null,
            IEnumerable<string> heliSegments = null)
        {
            return new RunScene(states ?? (context => State<GameModeStartingState>(context, eGameModeStateId.STARTING_STATE)), segments ?? new string[0], heliSegments, extra: scene =>
            {
                PauseController pause = scene.Root.GetComponentInChildren<PauseController>(true);
                PlayerScene.SetField(pause, "m_PauseMenu", Prefabs.PauseMenu(pause.gameObject));
                var gameOver = PlayerScene.Add<GameOverController>(scene.Root, "GameOver");
                PlayerScene.SetField(gameOver, "m_CurrencyUpdater", scene.Currencies);
                PlayerScene.SetField(gameOver, "m_DistanceTracker", PlayerScene.Add<DistanceTracker>(scene.Root, "Distance"));
                // The onboarding's end of a first loop's run: Megatron's fight and panel.
                GameOverFTUXHandler ftux = PlayerScene.Add<GameOverFTUXHandler>(scene.Root, "GameOverFTUX");
                PlayerScene.SetField(gameOver, "m_FTUXHandler", ftux);
                PlayerScene.SetField(ftux, "m_GameOverController", gameOver);
                scene.AddService(ftux, false);
                PlayerScene.SetField(PlayerScene.Add<ObjectPoolFiller>(scene.Root, "ObjectPoolFiller"), "m_Pools", scene.Pool);
                GameScene boot = PlayerScene.Add<GameScene>(scene.Root, "GameScene");
                PlayerScene.SetField(boot, "m_GameOverController", gameOver);
                PlayerScene.SetField(scene.Shake, "m_GameScene", boot);
                if (extra != null)
                {
                    extra(scene);
                }
            }, prefabs: prefabs);
        }

        /// <summary>
        /// A contact that begins in a physics step: Unity reports it to both colliders (on their own objects and on their
        /// bodies' objects); the frame's late physics update, where the mediator handles the pairs, comes after the steps.
        /// </summary>
        public void Collide(Collider2D a, Collider2D b)
        {
            Report(a, "OnCollisionEnter2D", new Collision2D(b, a));
            Report(b, "OnCollisionEnter2D", new Collision2D(a, b));
        }

        /// <summary>The same for two triggers.</summary>
        public void Touch(Collider2D a, Collider2D b)
        {
            Report(a, "OnTriggerEnter2D", b);
            Report(b, "OnTriggerEnter2D", a);
        }

        public static void Report(Collider2D collider, string message, object info)
        {
            collider.gameObject.SendMessage(message, info, SendMessageOptions.DontRequireReceiver);
            Rigidbody2D body = collider.attachedRigidbody;
            if (body != null && body.gameObject != collider.gameObject)
            {
                body.gameObject.SendMessage(message, info, SendMessageOptions.DontRequireReceiver);
            }
        }

        /// <summary>
        /// Steps the frames with the player's finger held low on the screen, where a thumb holds it (the robot stands above it), by default in the middle of the screen, or
        /// lifted (null), and a tap's finger, if given. Each frame does what the
        /// engine would: the physics moves the bodies by their velocities, and the camera brain keeps the camera
        /// mover at its framing height on screen (the transposer's screen Y counts from the top: 0.7 frames it at 30 % of the
        /// screen's height, the camera above it).
        /// </summary>
        public void Drive(int frames, float deltaTime = 0.05f, float? fingerX = 0.5f, Touch? tap = null)
        {
            for (int i = 0; i < frames; ++i)
            {
                if (fingerX != null || m_IsFingerDown)
                {
                    m_FingerX = fingerX ?? m_FingerX;
                    Scene.Hold(new Vector2(m_FingerX, 0.25f), fingerX == null ? TouchPhase.Ended : m_IsFingerDown ? TouchPhase.Moved : TouchPhase.Began, tap);
                }
                else
                {
                    StandIn.SetTouches(tap != null ? new[] { tap.Value } : new Touch[0]);
                }
                m_IsFingerDown = fingerX != null;
                foreach (Rigidbody2D body in UnityEngine.Object.FindObjectsOfType<Rigidbody2D>())
                {
                    body.transform.position += (Vector3)(body.velocity * deltaTime * Time.timeScale);
                }
                float screenY = Scene.Cameras.CurrentVirtualCamera.GetCinemachineComponent<Cinemachine.CinemachineFramingTransposer>().m_ScreenY;
                Vector3 mover = Scene.CameraMover.position;
                Scene.MainCamera.transform.position = new Vector3(mover.x, mover.y + (screenY - 0.5f) * 2f * Scene.MainCamera.orthographicSize, -10f);
                StandIn.Step(1, deltaTime);
            }
        }
    }
}
