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
    /// The road streamed around the camera, segments picked from the loaded library and placed
    /// ahead of the player, a run's assets loaded into the pools.
    /// </summary>
    public class StreamJobTests : GameTest
    {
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

        /// <summary>
        /// The game scene's run with its modes and segments (host/Scenes), of a player past the onboarding, its root random
        /// seeded, not yet loaded.
        /// </summary>
        private static RunScene ContentRun(int seed)
        {
            List<string> segments;
            return ContentRun(seed, out segments);
        }

        private static RunScene ContentRun(int seed, out List<string> segments)
        {
            TelraTia.SeededRandom.Root.Initialize(seed);
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            segments = GameContent.Segments().ToList();
            return new RunScene(GameContent.Modes, segments, extra: GameContent.ModeObjects);
        }

        #endregion

        [Fact]
        public void ARunsRoadIsBuiltAheadOfThePlayerAndTakenApartBehindWithItsEdges()
        {
            // A run from the start on a device past the onboarding, the finger held right of the start's walls.
            TelraTia.BBDrift.FTUX.FTUXManager.Instance.SkipFTUX();
            RestartSingletons();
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
            List<string> segments;
            RunScene run = ContentRun(1, out segments);
            run.Scene.Root.SetActive(true);
            RoadObjectPool pool = run.Scene.Pool;
            run.FillPoolsOnceLoaded();

            int done = 0;
            LoadingManager manager = run.Loading;
            manager.OnLoadingDone += () => done++;
            manager.Load();
            Assert.False(manager.FinishedLoading);

            // The segments' entity requests, the prefabs and the boss: more than one frame's share.
            StandIn.Step();
            Assert.False(manager.FinishedLoading);
            Assert.True(StandIn.StepUntil(() => manager.FinishedLoading, 100));
            StandIn.Step(3);
            Assert.Equal(1, done);

            Assert.Equal(segments.Select(path => path.Substring("Segments/".Length)).OrderBy(n => n), manager.GetSegmentLibrary().Select(s => s.name).OrderBy(n => n));
            Assert.Same(GameContent.Prefab(GameContent.CONE), manager.GetAsset(GameContent.CONE));

            // The cone pool holds as many cones as the busiest segment needs, and gives them back out.
            var cones = Enumerable.Range(0, 5).Select(i => pool.GetEntity(GameContent.CONE)).ToList();
            Assert.Equal(5, cones.Distinct().Count());
            Assert.All(cones, c => Assert.NotSame(GameContent.Prefab(GameContent.CONE), c.gameObject));
            pool.ReleaseEntity(GameContent.CONE, cones[4]);
            Assert.Same(cones[4], pool.GetEntity(GameContent.CONE));
            Assert.NotNull(pool.GetGameObject(RunScene.CHOPPER));
        }

        /// <summary>
        /// Loads the game scene's run, one of whose dodging segments in the city (and those named) is of the next
        /// difficulty for this case, then draws from the city's dodging bag.
        /// </summary>
        private List<string> DrawDodgingSegments(int seed, int count, params string[] nextDifficulty)
        {
            StandIn.Reset(m_DataPath);
            RestartSingletons();
            RunScene run = ContentRun(seed);
            foreach (string name in nextDifficulty.Append("Dodge_CITY_Turrets"))
            {
                Resources.Load<Segment>("Segments/" + name).m_Difficulty = new MinMaxInt(2, 3);
            }

            run.Loading.Load();
            Assert.True(StandIn.StepUntil(() => run.Loading.FinishedLoading, 100));

            return Enumerable.Range(0, count)
                .Select(i => SegmentDataManager.Instance.GetSegment(eGameModeStateId.DODGING_STATE, eBiomeId.CITY, GameModeState.eTransitionState.MAIN).name)
                .ToList();
        }

        [Fact]
        public void SegmentsAreDrawnFromASeededBagOfTheCurrentDifficulty()
        {
            List<string> drawn = DrawDodgingSegments(5, 12);

            // Each segment of difficulty 1 once before any comes back; the next difficulty's segment is loaded but not drawn.
            Assert.Equal(new[] { "Dodge_CITY_Barrels", "Dodge_CITY_Expandable", "Dodge_CITY_Slow", "Dodge_CITY_Walls" }, drawn.Take(4).OrderBy(n => n));
            Assert.DoesNotContain("Dodge_CITY_Turrets", drawn);
            // The emptied bag is refilled, reshuffled, without the segment just shown.
            for (int i = 1; i < drawn.Count; i++)
            {
                Assert.NotEqual(drawn[i - 1], drawn[i]);
            }

            Assert.Equal(drawn, DrawDodgingSegments(5, 12));
            // A bag of one segment gives it at each draw.
            Assert.Equal(Enumerable.Repeat("Dodge_CITY_Slow", 3), DrawDodgingSegments(5, 3, "Dodge_CITY_Barrels", "Dodge_CITY_Expandable", "Dodge_CITY_Walls",
                "Transition_CITY"));
        }

        [Fact]
        public void SegmentsArePlacedAheadOfThePlayerAndTakenApartBehind()
        {
            RunScene run = ContentRun(9);
            var spawned = new List<(GameObject Root, Segment Segment, float Y)>();
            run.Spawner.SegmentSpawned += (length, segment, segmentObject) => spawned.Add((segmentObject, segment, segmentObject.transform.position.y));
            var events = new List<SegmentSpawnEvent>();
            GameEventDispatcher.AddEventHandler<SegmentSpawnEvent>(events.Add);
            run.Start(9);
            run.FillPoolsOnceLoaded();
            Transform player = run.Scene.Car.transform;
            player.position = Vector3.zero;
            StandIn.Step();

            // 150 units ahead of the player: the start's three 50-unit segments end to end, their entities placed by their data.
            Assert.Equal(new[] { 0f, 50f, 100f }, spawned.Select(s => s.Y));
            Assert.All(spawned, s => Assert.Same(run.Scene.Shifter.ShiftedTransform, s.Root.transform.parent));
            Assert.Equal(new[] { 2, 2, 2 }, events.Select(e => e.Length));
            GameEntity[] entities = spawned[1].Root.GetComponentsInChildren<GameEntity>(true);
            Assert.Equal(spawned[1].Segment.m_GameEntities.Count, entities.Length);
            Assert.All(entities, e => Assert.True(e.IsInitialized));
            Assert.All(entities, e => Assert.Equal(new Vector2(0f, 50f) + (Vector2)e.Data.transform.localPosition, (Vector2)e.transform.position));
            Assert.Equal(spawned[0].Segment.name, run.Spawner.GetPlayersActiveSegment().Name);

            // 120 units on: the road is filled to 270 and the first segment, 70 behind, is back in the pools.
            GameEntity first = spawned[0].Root.GetComponentsInChildren<GameEntity>(true).First();
            player.position = new Vector3(0f, 120f, 0f);
            StandIn.Step();
            Assert.True(spawned.Last().Y + spawned.Last().Segment.Length >= 270f);
            Assert.False(first.IsInitialized);
            Assert.False(first.gameObject.activeInHierarchy);
            Assert.Equal(spawned[2].Segment.name, run.Spawner.GetPlayersActiveSegment().Name);

            // On a revive the obstacles the camera sees are taken away; the rest stays.
            Camera camera = run.Scene.MainCamera;
            camera.orthographicSize = 30f;
            camera.transform.position = new Vector3(0f, player.position.y, -10f);
            List<GameEntity> live = run.Scene.Shifter.ShiftedTransform.GetComponentsInChildren<GameEntity>().ToList();
            List<GameEntity> seen = live.Where(e => e is GameEntityCollidable collidable && collidable.ColliderType() == CollisionMediator.eColliderType.OBSTACLE
                && Mathf.Abs(e.transform.position.y - camera.transform.position.y) <= camera.orthographicSize).ToList();
            run.Spawner.ClearOnScreenObstacles();
            Assert.NotEmpty(seen);
            Assert.All(seen, e => Assert.False(e.gameObject.activeInHierarchy));
            Assert.All(live.Except(seen).Where(e => e.transform.parent != null && e.transform.parent.parent == run.Scene.Shifter.ShiftedTransform),
                e => Assert.True(e.gameObject.activeInHierarchy));

            // After a world shift the next segments still join the last one.
            int before = spawned.Count;
            player.position = new Vector3(0f, 510f, 0f);
            StandIn.Step(2);
            Assert.True(player.position.y < 10f);
            (GameObject Root, Segment Segment, float Y) previous = spawned[before - 1];
            Assert.True(spawned.Count > before);
            Assert.Equal(previous.Y - 510f + previous.Segment.Length, spawned[before].Y, 3);
        }
    }
}
