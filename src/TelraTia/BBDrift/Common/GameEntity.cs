using System;
using System.Collections.Generic;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Score;
using TelraTia.SeededRandom;
using UnityEngine;
using Random = TelraTia.SeededRandom.Random;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// The base of every pooled, seeded, data-driven object of a road segment. A segment spawns it with its
    /// <see cref="GameEntityData"/>, seeds it and initialises it with the segment's colorizer; it then reads its
    /// attributes, tells its data loaders, links to the other entities of its segment, and resets when it goes back
    /// to the pools.
    /// </summary>
    public abstract class GameEntity : MonoBehaviour, ISeed
    {
        #region Constants

        public const string ROAD_POOL_KEY_EXPLOSION = "Particles/Explosion";
        protected const string DEBUDGE_GAME_ENTITY_TAG = "GAME_ENTITY";

        #endregion

        #region Serialized

        /// <summary>
        /// The entity's pool name: the path of its prefab.
        /// </summary>
        [SerializeField]
        protected string m_ID;

        /// <summary>
        /// The entity's data, as saved in its segment.
        /// </summary>
        [SerializeField]
        protected GameEntityData m_Data = new GameEntityData();

        /// <summary>
        /// Keeps the entity when its segment is unloaded.
        /// </summary>
        [SerializeField]
        protected bool m_DoNotUnloadWithSegment;

        /// <summary>
        /// Assets the entity loads with it (the loading manager hands them over in <see cref="LoadResources"/>).
        /// </summary>
        [SerializeField]
        protected List<LoadingManager.LoadingElement> m_ExtraResourcesToLoad = new List<LoadingManager.LoadingElement>();

        /// <summary>
        /// Entities that belong to this one and are initialised by it.
        /// </summary>
        [SerializeField]
        protected List<GameEntity> m_ChildEntities = new List<GameEntity>();

        /// <summary>
        /// The renderers whose materials the segment's colorizer recolours.
        /// </summary>
        [SerializeField]
        protected List<Renderer> m_ColorizeRenderers = new List<Renderer>();

        [SerializeField]
        protected ParticleSystem m_BakedInParticles;

        /// <summary>
        /// The pooled particles played where the entity is destroyed.
        /// </summary>
        [SerializeField]
        protected string m_OnDestroyedPooledParticles;

        /// <summary>
        /// Drops hard currency without asking the hard currency spawn rules.
        /// </summary>
        [SerializeField]
        protected bool m_ForceHardCurrencySpawn;

        /// <summary>
        /// The outline the entity's shadow is cut from.
        /// </summary>
        [SerializeField]
        protected Vector3[] m_EdgeVertices;

        #endregion

        #region Variables

        public Action m_OnInitialized;
        public Action m_OnRemoved;

        protected bool m_IsInitialized;
        protected Random m_Random;
        protected ColorizeableRenderers m_Colorizeables;
        protected List<GameEntity> m_EntityDependencies = new List<GameEntity>();
        protected Dictionary<string, UnityEngine.Object> m_LoadedResources = new Dictionary<string, UnityEngine.Object>();

        private PlayerCar m_PlayerCar;
        private RoadObjectPool m_RoadObjectPool;

        #endregion

        #region Properties

        public virtual string ID
        {
            get { return m_ID; }
        }

        public GameEntityData Data
        {
            get { return m_Data; }
            set { m_Data = value; }
        }

        /// <summary>
        /// The entity's attributes (damage, health, score...) for its attribute id, read when it is initialised.
        /// </summary>
        public EntityAttributesConfiguration.EntityAttributesData AttributeData { get; private set; }

        public bool IsInitialized
        {
            get { return m_IsInitialized; }
        }

        public virtual bool DoNoUnloadWithSegment
        {
            get { return m_DoNotUnloadWithSegment; }
        }

        public Random Random
        {
            get { return m_Random; }
        }

        public ColorizeController Colorizer { get; private set; }

        public List<LoadingManager.LoadingElement> ExtraResourcesToLoad
        {
            get { return m_ExtraResourcesToLoad; }
        }

        public PlayerCar PlayerCar
        {
            get
            {
                if (m_PlayerCar == null && !InGameServiceLocator.IsInstanceNull)
                {
                    m_PlayerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
                }
                return m_PlayerCar;
            }
        }

        public RoadObjectPool RoadObjectPool
        {
            get
            {
                if (m_RoadObjectPool == null && !InGameServiceLocator.IsInstanceNull)
                {
                    m_RoadObjectPool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();
                }
                return m_RoadObjectPool;
            }
        }

        #endregion

        #region Lifecycle

        protected virtual void Awake()
        {
            m_Colorizeables = new ColorizeableRenderers(m_ColorizeRenderers);

            if (m_ExtraResourcesToLoad.Count > 0)
            {
                SingletonComponent<LoadingManager>.Instance.LoadGameEntityRequiredAssets(this);
            }
        }

        protected virtual void OnDestroy()
        {
        }

        /// <summary>
        /// Initialises the spawned entity with its segment's colorizer: reads its attributes, recolours its renderers,
        /// then runs <see cref="InternalInit"/> and tells <see cref="m_OnInitialized"/>.
        /// </summary>
        public virtual void Initialize(ColorizeController colorizer, eGameModeStateId segmentState = null)
        {
            Colorizer = colorizer;
            AttributeData = EntityAttributesDataManager.Instance.GetObjectAttribute(m_Data != null ? m_Data.m_AttributeID : null);

            if (Colorizer != null && m_Colorizeables.Count > 0)
            {
                m_Colorizeables.UpdateMaterials();
                Colorizer.AddColorizeMaterials(m_Colorizeables.Materials);
            }

            InternalInit();
            m_IsInitialized = true;

            if (m_OnInitialized != null)
            {
                m_OnInitialized();
            }
        }

        /// <summary>
        /// The entity's own set-up on each spawn.
        /// </summary>
        protected virtual void InternalInit()
        {
        }

        /// <summary>
        /// Resets the entity before it goes back to the pools.
        /// </summary>
        public virtual void OnRemoved()
        {
            m_IsInitialized = false;
            m_EntityDependencies.Clear();

            if (m_OnRemoved != null)
            {
                m_OnRemoved();
            }
        }

        /// <summary>
        /// Called once every entity of the segment is spawned; an entity links here to the ones its data names.
        /// </summary>
        public virtual void OnDependenciesSpawned(List<GameEntity> entities)
        {
            m_EntityDependencies.Clear();
        }

        #endregion

        #region Data

        /// <summary>
        /// Hands the entity's data to the data loaders on it and its children.
        /// </summary>
        public virtual void LoadEntityData()
        {
            IGameEntityDataLoader[] loaders = GetComponentsInChildren<IGameEntityDataLoader>(true);
            for (int i = 0; i < loaders.Length; i++)
            {
                loaders[i].OnDataLoaded(m_Data);
            }
        }

        /// <summary>
        /// Records the entity in its data: its pool name, its identity (what linked entities refer to) and its
        /// transform.
        /// </summary>
        public virtual void SaveEntityData()
        {
            m_Data.m_ID = ID;
            m_Data.m_HashCode = GetHashCode();
            m_Data.transform = transform;
        }

        /// <summary>
        /// Puts the loaded atlas textures back on the materials of the entity's atlas references.
        /// </summary>
        public virtual void LoadTextureReferences()
        {
            AtlasReference[] references = GetComponentsInChildren<AtlasReference>(true);
            for (int i = 0; i < references.Length; i++)
            {
                references[i].LoadTextureReferences();
            }
        }

        /// <summary>
        /// Takes the extra resources the loading manager loaded for the entity.
        /// </summary>
        public void LoadResources(Dictionary<string, UnityEngine.Object> resources)
        {
            m_LoadedResources = resources;
        }

        #endregion

        #region Random

        public void SeedRandom(Random random)
        {
            m_Random = random.GetRandomInstance(this);
        }

        public int GetSeedOffset()
        {
            return 0;
        }

        #endregion

        #region Spawning and effects

        /// <summary>
        /// Spawns a pooled pickup at the position (the entity's by default); it is left to the pickup controller,
        /// which unloads it once it is off screen.
        /// </summary>
        public Pickup SpawnPickup(CarUtilities.ePickup pickupType, Vector3? position = null)
        {
            Pickup pickup = RoadObjectPool.GetPickup(CarUtilities.GetPickupPath(pickupType));
            if (pickup == null)
            {
                return null;
            }

            PickupController pickupController = InGameServiceLocator.Instance.GetService<PickupController>();
            pickup.transform.parent = pickupController.transform;
            pickup.transform.position = position ?? transform.position;
            pickupController.NotInSegmentPickups.Add(pickup);

            if (m_Random != null)
            {
                pickup.SeedRandom(m_Random);
            }
            pickup.Initialize(Colorizer);

            return pickup;
        }

        /// <summary>
        /// Scores an action on the entity, at the position (the entity's by default), with the entity's score modifier.
        /// </summary>
        protected void DispatchScoreEvent(ScoreController.eScoreType scoreType, Vector3? position = null)
        {
            GameEventDispatcher.DispatchEvent(new ScoreEvent(scoreType, AttributeData.ScoreModifier, position ?? transform.position, ID));
        }

        /// <summary>
        /// Builds the entity's shadow from an outline: a pooled mesh under the entity, filled as a fan.
        /// </summary>
        protected virtual GameObject GenerateShadow(Vector3[] edgeVertices)
        {
            GameObject shadow = RoadObjectPool.GetRegularMesh();
            shadow.transform.parent = transform;
            shadow.transform.localPosition = Vector3.zero;
            shadow.transform.localEulerAngles = Vector3.zero;
            shadow.transform.localScale = Vector3.one;

            int[] triangles = new int[Mathf.Max(0, edgeVertices.Length - 2) * 3];
            for (int i = 0; i < edgeVertices.Length - 2; i++)
            {
                triangles[i * 3] = 0;
                triangles[i * 3 + 1] = i + 1;
                triangles[i * 3 + 2] = i + 2;
            }

            Mesh mesh = shadow.GetComponent<MeshFilter>().mesh;
            mesh.Clear();
            mesh.vertices = edgeVertices;
            mesh.triangles = triangles;

            return shadow;
        }

        #endregion
    }

    /// <summary>
    /// The renderers of an entity whose materials a colorizer recolours.
    /// </summary>
    public class ColorizeableRenderers
    {
        private readonly List<Renderer> m_Renderers;
        private readonly List<Material> m_Materials = new List<Material>();

        public ColorizeableRenderers(List<Renderer> renderers)
        {
            m_Renderers = new List<Renderer>(renderers);
        }

        public int Count
        {
            get { return m_Renderers.Count; }
        }

        /// <summary>
        /// The materials of the renderers, as of the last <see cref="UpdateMaterials"/>.
        /// </summary>
        public List<Material> Materials
        {
            get { return m_Materials; }
        }

        public void AddRenderer(Renderer renderer)
        {
            if (!m_Renderers.Contains(renderer))
            {
                m_Renderers.Add(renderer);
            }
        }

        public void RemoveRenderer(Renderer renderer)
        {
            m_Renderers.Remove(renderer);
        }

        public void UpdateMaterials()
        {
            m_Materials.Clear();
            for (int i = 0; i < m_Renderers.Count; i++)
            {
                if (m_Renderers[i] != null)
                {
                    m_Materials.Add(m_Renderers[i].material);
                }
            }
        }
    }
}
