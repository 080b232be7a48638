using System;
using System.Collections.Generic;
using System.Linq;
using BBDrift.Scenes;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using UnityEngine;
using Xunit;
using Random = TelraTia.SeededRandom.Random;

namespace BBDrift.Tests
{
    /// <summary>
    /// Jobs 2, 3 and 36: the road streamed around the camera, segments picked from the loaded library and placed
    /// ahead of the player, a run's assets loaded into the pools.
    /// Pending: these compile once RoadObjectPool, LoadingManager, GameEntity, Segment and GameModeState are in the
    /// build (they wait for GameModeContext, GameModeChaseState, ElectricityDamageEffect, ConfigLoader.EnemyConfig and
    /// .SegmentConfig, MissionDataManager); rename to .cs then.
    /// </summary>
    public class StreamJobTests : GameTest
    {
        private const string BUNDLE = "bumblebee_resources.unity3d";
        private const string CONE = "Prefabs/GameEntities/Cone";
        private const string CHOPPER = "Prefabs/GameEntities/Enemies/Bosses/Boss_Chopper";
        private const string BARRIER = "Prefabs/GameEntities/Barrier";

        public StreamJobTests()
        {
            // The game scene seeds the root random before anything loads.
            TelraTia.SeededRandom.Root.Initialize(1);
        }

        #region Scene and prefabs

        /// <summary>The scene's object pool (host/Scenes), woken as the game scene's execution order does.</summary>
        private static RoadObjectPool BuildRoadObjectPool()
        {
            RoadObjectPool pool = PlayerScene.RoadObjectPool(new GameObject("GameScene"));
            pool.OnAwake();
            return pool;
        }

        /// <summary>A main camera as the road sees it (host/Scenes), framing 30 units each way.</summary>
        private static Camera BuildCamera()
        {
            Camera camera = GameContent.RoadCamera(new GameObject("MainCamera").AddComponent<Camera>());
            camera.orthographic = true;
            camera.orthographicSize = 30f;
            return camera;
        }

        /// <summary>A segment asset as the segment editor saves it: its mode, biome, difficulty window and entities.</summary>
        private static Segment BuildSegment(string name, MinMaxInt difficulty, params string[] entityIds)
        {
            Segment segment = ScriptableObject.CreateInstance<Segment>();
            segment.name = name;
            segment.m_Type = eGameModeStateId.DODGING_STATE.Value;
            segment.m_Biome = eBiomeId.CITY;
            segment.m_TransitionType = GameModeState.eTransitionState.MAIN;
            segment.m_Difficulty = difficulty;
            segment.m_UnitLengthCount = 2;
            segment.m_RequiredUnlockedBoost = new List<CarUtilities.ePickup>();
            segment.m_GameEntities = entityIds.Select((id, i) => new GameEntityData
            {
                m_ID = id,
                transform = new TransformData { localPosition = new Vector3(0f, i * 5f, 0f), localScale = Vector3.one },
            }).ToList();
            return segment;
        }

        /// <summary>An entity prefab in the resources bundle, as the loading manager finds it.</summary>
        private static GameObject RegisterEntityPrefab<T>(string path) where T : GameEntity
        {
            var prefab = new GameObject(System.IO.Path.GetFileName(path));
            prefab.SetActive(false);
            SetField(prefab.AddComponent<T>(), "m_ID", path);
            StandIn.RegisterBundleAsset(BUNDLE, System.IO.Path.GetFileName(path), prefab);
            return prefab;
        }

        /// <summary>
        /// The scene's loading manager with the shipped loading list and the test's segments in it, for a player past the
        /// onboarding (whose first loop loads Megatron instead of the first boss).
        /// </summary>
        private static LoadingManager BuildLoadingManager(Action<LoadingList> addSegments)
        {
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            LoadingList list = ScriptableObject.CreateInstance<LoadingList>();
            JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("ScriptableObjects/LoadingList").text, list);
            addSegments(list);

            var managerObject = new GameObject("LoadingManager");
            managerObject.SetActive(false);
            LoadingManager manager = managerObject.AddComponent<LoadingManager>();
            SetField(manager, "m_LoadingList", list);
            manager.PriorityList = new List<LoadingManager.eAssetType>
            {
                LoadingManager.eAssetType.Segment, LoadingManager.eAssetType.Material, LoadingManager.eAssetType.GameObject
            };
            managerObject.SetActive(true);
            return manager;
        }

        #endregion

