/*
 * Loads the assets a run needs, decides which track segments go into a shared segment library, and
 * keeps loaded objects in a dictionary keyed by formatted resource path. Load prepares the
 * difficulty range, the filtered segment lists with their config overrides, and the boss prefab
 * paths. It then either queues everything in priority order for Update to drain in chunks sized to
 * frame time, or requests everything at once. Each finished load passes through OnAssetLoaded,
 * which stores the object, files its path into a category list and requests a game entity's extra
 * resources. When no request is pending and the queue is empty, the loading flag is set and
 * OnLoadingDone fires once; GetAsset returns nothing before then.
 */
using System;
using TelraTia.BBDrift;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameModes;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// There is one instance, through SingletonComponent; its dictionaries and lists outlive a
    /// single call to Load, so data from earlier loads stays unless a method below removes it.
    /// </summary>
    public class LoadingManager : SingletonComponent<LoadingManager>
    {
        /// <summary>
        /// FormatPath strips these prefixes so that an editor asset path becomes a key relative to
        /// a resources root.
        /// </summary>
        public const string ASSET_RESOURCES_PATH = "Assets/Resources/";
        public const string BUNDLE_RESOURCES_PATH = "Assets/BundleSources/Bumblebee/Resources/";
        public const string BUNDLE_SOURCES_PATH = "Assets/BundleSources/" + AssetBundleHelper.BUMBLEBEE_RESOURCES_BUNDLE + "/";
        private const string DEBUG_LOADING_MANAGER_TAG = "LoadingManager";
        private const string NO_LOADED_RESOURCES_MSG_FORMAT = "Entity {0} has no required resources loaded.";
        /// <summary>
        /// Spacing segments get this value as both Min and Max of their difficulty, and they enter
        /// the library through forceLoad.
        /// </summary>
        private const int NEVER_SPAWN_DIFFICULTY = 999;

        /// <summary>
        /// These keys are matched with Contains against formatted paths, so any path holding the
        /// substring falls into that category; OnAssetLoaded tests them in a fixed order and the
        /// first match wins.
        /// </summary>
        private const string GAME_ENTITIES_KEY = "Prefabs/GameEntities";
        private const string PROJECTILE_KEY = "Prefabs/Projectiles";
        private const string PARTICLE_KEY = "Particles";
        private const string HEALTH_BAR_KEY = "Prefabs/HealthBars";
        private const string PICKUPS_KEY = "Prefabs/Pickups";
        private const string TURRET_VISUALS_KEY = "Prefabs/TurretVisuals";
        public const string ENEMY_CARS_KEY = "Prefabs/EnemyCars";

        private const string PARTICLE_FOLDER_PATH = "Particles/";
        private const string PARTICLE_TYPE_NAME_FORMAT = "{0}/{1}";

        /// <summary>
        /// Frame time in seconds (ten frames per second) above which Update shrinks the staggered
        /// chunk size.
        /// </summary>
        private const float TARGET_DELTATIME = 0.1f;

        /// <summary>
        /// Maps each boss visual subtype to its prefab path. Load rebuilds it from the loading
        /// list, and both boss loading methods index it, so a subtype missing here throws
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<BossDataManager.eBossSubType, string> m_BossPrefabPaths = new Dictionary<BossDataManager.eBossSubType, string>();

        /// <summary>
        /// One queued load: a raw, unformatted path plus the asset type that selects the generic
        /// LoadAsync overload when the element is dequeued.
        /// </summary>
        [Serializable]
        public struct LoadingElement
        {
            public string path;
            public eAssetType assetType;
            private Type m_Type;

            public LoadingElement(string p, eAssetType t)
            {
                path = p;
                assetType = t;

                // A struct constructor must assign every field, so the cached type is set to null
                // here, and type then falls back to mapping assetType.
                m_Type = null;
            }


            /// <summary>
            /// This is a substring test, so it gives the same answer for formatted and unformatted
            /// paths.
            /// </summary>
            public bool IsGameEntity
            {
                get { return path.Contains(GAME_ENTITIES_KEY); }
            }

            /// <summary>
            /// Maps the enum to a System.Type for the comparisons in LoadStaggeredQueue. Segment
            /// maps to typeof(Segment) and Null to null; neither matches a branch there, so such
            /// elements are dequeued and dropped.
            /// </summary>
            public Type type
            {
                get
                {
                    if (m_Type == null)
                    {
                        switch (assetType)
                        {
                            case eAssetType.GameObject:
                                return typeof(GameObject);
                            case eAssetType.Material:
                                return typeof(Material);
                            case eAssetType.Segment:
                                return typeof(Segment);
                            case eAssetType.Texture:
                                return typeof(Texture);
                            case eAssetType.GameEntity:
                                return typeof(GameEntity);
                            case eAssetType.Null:
                            default:
                                return null;
                        }
                    }
                    else
                    {
                        return m_Type;
                    }
                }
            }
        }

        public enum eAssetType
        {
            Null,
            GameObject,
            Material,
            Texture,
            GameEntity,
            Segment
        }

        /// <summary>
        /// Overrides the device-based choice in LoadAsync&lt;T&gt;. DEFAULT loads asynchronously
        /// except on a low-end device, FORCE_SYNC always loads at once, and FORCE_ASYNC always
        /// starts a coroutine.
        /// </summary>
        public enum eLoadingMode
        {
            DEFAULT,
            FORCE_SYNC,
            FORCE_ASYNC
        }

        /// <summary>
        /// Triggered after the loading is completed for GameManager.
        /// </summary>
        public Action OnLoadingDone;

        /// <summary>
        /// Ordered list of elements to load.
        /// </summary>
        [SerializeField]
        private LoadingList m_LoadingList;

        /// <summary>
        /// Ordered list of action types that determine the priority of which assets to load 
        /// in the preparing phase.
        /// </summary>
        [BudgeHideInInspector, SerializeField]
        private List<eAssetType> m_PriorityList = new List<eAssetType>();

        /// <summary>
        /// BuildStaggeredLoadingList enqueues asset groups in this order. Only Segment, Material
        /// and GameObject entries add anything, and a type listed twice is enqueued twice.
        /// </summary>
        public List<eAssetType> PriorityList
        {
            get { return m_PriorityList; }
            set { m_PriorityList = value; }
        }

        /// <summary>
        /// End of frame yield reference.
        /// </summary>
        private WaitForEndOfFrame END_OF_FRAME = new WaitForEndOfFrame();

        /// <summary>
        /// Flag to determine the state of loading.
        /// </summary>
        private bool m_LoadingCompleted = false;

        /// <summary>
        /// Flag to determine if the assets are loaded at a constant rate to prevent lag spikes.
        /// </summary>
        private bool m_LoadStaggered = true;

        /// <summary>
        /// Update stops draining the queue once this is true, and GetAsset returns null until then.
        /// </summary>
        public bool FinishedLoading
        {
            get { return m_LoadingCompleted; }
        }

        /// <summary>
        /// Load reads this to choose between the queued path and the all-at-once path, and Update
        /// reads it every frame, so set it before calling Load.
        /// </summary>
        public bool LoadStaggered
        {
            get { return m_LoadStaggered; }
            set { m_LoadStaggered = value; }
        }

        /// <summary>
        /// Size of assets that should be loaded at a time.
        /// </summary>
        private int m_AssetChunkSize = 10;

        /// <summary>
        /// Container to hold all segments used at the beginning of the game.
        /// </summary>
        private Dictionary<string, Segment> m_SegmentLibrary = new Dictionary<string, Segment>();

        /// <summary>
        /// Container to hold already loaded assets.
        /// </summary>
        private Dictionary<string, UnityEngine.Object> m_LoadedAssets = new Dictionary<string, UnityEngine.Object>();

        /// <summary>
        /// Container to track pending requests.
        /// </summary>
        private Dictionary<string, ResourceRequest> m_PendingRequests = new Dictionary<string, ResourceRequest>();

        /// <summary>
        /// Queue to held elements that are waiting to be loaded in the loading list in order.
        /// </summary>
        private Queue<LoadingElement> m_LoadingQueue = new Queue<LoadingElement>();

        /// <summary>
        /// Built by SetSegmentDifficultyRange; every segment filter tests only its two endpoints.
        /// </summary>
        private MinMaxInt m_DifficultyRange;

        private SegmentConfig m_Config;
        private List<string> m_Segments;
        private List<string> m_PlaneSegments;
        private List<string> m_MortarSegments;
        private List<string> m_HeliSegments;
        private Dictionary<string, SegmentConfig.SegmentOverrideData> m_OverwrittenData = new Dictionary<string, SegmentConfig.SegmentOverrideData>();
        /// <summary>
        /// Maps a formatted replacement segment path to the original ID it replaces, so the loading
        /// methods can copy the original's difficulty and boosts onto the replacement.
        /// </summary>
        private Dictionary<string, string> m_OverrittenSegmentMap = new Dictionary<string, string>();

        /// <summary>
        /// OnAssetLoaded records formatted paths here by category, and the Get...List methods read
        /// them back.
        /// </summary>
        private List<string> m_LoadedProjectiles = new List<string>();
        private List<string> m_LoadedHealthBar = new List<string>();
        private List<string> m_LoadedPickup = new List<string>();
        private List<string> m_LoadedEnemyCar = new List<string>();
        private List<string> m_LoadedParticleSystem = new List<string>();
        /// <summary>
        /// Formatted paths of extras declared with the GameEntity asset type, added by
        /// LoadRequiredResources before those extras finish loading.
        /// </summary>
        private List<string> m_LoadedExtraResourceGameEntities = new List<string>();
        /// <summary>
        /// Both boss loading methods add each boss prefab's formatted path here at the moment they
        /// request it.
        /// </summary>
        private List<string> m_LoadedBosses = new List<string>();
        private List<string> m_LoadedTurrets = new List<string>();

        /// <summary>
        /// Keep track of which entities need what extra assets.
        /// </summary>
        private Dictionary<string, List<string>> m_GameEntitiesExtraResourceMap = new Dictionary<string, List<string>>();

        /// <summary>
        /// Iterate on the list of assets to be loaded and asynchronously load them.
        /// </summary>
        private void LoadAsync()
        {
            //Load all Prefabs
            for (int i = 0; i < m_LoadingList.prefabs.Count; ++i)
            {
                // Depending on the mode LoadAsync<T> picks, each request either completes at once
                // or starts a coroutine; all of them are issued in this frame.
                LoadAsync<GameObject>(m_LoadingList.prefabs[i]);
            }

            //Load all Materials
            for (int i = 0; i < m_LoadingList.materials.Count; ++i)
            {
                LoadAsync<Material>(m_LoadingList.materials[i]);
            }

            // Boss segments go into the library before the regular ones, so a boss segment wins
            // when names clash. Spacing segments force-loaded in LoadSegmentConfig are already in
            // the library by this point.
            LoadBossSegments();
            //Load all segments
            LoadSegmentsComponents(m_Segments);
        }

        /// <summary>
        /// Only fills m_LoadingQueue in PriorityList order; Update does the loading. Load must run
        /// its setup steps first, because the boss and segment steps read m_BossPrefabPaths,
        /// m_Segments and m_DifficultyRange. Spacing segments queued by LoadSegmentConfig already
        /// sit ahead of everything added here.
        /// </summary>
        public void BuildStaggeredLoadingList()
        {
            for (int i = 0; i < m_PriorityList.Count; ++i)
            {
                switch (m_PriorityList[i])
                {
                    case eAssetType.Segment:
                        // The upcoming boss's prefabs and segments are queued before the regular
                        // segments, so their library entries take precedence on a shared name.
                        AddUpcomingBossToLoading();
                        AddSegmentsToLoading();
                        break;

                    case eAssetType.Material:
                        AddMaterialToLoading();
                        break;

                    case eAssetType.GameObject:
                        AddPrefabsToLoading();
                        break;
                }
            }
        }

        /// <summary>
        /// Dequeues exactly m_AssetChunkSize elements. Update clamps that size to the queue count
        /// first, because Dequeue on an empty queue throws InvalidOperationException.
        /// </summary>
        private void LoadStaggeredQueue()
        {
            for (int i = 0; i < m_AssetChunkSize; ++i)
            {
                var item = m_LoadingQueue.Dequeue();

                if (item.type == typeof(GameObject))
                {
                    LoadAsync<GameObject>(item.path);
                }
                else if (item.type == typeof(Material))
                {
                    LoadAsync<Material>(item.path);
                }
                else if (item.type == typeof(AlriLixAtlasData))
                {
                    LoadAsync<AlriLixAtlasData>(item.path);
                }
                else if (item.type == typeof(Texture))
                {
                    LoadAsync<Texture>(item.path);
                }
                else if (item.type == typeof(GameEntity))
                {
                    LoadAsync<GameEntity>(item.path);
                }
            }
        }

        /// <summary>
        /// Adapts the chunk size to frame time. A frame longer than TARGET_DELTATIME shrinks the
        /// size by one while it is above 1; any other frame grows it by two. Example: at size 10, a
        /// 0.05 s frame gives 12, and with 5 elements left the clamp makes it 5, so all five are
        /// requested. A 0.2 s frame at size 10 gives 9, while at size 1 a slow frame takes the else
        /// branch and the size becomes 3.
        /// </summary>
        private void Update()
        {
            if (LoadStaggered && !m_LoadingCompleted)
            {
                if (m_LoadingQueue.Count > 0)
                {
                    if (Time.unscaledDeltaTime > TARGET_DELTATIME && m_AssetChunkSize > 1)
                    {
                        --m_AssetChunkSize;
                    }
                    else
                    {
                        m_AssetChunkSize += 2;
                    }

                    // This clamp keeps LoadStaggeredQueue from dequeuing past the end of the
                    // queue.
                    if (m_AssetChunkSize > m_LoadingQueue.Count)
                        m_AssetChunkSize = m_LoadingQueue.Count;

                    LoadStaggeredQueue();
                }
            }
        }

        /// <summary>
        /// Turns an editor asset path into a resource key. Only the first prefix found, checked in
        /// the order below, is removed (Replace drops every occurrence of it), and then the
        /// extension is cut. Example: Assets/Resources/Prefabs/Projectiles/Rocket.prefab becomes
        /// Prefabs/Projectiles/Rocket. A path without a known prefix keeps its text and only loses
        /// its extension, and a null path throws on Contains.
        /// </summary>
        public static string FormatPath(string path)
        {
            if (path.Contains(ASSET_RESOURCES_PATH))
            {
                path = path.Replace(ASSET_RESOURCES_PATH, string.Empty);
            }
            else if (path.Contains(BUNDLE_RESOURCES_PATH))
            {
                path = path.Replace(BUNDLE_RESOURCES_PATH, string.Empty);
            }
            else if (path.Contains(BUNDLE_SOURCES_PATH))
            {
                path = path.Replace(BUNDLE_SOURCES_PATH, string.Empty);
            }

            // ChangeExtension with null removes the last period and everything after it; a path
            // with no extension comes back unchanged.
            path = Path.ChangeExtension(path, null);

            return path;
        }

        /// <summary>
        /// Entry point for a load, and the order of steps matters. The difficulty range and segment
        /// config must exist before any segment is filtered, and the boss path map must be filled
        /// before BuildStaggeredLoadingList or LoadAsync reads it. LoadSegmentConfig itself already
        /// queues or loads the spacing segments.
        /// </summary>
        public void Load()
        {
            // The handler is added on every call; completion clears OnLoadingDone before invoking
            // it, so each load batch needs its own subscription.
            OnLoadingDone += Singleton<SegmentDataManager>.Instance.OnLoadingManagerDone;
            SetSegmentDifficultyRange();
            LoadSegmentConfig();

            m_BossPrefabPaths.Clear();
            for (int i = 0; i < m_LoadingList.bosses.Count; ++i)
            {
                // Dictionary.Add throws ArgumentException if the loading list names the same boss
                // type twice.
                m_BossPrefabPaths.Add(m_LoadingList.bosses[i].Type, m_LoadingList.bosses[i].Path);
            }

            if (LoadStaggered)
            {
                BuildStaggeredLoadingList();
            }
            else
            {
                LoadAsync();
            }
        }

        private void SetSegmentDifficultyRange()
        {
            // The boss manager's level is refreshed first so the range starts at the current
            // level. Example: level 4 with 2 additional difficulties gives Min 4 and Max 6.
            Singleton<BossDataManager>.Instance.UpdateDifficultyLevel();

            m_DifficultyRange = new MinMaxInt(Singleton<BossDataManager>.Instance.DifficultyLevel,
            (Singleton<BossDataManager>.Instance.DifficultyLevel + RunProgression.NumAdditionalDifficultiesToLoad));
        }

        /// <summary>
        /// Copies the four segment lists so that removals and replacements never touch the
        /// serialized loading list. It then applies the active config: disabled IDs are removed,
        /// IDs with a replacement are swapped for the replacement's formatted path if that path
        /// loads, and spacing segments are force-loaded and handed to SegmentDataManager.
        /// </summary>
        private void LoadSegmentConfig()
        {
            m_Segments = new List<string>(m_LoadingList.segments);
            m_PlaneSegments = new List<string>(m_LoadingList.planeSegments);
            m_MortarSegments = new List<string>(m_LoadingList.mortarSegments);
            m_HeliSegments = new List<string>(m_LoadingList.heliSegments);

            m_Config = Singleton<ConfigLoader>.Instance.SegmentConfig;

            // Only the replacement map is reset here; override data from an earlier call stays in
            // m_OverwrittenData.
            m_OverrittenSegmentMap.Clear();

            var overrideData = new List<SegmentConfig.SegmentOverrideData>(m_Config.ActiveConfig.OverrideData);
            for (int i = 0; i < overrideData.Count; ++i)
            {
                // The first entry for an ID wins, and later duplicates are skipped without a
                // message.
                if (!m_OverwrittenData.ContainsKey(overrideData[i].ID))
                {
                    m_OverwrittenData.Add(overrideData[i].ID, overrideData[i]);
                }

            }
            foreach (KeyValuePair<string, SegmentConfig.SegmentOverrideData> item in m_OverwrittenData)
            {
                if (m_Segments.Contains(item.Key))
                {
                    if (item.Value.IsDisabled)
                    {
                        m_Segments.Remove(item.Key);
                        continue;
                    }

                    // The original ID is removed before the replacement is checked, so a
                    // replacement path that fails to load leaves neither one in m_Segments and
                    // only logs an error.
                    if (!string.IsNullOrEmpty(item.Value.OverrideSegmentID))
                    {
                        m_Segments.Remove(item.Key);

                        string formattedPath = FormatPath(item.Value.OverrideSegmentID);

                        // Loaded only to prove that the replacement path resolves; the object
                        // itself is not kept.
                        Segment segment = Resources.Load<Segment>(formattedPath);

                        if (segment != null)
                        {
                            m_Segments.Add(formattedPath);

                            if (!m_OverrittenSegmentMap.ContainsKey(formattedPath))
                            {
                                // Keyed by the same formatted path that was added to m_Segments,
                                // so the later lookups by list entry find it.
                                m_OverrittenSegmentMap.Add(formattedPath, item.Key);
                            }
                        }
                        else
                        {
                            Debug.LogError(string.Format("Trying to replace segment {0} with {1}. Path invalid.", item.Key, formattedPath));
                        }
                    }
                }
                else
                {
                    //if segment valid for planes, and the segment is the overrride set to disabled, remove.
                    if (m_PlaneSegments.Contains(item.Key))
                    {
                        if (item.Value.IsDisabled)
                        {
                            m_PlaneSegments.Remove(item.Key);
                            continue;
                        }
                    }

                    if (m_HeliSegments.Contains(item.Key))
                    {
                        if (item.Value.IsDisabled)
                        {
                            m_HeliSegments.Remove(item.Key);
                            continue;
                        }
                    }

                    if (m_MortarSegments.Contains(item.Key))
                    {
                        if (item.Value.IsDisabled)
                        {
                            m_MortarSegments.Remove(item.Key);
                        }
                    }
                }
            }

            // Spacing data groups segments by game mode, and the dictionaries below are keyed by
            // GameModeType.
            var segmentSpacing = m_Config.ActiveConfig.SegmentSpacingData;

            if (segmentSpacing != null && segmentSpacing.Count > 0)
            {
                var spacingSegments = new Dictionary<string, List<string>>();
                var numberOfSegmentsInWindow = new Dictionary<string, List<int>>();
                var segmentPool = new List<string>();
                for (int i = 0; i < segmentSpacing.Count; ++i)
                {
                    // A repeated game mode keeps its first list and table, but the inner loop
                    // still pools the repeated entry's segments, so those segments are loaded
                    // anyway.
                    if (!spacingSegments.ContainsKey(segmentSpacing[i].GameModeType))
                    {
                        spacingSegments.Add(segmentSpacing[i].GameModeType, segmentSpacing[i].Segments);
                        numberOfSegmentsInWindow.Add(segmentSpacing[i].GameModeType, segmentSpacing[i].NumberOfSpacingSegmentPer10DifficultyTable);
                    }
                    else
                    {
                        Debug.LogError("Error with Segment config. Segment Spacing list for " + segmentSpacing[i].GameModeType + " contains 2 entries.");
                    }

                    for (int j = 0; j < segmentSpacing[i].Segments.Count; j++)
                    {
                        // The pool holds each spacing segment once, even when several game modes
                        // share it.
                        if (!segmentPool.Contains(segmentSpacing[i].Segments[j]))
                        {
                            segmentPool.Add(segmentSpacing[i].Segments[j]);
                        }
                    }
                }
                
                // forceLoad skips the difficulty and boost checks, so these segments enter the
                // library even though their difficulty is set to NEVER_SPAWN_DIFFICULTY during
                // loading. In queued mode they are enqueued before BuildStaggeredLoadingList runs,
                // so they load first.
                if (LoadStaggered)
                {
                    AddSegmentsToLoading(segmentPool, forceLoad: true);
                }
                else
                {
                    LoadSegmentsComponents(segmentPool, forceLoad: true);
                }

                // SegmentDataManager receives the per-mode lists and tables while the segments
                // themselves may still be loading.
                Singleton<SegmentDataManager>.Instance.LoadSpacingSegmentLists(spacingSegments);
                Singleton<SegmentDataManager>.Instance.LoadNumberOfSpacingSegmentTable(numberOfSegmentsInWindow);
            }
        }

        /// <summary>
        /// Loads each listed Segment synchronously through Resources, applies config overrides, and
        /// adds those that pass the filters to the library, requesting each of their game entities
        /// as GameEntity assets right away. The all-at-once path uses this method;
        /// AddSegmentsToLoading mirrors it for the queued path.
        /// </summary>
        private void LoadSegmentsComponents(List<string> data, bool forceLoad = false)
        {
            var completedSingleSpawnSegments = SingletonComponent<FTUXManager>.Instance.CompletedSingleSpawnSegments;
            string formattedPath = string.Empty;
            for (int i = 0; i < data.Count; ++i)
            {
                formattedPath = FormatPath(data[i]);
                Segment loadedSegment = Resources.Load<Segment>(formattedPath);

                // A single-spawn segment named in FTUXManager's completed set is released from
                // memory and skipped, and SegmentDataManager, if it exists, is told to drop it.
                if (loadedSegment.m_IsSingleSpawn && completedSingleSpawnSegments.Contains(loadedSegment.name))
                {
                    if (!Singleton<SegmentDataManager>.IsInstanceNull)
                    {
                        Singleton<SegmentDataManager>.Instance.UnloadSegment(loadedSegment);
                    }

                    Resources.UnloadAsset(loadedSegment);
                    continue;
                }

                // Direct override: difficulty and boosts are written onto the segment loaded from
                // the path, and only then may OverrideSegment replace it, so a replacing asset
                // keeps its own difficulty and boosts.
                if (m_OverwrittenData.ContainsKey(data[i]))
                {
                    loadedSegment.m_Difficulty = m_OverwrittenData[data[i]].Difficulty;
                    if (m_OverwrittenData[data[i]].BoostsRequired != null)
                    {
                        loadedSegment.m_RequiredUnlockedBoost = m_OverwrittenData[data[i]].BoostsRequired;
                    }
                    if (m_OverwrittenData[data[i]].OverrideSegment != null)
                    {
                        loadedSegment = m_OverwrittenData[data[i]].OverrideSegment;
                    }
                }
                //if this segment is an override of a segment.
                else if (m_OverrittenSegmentMap.ContainsKey(data[i]))
                {
                    // Here data[i] is a replacement path, and the map gives the original ID whose
                    // override values apply. That ID is always in m_OverwrittenData, because
                    // LoadSegmentConfig built the map while iterating that dictionary.
                    loadedSegment.m_Difficulty = m_OverwrittenData[m_OverrittenSegmentMap[data[i]]].Difficulty;
                    if (m_OverwrittenData[m_OverrittenSegmentMap[data[i]]].BoostsRequired != null)
                    {
                        loadedSegment.m_RequiredUnlockedBoost = m_OverwrittenData[m_OverrittenSegmentMap[data[i]]].BoostsRequired;
                    }
                    if (m_OverwrittenData[m_OverrittenSegmentMap[data[i]]].OverrideSegment != null)
                    {
                        Debug.LogWarning("Trying to override an already overritten segment with data.");
                    }
                }

                // Runs after the overrides above, so for a spacing segment this value replaces any
                // configured difficulty.
                var segmentSpacingList = m_Config.ActiveConfig.SegmentSpacingData;

                if (segmentSpacingList != null && segmentSpacingList.Count > 0)
                {
                    foreach (var item in segmentSpacingList)
                    {
                        if (item.Segments.Contains(data[i]))
                        {
                            loadedSegment.m_Difficulty = new MinMaxInt(NEVER_SPAWN_DIFFICULTY, NEVER_SPAWN_DIFFICULTY);
                            break;
                        }
                    }
                }

                // Because && binds tighter than ||, this reads ((inRange && boosts) || forceLoad)
                // && notInLibrary. Only the two ends of m_DifficultyRange are tested: with range
                // 4..6, a segment valid only at 5 is not added. The library is keyed by asset
                // name, so a second segment with the same name is skipped without a message.
                if (((loadedSegment.IsValidForDifficulty(m_DifficultyRange.Min) 
                        || loadedSegment.IsValidForDifficulty(m_DifficultyRange.Max))
                    && loadedSegment.IsValidForBoosts()
                    || forceLoad) && !m_SegmentLibrary.ContainsKey(loadedSegment.name))
                {
                    m_SegmentLibrary.Add(loadedSegment.name, loadedSegment);

                    //We only have to load game entities. Game objects, Materials, and texures will be loaded from the entities.
                    for (int k = 0; k < loadedSegment.m_GameEntities.Count; ++k)
                    {
                        LoadAsync<GameEntity>(loadedSegment.m_GameEntities[k].m_ID);
                    }
                }
            }
        }

        /// <summary>
        /// Picks the segment lists for the active boss: a single-type boss uses its type's list,
        /// and a multi-type boss gathers the list of every phase. It requests every boss prefab,
        /// then filters those segments without forceLoad.
        /// </summary>
        private void LoadBossSegments()
        {
            var segmentsToLoad = new List<string>();

            BossData activeBossData = Singleton<BossDataManager>.Instance.GetActiveBoss(false, true);
            bool isLoadingMultiTypeBoss = false;
            List<BossDataManager.eBossSubType> multiType = new List<BossDataManager.eBossSubType>();

            // A null boss maps to NONE, which matches no case, so no prefab is requested and an
            // empty list is filtered.
            switch (activeBossData != null ? activeBossData.BossType : BossUtilities.eBossTypes.NONE)
            {
                case BossUtilities.eBossTypes.HELICOPTER:
                    // This assigns the member list itself, not a copy; LoadSegmentsComponents only
                    // reads it.
                    segmentsToLoad = m_HeliSegments;
                    break;
                case BossUtilities.eBossTypes.MORTAR:
                    segmentsToLoad = m_MortarSegments;
                    break;
                case BossUtilities.eBossTypes.PLANE:
                    segmentsToLoad = m_PlaneSegments;
                    break;
                case BossUtilities.eBossTypes.MULTI_TYPE:
                    isLoadingMultiTypeBoss = true;
                    multiType = new List<BossDataManager.eBossSubType>(activeBossData.PhasesVisualType);
                    // A type used by two phases adds its list twice, and the library's name check
                    // skips the repeats.
                    for (int i = 0; i < activeBossData.Phases.Count; i++)
                    {
                        switch (activeBossData.Phases[i])
                        {
                            case BossUtilities.eBossTypes.HELICOPTER:
                                segmentsToLoad.AddRange(m_HeliSegments);
                                break;
                            case BossUtilities.eBossTypes.MORTAR:
                                segmentsToLoad.AddRange(m_MortarSegments);
                                break;
                            case BossUtilities.eBossTypes.PLANE:
                                segmentsToLoad.AddRange(m_PlaneSegments);
                                break;
                        }
                    }
                    break;
            }

            if (isLoadingMultiTypeBoss)
            {
                // One prefab is requested per entry in PhasesVisualType, and each of those
                // subtypes must exist in m_BossPrefabPaths.
                for (int i = 0; i < multiType.Count; i++)
                {
                    // The formatted path is recorded right away, before the prefab finishes
                    // loading.
                    m_LoadedBosses.Add(FormatPath(m_BossPrefabPaths[multiType[i]]));
                    LoadAsync<GameObject>(m_BossPrefabPaths[multiType[i]]);
                }
            }
            else if (activeBossData != null)
            {
                m_LoadedBosses.Add(FormatPath(m_BossPrefabPaths[activeBossData.BossVisualType]));
                LoadAsync<GameObject>(m_BossPrefabPaths[activeBossData.BossVisualType]);
            }

            LoadSegmentsComponents(segmentsToLoad);
        }

        /// <summary>
        /// Load an asset from the path, asynchronously unless the device is low end or the loading mode forces it.
        /// </summary>
        /// <param name="path">Path to load</param>
        private void LoadAsync<T>(string path, eLoadingMode loadingMode = eLoadingMode.DEFAULT) where T : UnityEngine.Object
        {
            // Every lookup below uses the formatted path, so callers may pass either editor asset
            // paths or keys.
            string objectPath = FormatPath(path);

            //If it has already been loaded, notify listeners that it's already here.
            if (m_LoadedAssets.ContainsKey(objectPath))
            {
                //Check to see if there is still more objects to load, but most of these are queued up.
                if (m_PendingRequests.Count == 0 && m_LoadingQueue.Count <= 0)
                {
                    // Requesting an asset that is already stored still runs the completion check,
                    // so a batch made only of cached assets still finishes and fires
                    // OnLoadingDone.
                    Debudge.LogFormat(DEBUG_LOADING_MANAGER_TAG, "Finished loading {0} assets.", m_LoadedAssets.Count);
                    m_LoadingCompleted = true;
                    if (OnLoadingDone != null)
                    {
                        Action onDone = OnLoadingDone;
                        OnLoadingDone = null;
                        onDone();
                    }
                }
            }
            else if (!m_PendingRequests.ContainsKey(objectPath))
            {
                // With precedence this is FORCE_ASYNC || (!lowEnd && mode != FORCE_SYNC): DEFAULT
                // is async on normal devices and sync on low-end ones, FORCE_SYNC is always sync,
                // and FORCE_ASYNC is always async.
                if (loadingMode == eLoadingMode.FORCE_ASYNC || 
                    !HardwareManager.Instance.IsLowEndDevice() && loadingMode != eLoadingMode.FORCE_SYNC)
                {
                    // A null placeholder marks the path as in flight. Further requests for it do
                    // nothing until OnAssetLoaded removes it, and the completion check cannot pass
                    // while it is outstanding.
                    m_PendingRequests.Add(objectPath, null);
                    StartCoroutine(AssetBundleHelper.Instance.GetAssetFromBundleAsyncCoroutine<T>(LoadedAsset, AssetBundleHelper.BUMBLEBEE_RESOURCES_BUNDLE, objectPath));
                }
                else
                {
                    // The synchronous path hands its result straight to OnAssetLoaded, which may
                    // run the completion check before the rest of this batch has been requested.
                    T obj = AssetBundleHelper.Instance.GetAssetFromBundle<T>(AssetBundleHelper.BUMBLEBEE_RESOURCES_BUNDLE, objectPath, false);

                    OnAssetLoaded(objectPath, obj);
                }
            }
        }

        /// <summary>
        /// Has the callback shape the bundle coroutine is given and forwards the result to the
        /// non-generic handler.
        /// </summary>
        private void LoadedAsset<T>(string path, T obj) where T : UnityEngine.Object
        {
            OnAssetLoaded(path, obj);
        }

        private IEnumerator LoadAsset(string path, ResourceRequest request)
        {
            m_PendingRequests.Add(path, request);

            while (!request.isDone)
            {
                yield return END_OF_FRAME;
            }

            OnAssetLoaded(path, request.asset);
        }

        /// <summary>
        /// Shared finish for every load. The pending entry is removed first so that this load no
        /// longer counts in the completion check at the end.
        /// </summary>
        private void OnAssetLoaded(string objectPath, UnityEngine.Object obj)
        {
            m_PendingRequests.Remove(objectPath);

            //Precaution to prevent bad requests from getting through.
            if (obj != null && !m_LoadedAssets.ContainsKey(objectPath))
            {
                // Only a non-null asset that is not stored yet is kept. A duplicate falls to the
                // else branch with the null warning, and its path is not added to a category list
                // again.
                m_LoadedAssets.Add(objectPath, obj);

                if (obj is Texture2D)
                {
                    // Each newly stored texture starts with one reference, for the LoadTexture
                    // call that triggered it. If the bundle holds a material at the same path,
                    // that material gets the texture as its main texture.
                    SingletonComponent<ReferenceCounter>.Instance.OnAssetLoaded(obj, 1);
                    Material targetMat = AssetBundleHelper.Instance.GetAssetFromBundle<Material>(AssetBundleHelper.BUMBLEBEE_RESOURCES_BUNDLE, objectPath, false);
                    if (targetMat != null)
                    {
                        targetMat.mainTexture = obj as Texture2D;
                    }
                }

                //Prepare to spawn game entities.
                if (objectPath.Contains(GAME_ENTITIES_KEY))
                {
                    // Game entities are checked first, so an entity path never lands in another
                    // category even if it contains a later key.
                    GameEntity gameEntity = null;

                    if (obj is GameEntity)
                    {
                        gameEntity = obj as GameEntity;
                    }
                    else
                    {
                        // A game entity may be stored as the component itself or as a GameObject
                        // that carries it; entities queued from segments arrive as GameObjects.
                        gameEntity = (obj as GameObject).GetComponent<GameEntity>();
                    }

                    if (gameEntity != null)
                    {
                        // Any async requests started here are pending before the check below runs,
                        // so they keep this batch from finishing early.
                        LoadRequiredResources(gameEntity);
                    }
                }
                //Prepare to spawn projectiles.
                else if (objectPath.Contains(PROJECTILE_KEY))
                {
                    m_LoadedProjectiles.Add(objectPath);
                }
                //Prepare to spawn healthbar.
                else if (objectPath.Contains(HEALTH_BAR_KEY))
                {
                    m_LoadedHealthBar.Add(objectPath);
                }
                else if (objectPath.Contains(PARTICLE_KEY))
                {
                    // PARTICLE_KEY has no folder prefix, so any remaining path containing
                    // Particles lands here; for example, Prefabs/Pickups/CoinParticles goes to the
                    // particle list, not the pickup list.
                    m_LoadedParticleSystem.Add(objectPath);
                }
                else if (objectPath.Contains(PICKUPS_KEY))
                {
                    m_LoadedPickup.Add(objectPath);
                }
                //Prepare to spawn EnemyCars
                else if (objectPath.Contains(ENEMY_CARS_KEY))
                {
                    m_LoadedEnemyCar.Add(objectPath);
                }
                else if (objectPath.Contains(TURRET_VISUALS_KEY))
                {
                    m_LoadedTurrets.Add(objectPath);
                }
            }
            else
            {
                Debudge.LogWarningFormat(DEBUG_LOADING_MANAGER_TAG, "Asset at path {0} is null.", objectPath);
            }

            // Completion is judged only at this moment: no pending request and an empty queue.
            // Copying the delegate and clearing the field before invoking makes each subscription
            // fire once, even if a handler starts new loads that finish synchronously.
            if (m_PendingRequests.Count == 0 && m_LoadingQueue.Count <= 0)
            {
                Debudge.LogFormat(DEBUG_LOADING_MANAGER_TAG, "Finished loading {0} assets.", m_LoadedAssets.Count);
                m_LoadingCompleted = true;
                if (OnLoadingDone != null)
                {
                    Action onDone = OnLoadingDone;
                    OnLoadingDone = null;
                    onDone();
                }
            }
        }

        /// <summary>
        /// Returns null until FinishedLoading is true, even for assets already stored. The path
        /// must be the formatted key, because this method does not call FormatPath.
        /// </summary>
        public UnityEngine.Object GetAsset(string path)
        {
            if (!m_LoadingCompleted)
            {
                Debudge.Log(DEBUG_LOADING_MANAGER_TAG, "Loading in progress...");
                return null;
            }

            if (!m_LoadedAssets.ContainsKey(path))
            {
                Debudge.LogFormat(DEBUG_LOADING_MANAGER_TAG, "Asset at {0} not loaded.", path);
                return null;
            }

            return m_LoadedAssets[path];
        }

        /// <summary>
        /// The path is looked up as given but loaded in formatted form, so callers should pass the
        /// formatted key. A stored texture gains one reference here, while an unstored one gets its
        /// first reference in OnAssetLoaded. A repeat call made while the first request is still
        /// pending adds no reference.
        /// </summary>
        public void LoadTexture(string path, GameObject caller, eLoadingMode loadingMode = eLoadingMode.DEFAULT)
        {
            if (!m_LoadedAssets.ContainsKey(path))
            {
                LoadAsync<Texture2D>(path, loadingMode);
            }
            else
            {
                SingletonComponent<ReferenceCounter>.Instance.OnAssetLoaded(m_LoadedAssets[path], 1);
            }
        }

        /// <summary>
        /// Each non-null result adds a reference, so pair it with ReturnTexture. Returns null for a
        /// missing path or for a stored asset that is not a Texture2D, and does not wait for
        /// loading to finish.
        /// </summary>
        public Texture2D GetTexture(string path, GameObject caller)
        {
            if (!m_LoadedAssets.ContainsKey(path))
            {
                return null;
            }

            Texture2D result = m_LoadedAssets[path] as Texture2D;

            if (result != null)
            {
                SingletonComponent<ReferenceCounter>.Instance.OnAssetLoaded(result, 1);
            }

            return result;
        }

        public void ReturnTexture(string path, GameObject caller)
        {
            if (!m_LoadedAssets.ContainsKey(path) || !(m_LoadedAssets[path] is Texture2D))
            {
                Debug.LogWarningFormat("Texture {0} is not loaded!", path);
            }
            else
            {
                // Releases one use through ReferenceCounter with false as the flag; the entry
                // stays in m_LoadedAssets.
                SingletonComponent<ReferenceCounter>.Instance.UnloadAsset(m_LoadedAssets[path], false);
            }
        }

        /// <summary>
        /// Keys are gathered first because removing from a dictionary during foreach throws
        /// InvalidOperationException. Each texture goes to ReferenceCounter with true, unlike in
        /// ReturnTexture, and its entry is removed, so a later LoadTexture requests it again.
        /// </summary>
        public void ClearTextureReferences()
        {
            var texToUnload = new List<string>();

            foreach (string key in m_LoadedAssets.Keys)
            {
                if (m_LoadedAssets[key] is Texture2D)
                {
                    texToUnload.Add(key);
                }
            }

            for (int i = 0; i < texToUnload.Count; i++)
            {
                SingletonComponent<ReferenceCounter>.Instance.UnloadAsset(m_LoadedAssets[texToUnload[i]], true);

                //Precautionary measure to remove any references to destroyed textures.
                if (m_LoadedAssets.ContainsKey(texToUnload[i]))
                {
                    m_LoadedAssets.Remove(texToUnload[i]);
                }
            }
        }

        /// <summary>
        /// Hands the entity its extra resources, keyed by formatted path. The path list comes from
        /// LoadRequiredResources and the objects from GetAsset, which returns null until loading
        /// has finished; calling this earlier logs an error for each path and passes an incomplete
        /// dictionary.
        /// </summary>
        public void LoadGameEntityRequiredAssets(GameEntity entity)
        {
            if (m_GameEntitiesExtraResourceMap.ContainsKey(entity.ID))
            {
                var resources = new Dictionary<string, UnityEngine.Object>();
                List<string> paths = m_GameEntitiesExtraResourceMap[entity.ID];

                for (int i = 0; i < paths.Count; ++i)
                {
                    string path = paths[i];

                    // A path listed twice is looked up only once.
                    if (!resources.ContainsKey(path))
                    {
                        UnityEngine.Object asset = GetAsset(path);

                        if (asset != null)
                        {
                            resources.Add(path, asset);
                        }
                        else
                        {
                            Debudge.LogErrorFormat(DEBUG_LOADING_MANAGER_TAG, "GameEntity {0} contains required asset at invalid path:{1}", entity.ID, path);
                        }
                    }
                }

                entity.LoadResources(resources);
            }
            else
            {
                Debudge.LogWarningFormat(DEBUG_LOADING_MANAGER_TAG, NO_LOADED_RESOURCES_MSG_FORMAT, entity.ID);
            }
        }

        /// <summary>
        /// Records and requests the extra resources an entity declares, once per entity ID. It
        /// returns early for a null entity or ID, an empty list, or an ID already mapped, so a
        /// second copy of the same entity requests nothing.
        /// </summary>
        private void LoadRequiredResources(GameEntity entity)
        {
            if (entity == null || entity.ID == null || entity.ExtraResourcesToLoad.Count <= 0 || m_GameEntitiesExtraResourceMap.ContainsKey(entity.ID))
            { return; }

            List<string> paths = new List<string>();

            for (int i = 0; i < entity.ExtraResourcesToLoad.Count; i++)
            {
                //Needs formatting.
                string path = FormatPath(entity.ExtraResourcesToLoad[i].path);

                // Paths typed Null or Segment are not requested but are still recorded, so
                // LoadGameEntityRequiredAssets will look them up.
                switch (entity.ExtraResourcesToLoad[i].assetType)
                {
                    case eAssetType.GameEntity:
                        m_LoadedExtraResourceGameEntities.Add(path);
                        // An extra that lives under the game-entity folder comes back through
                        // OnAssetLoaded and requests its own extras in turn.
                        LoadAsync<GameEntity>(path);
                        break;
                    case eAssetType.GameObject:
                        LoadAsync<GameObject>(path);
                        break;
                    case eAssetType.Material:
                        LoadAsync<Material>(path);
                        break;
                    case eAssetType.Texture:
                        LoadAsync<Texture>(path);
                        break;
                }

                paths.Add(path);
            }

            if (!m_GameEntitiesExtraResourceMap.ContainsKey(entity.ID))
            {
                m_GameEntitiesExtraResourceMap.Add(entity.ID, paths);
            }
        }

        /// <summary>
        /// Since LoadingManager is persistent, use this in order to unload extraneous textures when returning to menu. 
        /// A full unload function to be used if possible, currently conflicting assets are causing issues.
        /// </summary>
        /// <param name="asset"></param>
        public void RemoveAsset(UnityEngine.Object asset)
        {
            // Removes every key that maps to this object, gathering the keys first so the
            // dictionary is not changed during enumeration. Entries whose value compares equal to
            // null are logged and kept, and ReferenceCounter is not told about the removal.
            List<string> removalList = new List<string>();

            foreach (KeyValuePair<string, UnityEngine.Object> loadedAssets in m_LoadedAssets)
            {
                if (loadedAssets.Value == null)
                {
                    Debug.LogError(loadedAssets.Key + " is null.");
                    continue;
                }

                if (loadedAssets.Value.Equals(asset))
                {
                    removalList.Add(loadedAssets.Key);
                }
            }

            for (int i = 0; i < removalList.Count; ++i)
            {
                m_LoadedAssets.Remove(removalList[i]);
            }

        }

        /// <summary>
        /// Drops only the dictionary entry for a formatted key; the object and its reference count
        /// are left as they are.
        /// </summary>
        public void RemoveAsset(string key)
        {
            if (m_LoadedAssets.ContainsKey(key))
            {
                m_LoadedAssets.Remove(key);
            }
        }

        /// <summary>
        /// Copies the values into a new array; Dictionary does not specify value order, so callers
        /// should not rely on it.
        /// </summary>
        public Segment[] GetSegmentLibrary()
        {
            Segment[] result = new Segment[m_SegmentLibrary.Count];
            m_SegmentLibrary.Values.CopyTo(result, 0);
            return result;
        }

        /// <summary>
        /// Each of these getters returns a new array copy of its category list, so callers cannot
        /// change the stored list; the entries are formatted paths.
        /// </summary>
        public string[] GetProjectileList()
        {
            return m_LoadedProjectiles.ToArray();
        }

        public string[] GetHealthBarList()
        {
            return m_LoadedHealthBar.ToArray();
        }

        public string[] GetPickupList()
        {
            return m_LoadedPickup.ToArray();
        }

        public string[] GetEnemyCarList()
        {
            return m_LoadedEnemyCar.ToArray();
        }

        public string[] GetParticleSystemList()
        {
            return m_LoadedParticleSystem.ToArray();
        }

        public string[] GetExtraResourceGameEntities()
        {
            return m_LoadedExtraResourceGameEntities.ToArray();
        }

        public string[] GetLoadedBossesList()
        {
            return m_LoadedBosses.ToArray();
        }

        public string[] GetLoadedTurretList()
        {
            return m_LoadedTurrets.ToArray();
        }

        /// <summary>
        /// The library is keyed by segment asset name, not by path; a missing name is logged and
        /// null is returned.
        /// </summary>
        public Segment GetSegment(string name)
        {
            if (m_SegmentLibrary.ContainsKey(name))
            {
                return m_SegmentLibrary[name];
            }

            Debudge.LogFormat(DEBUG_LOADING_MANAGER_TAG, "Segment {0} not found in library. Make sure it is added to the loading list correctly.", name);
            return null;
        }

        /// <summary>
        /// Unknown names are logged and skipped, so the result can be shorter than the input.
        /// Difficulty comes from the segment as it was adjusted during loading.
        /// </summary>
        public List<SegmentDataManager.sSegmentDifficulty> GetSegments(List<string> segments)
        {
            var result = new List<SegmentDataManager.sSegmentDifficulty>();

            for (int i = 0; i < segments.Count; ++i)
            {
                Segment segment;
                if (m_SegmentLibrary.TryGetValue(segments[i], out segment))
                {
                    result.Add(new SegmentDataManager.sSegmentDifficulty(segment.name, segment.m_Difficulty));
                }
                else
                {
                    Debudge.LogFormat(DEBUG_LOADING_MANAGER_TAG, "Segment {0} not found in library. Make sure it is added to the loading list correctly.", segments[i]);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds all the segments in the library that match the specified constraints
        /// </summary>
        /// <param name="type">Type of segment</param>
        /// <param name="biome">Biome of segment</param>
        /// <param name="transition">Transition type of segment</param>
        public List<Segment> GetSegmentsByType(eGameModeStateId type, eBiomeId? biome = null, GameModeState.eTransitionState? transition = null, MinMaxInt? difficulty = null)
        {
            var segments = new List<Segment>();

            // Walks the whole library on every call, and a null filter accepts any value.
            foreach (KeyValuePair<string, Segment> kvp in m_SegmentLibrary)
            {
                if (IsSegmentMatchType(kvp.Value, type, biome, transition, difficulty))
                {
                    segments.Add(kvp.Value);
                }
            }

            return segments;
        }

        /// <summary>
        /// Finds all the segment names and difficulty in the library that match the specified constraints
        /// </summary>
        /// <param name="type">Type of segment</param>
        /// <param name="biome">Biome of segment</param>
        /// <param name="transition">Transition type of segment</param>
        public List<SegmentDataManager.sSegmentDifficulty> GetSegmentNameAndDifficultyByType(eGameModeStateId type, eBiomeId? biome = null, GameModeState.eTransitionState? transition = null, MinMaxInt? difficulty = null)
        {
            var segments = new List<SegmentDataManager.sSegmentDifficulty>();

            foreach (KeyValuePair<string, Segment> kvp in m_SegmentLibrary)
            {
                if (IsSegmentMatchType(kvp.Value, type, biome, transition, difficulty))
                {
                    // Uses the same filter as GetSegmentsByType but returns name and difficulty
                    // pairs instead of the segments.
                    segments.Add(new SegmentDataManager.sSegmentDifficulty(kvp.Value.name, kvp.Value.m_Difficulty));
                }
            }

            return segments;
        }

        /// <summary>
        /// Unlike IsSegmentMatchType, biome is required, transition is ignored, and difficulty must
        /// equal the range Min exactly; a segment with range 3..5 matches only difficulty 3.
        /// </summary>
        public List<Segment> GetSegmentsByTypeForMinDifficulty(eGameModeStateId type, eBiomeId biome, int difficulty)
        {
            var segments = new List<Segment>();

            foreach (KeyValuePair<string, Segment> kvp in m_SegmentLibrary)
            {
                bool isValidType = kvp.Value.m_Type == type;
                bool isValidBiome = kvp.Value.m_Biome == biome;
                bool isDiffValid = kvp.Value.m_Difficulty.Min == difficulty;
                bool isValidBoost = kvp.Value.IsValidForBoosts();

                if (isValidType && isValidBiome && isDiffValid && isValidBoost)
                {
                    segments.Add(kvp.Value);
                }
            }

            return segments;
        }

        /// <summary>
        /// A null filter accepts any segment, and a given difficulty range passes if the segment is
        /// valid at either end of it. Boosts are always checked.
        /// </summary>
        private bool IsSegmentMatchType(Segment segment, eGameModeStateId type, eBiomeId? biome = null, GameModeState.eTransitionState? transition = null, MinMaxInt? difficulty = null)
        {
            bool isValidType = segment.m_Type == type;
            bool isValidBiome = !biome.HasValue || segment.m_Biome == biome;
            bool isValidTransition = !transition.HasValue || segment.m_TransitionType == transition;
            bool isValidDifficultyRange = !difficulty.HasValue ||
                                          segment.IsValidForDifficulty(difficulty.Value.Min) || segment.IsValidForDifficulty(difficulty.Value.Max);
            bool isValidBoost = segment.IsValidForBoosts();

            return isValidType && isValidBiome && isValidTransition && isValidDifficultyRange && isValidBoost;
        }

        /// <summary>
        /// Prefabs and materials are queued in loading-list order without checks; a duplicate
        /// either does nothing in LoadAsync&lt;T&gt; or only reruns the completion check.
        /// </summary>
        private void AddPrefabsToLoading()
        {
            for (int i = 0; i < m_LoadingList.prefabs.Count; ++i)
            {
                m_LoadingQueue.Enqueue(new LoadingElement(m_LoadingList.prefabs[i], eAssetType.GameObject));
            }
        }

        private void AddMaterialToLoading()
        {
            for (int i = 0; i < m_LoadingList.materials.Count; ++i)
            {
                m_LoadingQueue.Enqueue(new LoadingElement(m_LoadingList.materials[i], eAssetType.Material));
            }
        }

        /// <summary>
        /// Queues the regular segment list without forceLoad.
        /// </summary>
        private void AddSegmentsToLoading()
        {
            AddSegmentsToLoading(m_Segments, false);
        }

        /// <summary>
        /// Queued counterpart of LoadSegmentsComponents, with the same unload, override, spacing
        /// and filter steps, except that each passing segment's entities are enqueued instead of
        /// loaded now. The segment enters the library at queue time, before its entities load.
        /// </summary>
        private void AddSegmentsToLoading(List<string> segments, bool forceLoad = false)
        {
            var completedSingleSpawnSegments = SingletonComponent<FTUXManager>.Instance.CompletedSingleSpawnSegments;
            string formattedPath = string.Empty;
            for (int i = 0; i < segments.Count; ++i)
            {
                formattedPath = FormatPath(segments[i]);
                Segment loadedSegment = Resources.Load<Segment>(formattedPath);

                if (loadedSegment.m_IsSingleSpawn && completedSingleSpawnSegments.Contains(loadedSegment.name))
                {
                    if (!Singleton<SegmentDataManager>.IsInstanceNull)
                    {
                        Singleton<SegmentDataManager>.Instance.UnloadSegment(loadedSegment);
                    }

                    Resources.UnloadAsset(loadedSegment);
                    continue;
                }

                if (m_OverwrittenData.ContainsKey(segments[i]))
                {
                    loadedSegment.m_Difficulty = m_OverwrittenData[segments[i]].Difficulty;
                    if (m_OverwrittenData[segments[i]].BoostsRequired != null)
                    {
                        loadedSegment.m_RequiredUnlockedBoost = m_OverwrittenData[segments[i]].BoostsRequired;
                    }
                    if (m_OverwrittenData[segments[i]].OverrideSegment != null)
                    {
                        loadedSegment = m_OverwrittenData[segments[i]].OverrideSegment;
                    }
                }
                //if this segment is an override of a segment.
                else if (m_OverrittenSegmentMap.ContainsKey(segments[i]))
                {
                    loadedSegment.m_Difficulty = m_OverwrittenData[m_OverrittenSegmentMap[segments[i]]].Difficulty;
                    if (m_OverwrittenData[m_OverrittenSegmentMap[segments[i]]].BoostsRequired != null)
                    {
                        loadedSegment.m_RequiredUnlockedBoost = m_OverwrittenData[m_OverrittenSegmentMap[segments[i]]].BoostsRequired;
                    }
                    if (m_OverwrittenData[m_OverrittenSegmentMap[segments[i]]].OverrideSegment != null)
                    {
                        Debug.LogWarning("Trying to override an already overritten segment with data.");
                    }
                }

                var segmentSpacingList = m_Config.ActiveConfig.SegmentSpacingData;

                if (segmentSpacingList != null && segmentSpacingList.Count > 0)
                {
                    foreach (var item in segmentSpacingList)
                    {
                        if (item.Segments.Contains(segments[i]))
                        {
                            loadedSegment.m_Difficulty = new MinMaxInt(NEVER_SPAWN_DIFFICULTY, NEVER_SPAWN_DIFFICULTY);
                            break;
                        }
                    }
                }

                if ((loadedSegment.IsValidForDifficulty(m_DifficultyRange.Min) 
                        || loadedSegment.IsValidForDifficulty(m_DifficultyRange.Max))
                    && loadedSegment.IsValidForBoosts()
                    || forceLoad)
                {
                    // A name already in the library is logged and skipped; this is where boss
                    // segments queued earlier win over regular ones.
                    if (!m_SegmentLibrary.ContainsKey(loadedSegment.name))
                    {
                        m_SegmentLibrary.Add(loadedSegment.name, loadedSegment);

                        //We only have to load game entities. Game objects, Materials, and texures will be loaded from the entities.
                        for (int k = 0; k < loadedSegment.m_GameEntities.Count; ++k)
                        {
                            // Entity IDs are queued as GameObject, so OnAssetLoaded finds the
                            // GameEntity component on the loaded object.
                            m_LoadingQueue.Enqueue(new LoadingElement(loadedSegment.m_GameEntities[k].m_ID, eAssetType.GameObject));
                        }
                    }
                    else
                    {
                        Debudge.LogWarning("Already contains segment named : " + loadedSegment.name);
                    }
                }
            }
        }

        /// <summary>
        /// Queued counterpart of LoadBossSegments, used when Segment is in the priority list. Boss
        /// prefabs are queued before the entities of the boss's segments. Its segment pass applies
        /// only direct override data and the difficulty and boost checks, without forceLoad, and it
        /// skips existing names without a message.
        /// </summary>
        private void AddUpcomingBossToLoading()
        {
            var segmentsToLoad = new List<string>();

            //If there is an upcoming challenge
            BossData activeBossData = Singleton<BossDataManager>.Instance.GetActiveBoss(false, true);
            bool isLoadingMultiTypeBoss = false;
            List<BossDataManager.eBossSubType> multiType = new List<BossDataManager.eBossSubType>();

            if (activeBossData != null)
            {
                switch (activeBossData.BossType)
                {
                    case BossUtilities.eBossTypes.HELICOPTER:
                        segmentsToLoad = m_HeliSegments;
                        break;
                    case BossUtilities.eBossTypes.MORTAR:
                        segmentsToLoad = m_MortarSegments;
                        break;
                    case BossUtilities.eBossTypes.PLANE:
                        segmentsToLoad = m_PlaneSegments;
                        break;
                    case BossUtilities.eBossTypes.MULTI_TYPE:
                        isLoadingMultiTypeBoss = true;
                        multiType = new List<BossDataManager.eBossSubType>(activeBossData.PhasesVisualType);
                        for (int i = 0; i < activeBossData.Phases.Count; i++)
                        {
                            switch (activeBossData.Phases[i])
                            {
                                case BossUtilities.eBossTypes.HELICOPTER:
                                    segmentsToLoad.AddRange(m_HeliSegments);
                                    break;
                                case BossUtilities.eBossTypes.MORTAR:
                                    segmentsToLoad.AddRange(m_MortarSegments);
                                    break;
                                case BossUtilities.eBossTypes.PLANE:
                                    segmentsToLoad.AddRange(m_PlaneSegments);
                                    break;
                            }
                        }
                        break;
                }

                if (isLoadingMultiTypeBoss)
                {
                    for (int i = 0; i < multiType.Count; i++)
                    {
                        m_LoadedBosses.Add(FormatPath(m_BossPrefabPaths[multiType[i]]));
                        m_LoadingQueue.Enqueue(new LoadingElement(m_BossPrefabPaths[multiType[i]], eAssetType.GameObject));
                    }
                }
                else
                {
                    m_LoadedBosses.Add(FormatPath(m_BossPrefabPaths[activeBossData.BossVisualType]));
                    m_LoadingQueue.Enqueue(new LoadingElement(m_BossPrefabPaths[activeBossData.BossVisualType], eAssetType.GameObject));
                }
            }

            string formattedPath = string.Empty;
            for (int i = 0; i < segmentsToLoad.Count; ++i)
            {
                formattedPath = FormatPath(segmentsToLoad[i]);
                Segment loadedSegment = Resources.Load<Segment>(formattedPath);

                if (m_OverwrittenData.ContainsKey(segmentsToLoad[i]))
                {
                    loadedSegment.m_Difficulty = m_OverwrittenData[segmentsToLoad[i]].Difficulty;
                    if (m_OverwrittenData[segmentsToLoad[i]].BoostsRequired != null)
                    {
                        loadedSegment.m_RequiredUnlockedBoost = m_OverwrittenData[segmentsToLoad[i]].BoostsRequired;
                    }
                    if (m_OverwrittenData[segmentsToLoad[i]].OverrideSegment != null)
                    {
                        loadedSegment = m_OverwrittenData[segmentsToLoad[i]].OverrideSegment;
                    }
                }

                // Difficulty is checked first and boosts second, with the same endpoint rule as
                // elsewhere: only Min and Max of the range are tested.
                if (loadedSegment.IsValidForDifficulty(m_DifficultyRange.Min)
                    || loadedSegment.IsValidForDifficulty(m_DifficultyRange.Max))
                {
                    if (loadedSegment.IsValidForBoosts() && !m_SegmentLibrary.ContainsKey(loadedSegment.name))
                    {
                        m_SegmentLibrary.Add(loadedSegment.name, loadedSegment);

                        //We only have to load game entities. Game objects, Materials, and texures will be loaded from the entities.
                        for (int k = 0; k < loadedSegment.m_GameEntities.Count; ++k)
                        {
                            m_LoadingQueue.Enqueue(new LoadingElement(loadedSegment.m_GameEntities[k].m_ID, eAssetType.GameObject));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// ContextMenu lets this run from the component's menu in the Unity inspector.
        /// </summary>
        [ContextMenu("Unload")]
        public void ForceUnload()
        {
            // The object pools are emptied before any stored asset is released.
            InGameServiceLocator.Instance.GetService<RoadObjectPool>().EmptyAllPools();

            foreach (var asset in m_LoadedAssets)
            {
                // Passes every stored asset to ReferenceCounter with true, and the entries stay in
                // m_LoadedAssets. UnloadFlagged is called explicitly only when ReferenceCounter's
                // UnloadAssetOnZero is false.
                SingletonComponent<ReferenceCounter>.Instance.UnloadAsset(asset.Value, true);
            }

            if (!SingletonComponent<ReferenceCounter>.Instance.UnloadAssetOnZero)
            {
                SingletonComponent<ReferenceCounter>.Instance.UnloadFlagged();
            }
        }
    }
}
