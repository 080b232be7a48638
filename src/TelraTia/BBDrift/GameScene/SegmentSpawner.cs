using System;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameModes;
using TelraTia.SeededRandom;
using UnityEngine;
using Random = TelraTia.SeededRandom.Random;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Lays the run's segments end to end ahead of the player: each comes from the current game mode's segments
    /// (picked with the seeded random), is built from the pools as its data describes (its tiling, such as the road's
    /// edges, going on from the segment before), and is announced; the segments the player has left behind are taken
    /// apart again.
    /// </summary>
    public class SegmentSpawner : MonoBehaviour, ISeed
    {
        /// <summary>
        /// A segment on the road: what was spawned, where, and with which entities.
        /// </summary>
        public class SpawnedSegment
        {
            public Segment Segment;
            public GameObject SegmentObject;
            public List<GameEntity> Entities;
            public float StartPosition;

            public string Name
            {
                get { return Segment.name; }
            }

            public float EndPosition
            {
                get { return StartPosition + Segment.Length; }
            }
        }

        #region Constants

        /// <summary>
        /// How far ahead of the player the road is filled with segments.
        /// </summary>
        private const float SPAWN_AHEAD_DISTANCE = 150f;

        /// <summary>
        /// How far behind the player a segment's end must be before it is removed.
        /// </summary>
        private const float REMOVE_BEHIND_DISTANCE = 50f;

        #endregion

        #region Fields

        private Random m_Random;
        private RoadObjectPool m_Pool;
        private GameModeContext m_GameModeContext;
        private WorldShifter m_WorldShifter;
        private PlayerCar m_PlayerCar;
        private readonly List<SpawnedSegment> m_SpawnedSegments = new List<SpawnedSegment>();
        private float m_NextSegmentPosition;
        private bool m_IsInitialized;

        /// <summary>
        /// Where the tiling of each tiling key laid last ends: the same tiling of the next segment goes on from there.
        /// </summary>
        private readonly Dictionary<string, float> m_TilingEnds = new Dictionary<string, float>();

        #endregion

        #region Events

        /// <summary>
        /// Raised for each segment placed: its length in segment units, its data and the object that holds it.
        /// </summary>
        public event Action<int, Segment, GameObject> SegmentSpawned;

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts laying segments from the spawner's position.
        /// </summary>
        public void Initalize()
        {
            InGameServiceLocator services = InGameServiceLocator.Instance;
            m_Pool = services.GetService<RoadObjectPool>();
            m_GameModeContext = services.GetService<GameModeContext>();
            m_WorldShifter = services.GetService<WorldShifter>();
            m_PlayerCar = services.GetService<PlayerCar>();

            m_WorldShifter.OnWorldShifted += OnWorldShifted;

            m_NextSegmentPosition = transform.position.y;
            m_IsInitialized = true;
        }

        /// <summary>
        /// The segment under the player, or null between runs of segments.
        /// </summary>
        public SpawnedSegment GetPlayersActiveSegment()
        {
            float playerPosition = m_PlayerCar.transform.position.y;

            return m_SpawnedSegments.Find(x => x.StartPosition <= playerPosition && playerPosition < x.EndPosition);
        }

        /// <summary>
        /// Takes away the obstacles the camera sees (so that a revived player is not hit at once).
        /// </summary>
        public void ClearOnScreenObstacles()
        {
            Camera camera = CameraManager.Instance.MainCamera;
            float bottom = camera.transform.position.y - camera.orthographicSize;
            float top = camera.transform.position.y + camera.orthographicSize;

            for (int i = 0; i < m_SpawnedSegments.Count; ++i)
            {
                List<GameEntity> entities = m_SpawnedSegments[i].Entities;

                for (int j = entities.Count - 1; j >= 0; --j)
                {
                    GameEntityCollidable collidable = entities[j] as GameEntityCollidable;
                    float position = entities[j].transform.position.y;

                    if (collidable != null && collidable.ColliderType() == CollisionMediator.eColliderType.OBSTACLE &&
                        bottom <= position && position <= top)
                    {
                        RemoveEntity(entities[j]);
                        entities.RemoveAt(j);
                    }
                }
            }
        }

        #endregion

        #region ISeed

        public void SeedRandom(Random random)
        {
            m_Random = random.GetRandomInstance(this);
        }

        public int GetSeedOffset()
        {
            return 0;
        }

        #endregion

        #region MonoBehaviour

        private void Update()
        {
            if (!m_IsInitialized)
            {
                return;
            }

            float playerPosition = m_PlayerCar.transform.position.y;

            while (m_NextSegmentPosition < playerPosition + SPAWN_AHEAD_DISTANCE && SpawnNextSegment())
            {
            }

            RemoveSegmentsBehind(playerPosition);
        }

        private void OnDestroy()
        {
            if (m_WorldShifter != null)
            {
                m_WorldShifter.OnWorldShifted -= OnWorldShifted;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Places one of the current game mode's segments at the end of the road; false when the mode offers none.
        /// </summary>
        private bool SpawnNextSegment()
        {
            GameModeState state = m_GameModeContext.CurrentGameModeState;
            if (state == null)
            {
                return false;
            }

            List<Segment> segments = state.GetActiveSegments();
            if (segments == null || segments.Count == 0)
            {
                return false;
            }

            Segment segment = segments[m_Random.Range(0, segments.Count)];
            if (segment == null)
            {
                return false;
            }

            GameObject segmentObject = m_Pool.GetRootGameObject();
            segmentObject.name = segment.name;
            segmentObject.transform.parent = m_WorldShifter.ShiftedTransform;
            segmentObject.transform.position = new Vector3(0f, m_NextSegmentPosition, 0f);
            segmentObject.SetActive(true);

            List<GameEntity> entities = SpawnEntities(segment, segmentObject.transform);

            SpawnedSegment spawned = new SpawnedSegment();
            spawned.Segment = segment;
            spawned.SegmentObject = segmentObject;
            spawned.Entities = entities;
            spawned.StartPosition = m_NextSegmentPosition;
            m_SpawnedSegments.Add(spawned);

            m_NextSegmentPosition += segment.Length;

            if (SegmentSpawned != null)
            {
                SegmentSpawned(segment.m_UnitLengthCount, segment, segmentObject);
            }

            SegmentSpawnEvent spawnEvent = new SegmentSpawnEvent();
            spawnEvent.Length = segment.m_UnitLengthCount;
            spawnEvent.SegmentObject = segmentObject;
            GameEventDispatcher.DispatchEvent(spawnEvent);

            state.OnGameEntitiesSpawned(entities);

            return true;
        }

        /// <summary>
        /// Takes the segment's entities from the pools, places them as their data says, gives them their data and
        /// seed, initialises them with the game mode's colorizer, then lets them link to each other.
        /// </summary>
        private List<GameEntity> SpawnEntities(Segment segment, Transform parent)
        {
            List<GameEntity> entities = new List<GameEntity>();
            eGameModeStateId segmentState = (eGameModeStateId)segment.m_Type;

            for (int i = 0; i < segment.m_GameEntities.Count; ++i)
            {
                GameEntityData data = segment.m_GameEntities[i];
                GameEntity entity = m_Pool.GetEntity(data.m_ID);
                if (entity == null)
                {
                    continue;
                }

                entity.transform.parent = parent;
                data.transform.SetTransform(entity.transform);
                entity.Data = data;
                entity.LoadEntityData();
                entity.LoadTextureReferences();
                entity.SeedRandom(m_Random);
                entity.Initialize(m_GameModeContext.Colorizer, segmentState);

                entities.Add(entity);
            }

            for (int i = 0; i < entities.Count; ++i)
            {
                entities[i].OnDependenciesSpawned(entities);
                ContinueTiling(entities[i] as GameEntityTilingUV);
            }

            return entities;
        }

        /// <summary>
        /// Starts each tiling of the entity where the same tiling of the segments before ends, so that it runs on.
        /// </summary>
        private void ContinueTiling(GameEntityTilingUV tiling)
        {
            if (tiling == null)
            {
                return;
            }

            for (int i = 0; i < tiling.m_UV_Key.Count; ++i)
            {
                string key = tiling.GetUVKey(i);
                float start;
                m_TilingEnds.TryGetValue(key, out start);
                tiling.SetUVs(start, i);
                m_TilingEnds[key] = tiling.GetEndUVs(i);
            }
        }

        private void RemoveSegmentsBehind(float playerPosition)
        {
            for (int i = m_SpawnedSegments.Count - 1; i >= 0; --i)
            {
                SpawnedSegment spawned = m_SpawnedSegments[i];

                if (spawned.EndPosition + REMOVE_BEHIND_DISTANCE < playerPosition)
                {
                    for (int j = 0; j < spawned.Entities.Count; ++j)
                    {
                        if (spawned.Entities[j].DoNoUnloadWithSegment)
                        {
                            // Still busy (a running boost, a chasing enemy): it stays in the world without its segment.
                            spawned.Entities[j].transform.parent = m_WorldShifter.ShiftedTransform;
                        }
                        else
                        {
                            RemoveEntity(spawned.Entities[j]);
                        }
                    }

                    m_Pool.ReleaseRootGameobject(spawned.SegmentObject);
                    m_SpawnedSegments.RemoveAt(i);
                }
            }
        }

        private void RemoveEntity(GameEntity entity)
        {
            entity.OnRemoved();
            m_Pool.ReleaseEntity(entity.ID, entity);
        }

        private void OnWorldShifted(Vector3 distance)
        {
            m_NextSegmentPosition += distance.y;

            for (int i = 0; i < m_SpawnedSegments.Count; ++i)
            {
                m_SpawnedSegments[i].StartPosition += distance.y;
            }
        }

        #endregion
    }
}