        [Fact]
        public void ARunsRoadIsBuiltAheadOfThePlayerAndTakenApartBehindWithItsEdges()
        {
            // A run from the start, the finger held right of the start's walls.
            Assert.Equal(0, Program.Main(new[] { "--action", "GO_TO_GAME_SCENE", "--steer", "0.95", "--seconds", "32", "--save", m_DataPath }));

            RoadPieceGenerator generator = UnityEngine.Object.FindObjectOfType<RoadPieceGenerator>();
            float distance = generator.transform.InverseTransformPoint(InGameServiceLocator.Instance.GetService<PlayerCar>().transform.position).y;
            float seen = generator.transform.InverseTransformPoint(CameraManager.Instance.MainCamera.transform.position).y;
            RoadPiece[] pieces = generator.GetComponentsInChildren<RoadPiece>().OrderBy(p => p.StartDistance).ToArray();
            Assert.True(distance > 300f);

            // Built as far as the segments laid ahead of the player, taken apart 300 units behind it.
            Assert.True(generator.TotalRoadLength >= distance + 100f);
            Assert.True(pieces[0].StartDistance > 0f);
            Assert.All(pieces, p => Assert.True(p.StartDistance + p.Path.Length >= distance - 300f));

            // The piece the camera sees is drawn (road texture, lines, edges) with its walls; the last, far ahead, is not.
            RoadPiece current = pieces.First(p => p.StartDistance + p.Path.Length > seen);
            Assert.NotNull(current.GetComponentInChildren<SkinnedMeshRenderer>());
            Assert.Equal(2, current.GetComponentsInChildren<EdgeCollider2D>().Count(c => c.name == "Wall"));
            Assert.Null(pieces.Last().GetComponentInChildren<SkinnedMeshRenderer>());

            // The edge texture runs on from one piece to the next.
            Vector2[] previousUVs = current.PreviousPiece.transform.Find("RightEdge").GetComponent<MeshFilter>().mesh.uv;
            Vector2[] currentUVs = current.transform.Find("RightEdge").GetComponent<MeshFilter>().mesh.uv;
            Assert.Equal(previousUVs[previousUVs.Length - 1].y, currentUVs[0].y, 4);
            Assert.True(currentUVs[currentUVs.Length - 1].y > currentUVs[0].y);

            // So does the tiling of the segments' road edges, each segment's on from the one before.
            GameEntityTilingUV[] edges = UnityEngine.Object.FindObjectsOfType<GameEntityTilingUV>()
                .Where(e => e.IsInitialized && e.transform.localPosition.x > 0f).OrderBy(e => e.transform.position.y).ToArray();
            Assert.True(edges.Length > 2);
            for (int i = 1; i < edges.Length; i++)
            {
                Assert.Equal(edges[i - 1].GetEndUVs(0) + edges[i].PathLength, edges[i].GetEndUVs(0), 3);
            }
        }

        [Fact]
        public void PieceBoundsSpanTheRoadWidth()
        {
            RoadConfig config = ScriptableObject.CreateInstance<RoadConfig>();
            config.Load();
            RoadPieceGenerator generator = GameContent.RoadPieceGenerator(BuildRoadObjectPool(), new GameObject("World"));
            // Without its edges, a piece's bounds are the road's own.
            SetField(generator, "m_EdgeMaterial", null);
            generator.Initialize(new Random(3), config, BuildCamera());

            var lanes = new RoadPiece.sLaneDirections(2, 2);
            generator.GenerateStaightSection(100f, lanes, lanes, lanes);

            RoadPiece piece = generator.GetComponentInChildren<RoadPiece>();
            Assert.Equal(4 * config.LaneWidth, piece.Bounds.size.x, 3);
            Assert.Equal(100f, piece.Bounds.size.y, 3);
        }

        [Fact]
        public void LoadingWorksThroughTheListOverFramesThenFillsAndReusesThePools()
        {
            GameObject cone = RegisterEntityPrefab<GameEntityTriggerable>(CONE);
            RegisterEntityPrefab<GameEntityTriggerable>(CHOPPER);
            // Two segments of cones, one listed twice, and a boss segment listed twice (a two-phase boss of one type).
            StandIn.RegisterResource("Segments/Cones", BuildSegment("Cones", new MinMaxInt(1, 10), Enumerable.Repeat(CONE, 12).ToArray()));
            StandIn.RegisterResource("Segments/MoreCones", BuildSegment("MoreCones", new MinMaxInt(1, 10), Enumerable.Repeat(CONE, 3).ToArray()));
            StandIn.RegisterResource("Segments/Heli", BuildSegment("Heli", new MinMaxInt(1, 10), CONE));

            RoadObjectPool pool = BuildRoadObjectPool();
            LoadingManager manager = BuildLoadingManager(list =>
            {
                list.segments.AddRange(new[] { "Assets/Resources/Segments/Cones.asset", "Segments/MoreCones", "Segments/Cones" });
                list.heliSegments.AddRange(new[] { "Segments/Heli", "Segments/Heli" });
            });
            var fillerObject = new GameObject("ObjectPoolFiller");
            fillerObject.SetActive(false);
            SetField(fillerObject.AddComponent<ObjectPoolFiller>(), "m_Pools", pool);
            fillerObject.SetActive(true);

            int done = 0;
            manager.OnLoadingDone += () => done++;
            manager.Load();
            Assert.False(manager.FinishedLoading);

            // 12 + 3 + 1 entity requests and the boss: more than one frame's share.
            StandIn.Step();
            Assert.False(manager.FinishedLoading);
            Assert.True(StandIn.StepUntil(() => manager.FinishedLoading, 5));
            StandIn.Step(3);
            Assert.Equal(1, done);

            Assert.Equal(new[] { "Cones", "Heli", "MoreCones" }, manager.GetSegmentLibrary().Select(s => s.name).OrderBy(n => n));
            Assert.Same(cone, manager.GetAsset(CONE));

            // The cone pool holds as many cones as the busiest segment needs, and gives them back out.
            var cones = Enumerable.Range(0, 12).Select(i => pool.GetEntity(CONE)).ToList();
            Assert.Equal(12, cones.Distinct().Count());
            Assert.All(cones, c => Assert.NotSame(cone, c.gameObject));
            pool.ReleaseEntity(CONE, cones[4]);
            Assert.Same(cones[4], pool.GetEntity(CONE));
            Assert.NotNull(pool.GetGameObject(CHOPPER));
        }

        /// <summary>Loads a run with three dodging segments for the current difficulty and one for the next, then draws from the dodging bag.</summary>
        private List<string> DrawDodgingSegments(int seed, int count)
        {
            StandIn.Reset(m_DataPath);
            RestartSingletons();
            TelraTia.SeededRandom.Root.Initialize(seed);
            RegisterEntityPrefab<GameEntityTriggerable>(CONE);
            RegisterEntityPrefab<GameEntityTriggerable>(CHOPPER);
            foreach (string name in new[] { "A", "B", "C" })
            {
                StandIn.RegisterResource("Segments/" + name, BuildSegment(name, new MinMaxInt(1, 3), CONE));
            }
            StandIn.RegisterResource("Segments/Harder", BuildSegment("Harder", new MinMaxInt(2, 3), CONE));
            LoadingManager manager = BuildLoadingManager(list => list.segments.AddRange(new[] { "Segments/A", "Segments/B", "Segments/C", "Segments/Harder" }));

            manager.Load();
            Assert.True(StandIn.StepUntil(() => manager.FinishedLoading, 5));

            return Enumerable.Range(0, count)
                .Select(i => SegmentDataManager.Instance.GetSegment(eGameModeStateId.DODGING_STATE, eBiomeId.CITY, GameModeState.eTransitionState.MAIN).name)
                .ToList();
        }

        [Fact]
        public void SegmentsAreDrawnFromASeededBagOfTheCurrentDifficulty()
        {
            List<string> drawn = DrawDodgingSegments(5, 12);

            // Each segment of difficulty 1 once before any comes back; the next difficulty's segment is loaded but not drawn.
            Assert.Equal(new[] { "A", "B", "C" }, drawn.Take(3).OrderBy(n => n));
            Assert.DoesNotContain("Harder", drawn);
            // The emptied bag is refilled, reshuffled, without the segment just shown.
            for (int i = 1; i < drawn.Count; i++)
            {
                Assert.NotEqual(drawn[i - 1], drawn[i]);
            }

            Assert.Equal(drawn, DrawDodgingSegments(5, 12));
        }

        /// <summary>A game mode that offers the dodging bag's next segment, as the dodging mode does in its main phase.</summary>
        private class DodgingBagState : GameModeState
        {
            public readonly List<GameEntity> Spawned = new List<GameEntity>();

            public override float RemainingDistanceInUnits { get { return 100f; } }

            protected override bool IsMainConditionComplete() { return false; }

            public override List<Segment> GetActiveSegments()
            {
                return new List<Segment> { SegmentDataManager.Instance.GetSegment(eGameModeStateId.DODGING_STATE, eBiomeId.CITY, eTransitionState.MAIN) };
            }

            public override void OnGameEntitiesSpawned(List<GameEntity> spawnedEntities) { Spawned.AddRange(spawnedEntities); }
        }

        [Fact]
        public void SegmentsArePlacedAheadOfThePlayerAndTakenApartBehind()
        {
            RegisterEntityPrefab<GameEntityTriggerable>(CONE);
            RegisterEntityPrefab<GameEntityTriggerable>(CHOPPER);
            RegisterEntityPrefab<GameEntityCollidable>(BARRIER);
            foreach (string name in new[] { "A", "B" })
            {
                StandIn.RegisterResource("Segments/" + name, BuildSegment(name, new MinMaxInt(1, 3), CONE, BARRIER));
            }
            RoadObjectPool pool = BuildRoadObjectPool();
            LoadingManager manager = BuildLoadingManager(list => list.segments.AddRange(new[] { "Segments/A", "Segments/B" }));
            var fillerObject = new GameObject("ObjectPoolFiller");
            fillerObject.SetActive(false);
            SetField(fillerObject.AddComponent<ObjectPoolFiller>(), "m_Pools", pool);
            fillerObject.SetActive(true);
            manager.Load();
            Assert.True(StandIn.StepUntil(() => manager.FinishedLoading, 5));

            // The game scene: the shifted world with the player in it, the game modes, the spawner and the services.
            var world = new GameObject("World");
            // The player is only followed here: its own behaviour stays asleep.
            var player = new GameObject("Player");
            player.SetActive(false);
            PlayerCar playerCar = player.AddComponent<PlayerCar>();
            player.transform.SetParent(world.transform);
            var sceneObject = new GameObject("GameScene");
            sceneObject.SetActive(false);
            var shifter = sceneObject.AddComponent<WorldShifter>();
            SetField(shifter, "m_ShiftedTransform", world.transform);
            SetField(shifter, "m_Target", player.transform);
            var contextObject = new GameObject("GameModeContext");
            contextObject.SetActive(false);
            var context = contextObject.AddComponent<GameModeContext>();
            var stateObject = new GameObject("Dodging");
            stateObject.transform.SetParent(contextObject.transform);
            var state = stateObject.AddComponent<DodgingBagState>();
            state.m_GameModeStateId = eGameModeStateId.DODGING_STATE.Value;
            var spawner = new GameObject("SegmentSpawner").AddComponent<SegmentSpawner>();
            var physics = new GameObject("Physics").AddComponent<TelraTia.BBDrift.ExecutionOrder.PhysicsUpdateController>();
            SetField(sceneObject.AddComponent<InGameServiceLocator>(), "m_Services", new MonoBehaviour[] { pool, shifter, context, playerCar, spawner, physics });
            sceneObject.SetActive(true);
            contextObject.SetActive(true);
            context.SetCurrentState(eGameModeStateId.DODGING_STATE, eBiomeId.CITY, eBiomeId.CITY);

            var spawned = new List<GameObject>();
            spawner.SegmentSpawned += (length, segment, segmentObject) => spawned.Add(segmentObject);
            var events = new List<SegmentSpawnEvent>();
            GameEventDispatcher.AddEventHandler<SegmentSpawnEvent>(events.Add);
            spawner.SeedRandom(new Random(9));
            spawner.Initalize();
            StandIn.Step();

            // 150 units ahead of the player: three 50-unit segments end to end, their entities placed by their data.
            Assert.Equal(new[] { 0f, 50f, 100f }, spawned.Select(s => s.transform.position.y));
            Assert.All(spawned, s => Assert.Same(world.transform, s.transform.parent));
            Assert.Equal(new[] { 2, 2, 2 }, events.Select(e => e.Length));
            Assert.Equal(6, state.Spawned.Count);
            Assert.Equal(new Vector3(0f, 5f, 0f), state.Spawned[1].transform.position);
            Assert.All(state.Spawned, e => Assert.True(e.IsInitialized));
            Assert.Equal(spawned[0].name, spawner.GetPlayersActiveSegment().Name);

            // 120 units on: the road is filled to 270 and the first segment, 70 behind, is back in the pools.
            player.transform.position = new Vector3(0f, 120f, 0f);
            StandIn.Step();
            Assert.Equal(6, spawned.Count);
            Assert.False(state.Spawned[0].IsInitialized);
            Assert.False(state.Spawned[0].gameObject.activeInHierarchy);
            Assert.Equal(spawned[2].name, spawner.GetPlayersActiveSegment().Name);

            // After a world shift the next segments still join the last one.
            player.transform.position = new Vector3(0f, 510f, 0f);
            StandIn.Step(2);
            Assert.True(player.transform.position.y < 10f);
            Assert.Equal(50f, spawned[spawned.Count - 1].transform.position.y - spawned[spawned.Count - 2].transform.position.y, 3);

            // On a revive the obstacles the camera sees are taken away; the rest stays.
            Camera camera = BuildCamera();
            camera.tag = "MainCamera";
            camera.transform.position = new Vector3(0f, player.transform.position.y, -10f);
            List<GameEntity> live = state.Spawned.Where(e => e.gameObject.activeInHierarchy).ToList();
            List<GameEntity> seen = live.Where(e => e is GameEntityCollidable && Mathf.Abs(e.transform.position.y - camera.transform.position.y) <= 30f).ToList();
            spawner.ClearOnScreenObstacles();
            Assert.NotEmpty(seen);
            Assert.All(seen, e => Assert.False(e.gameObject.activeInHierarchy));
            Assert.All(live.Except(seen), e => Assert.True(e.gameObject.activeInHierarchy));
        }
    }
}
