/*
 * Holds one character's settings as a Unity asset: sound keys, raw resource paths for visuals, UI
 * and projectiles, UI sprite keys and colour, tire track points, firing settings and stored
 * collider shapes. The three Load methods each fetch an asset from the "bumblebee_resources"
 * bundle through AssetBundleHelper and pass it to ReferenceCounter.OnAssetLoaded before returning
 * it. LoadColliders takes car, shield and robot 2D colliders from the RoadObjectPool service, or
 * reuses ones from an earlier call. It applies the stored ColliderData to each, attaches them
 * under a given transform and returns them keyed by the public collider key constants.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using UnityEngine;

namespace TelraTia.BBDrift.Character
{
    [CreateAssetMenu(fileName = "CharacterData", menuName = "ScriptableObjects/TBBDrift/CharacterData", order = 2)]
    public class CharacterData : ScriptableObject
    {
        // Public fields
        //=================================================================================
        public CarUtilities.eCars m_Character;

        /// <summary>
        /// The landing sound starts as the DEFAULT_CAR_LANDING_SFX key and changes only if the
        /// asset overrides it.
        /// </summary>
        public string m_JumpLandingSFX = DEFAULT_CAR_LANDING_SFX;
        public float m_EngineSFXStartDelay = 1.1f;

        /// <summary>
        /// The raw paths hidden from the inspector are never used directly; the private properties
        /// below pass them through LoadingManager.FormatPath before any bundle lookup.
        /// </summary>
        [HideInInspector] public string m_VisualTorsoPrefabResourcePath;
        [HideInInspector] public string m_VisualLegsPrefabResourcePath;
        public string m_AnimationPrefix;
        public float m_ShadowOffsetRatio = 1f;
        [HideInInspector] public string m_UIAssetsResourcePath;
        public string m_UIUnderlaySpriteKey;
        public string m_UIOverlaySpriteKey;
        public Color m_UIColor;

        public Vector2 m_LeftTireTrackPosition;
        public Vector2 m_RightTireTrackPosition;

        public Vector4[] m_ExplosionPositionsTimes;
        public float m_RunAnimationSpeed;
        public float m_CarToRobotAnimationSpeed;
        public float m_RobotToCarSpeed;

        public string m_EngineJumpSFX;
        public string m_EngineStartSFX;
        public string m_EngineSFX;
        public string m_CharacterNameSFX;

        [HideInInspector] public string m_ProjectilePrefabPath;
        [HideInInspector] public string m_SpecialProjectilePrefabPath;

        /// <summary>
        /// These are read only by LoadColliders, where each one's type field picks the collider
        /// class and UnboxData copies the stored shape onto the chosen collider.
        /// </summary>
        [HideInInspector] public ColliderData m_CarColliderData;
        [HideInInspector] public ColliderData m_RobotColliderData;
        [HideInInspector] public ColliderData m_ShieldColliderData;
        public float m_ShieldScale;
        [Header("Weapons")]
        [Range(0.1f, 10f)] public float m_ProjectilesPerSeconds;
        public Vector2 m_LeftFiringAnchor = Vector2.zero;
        public bool m_LeftGunEnabled = false;
        public Vector2 m_RightFiringAnchor = Vector2.zero;
        /// <summary>
        /// By default only the right gun is enabled and alternating between anchors is on, so a new
        /// asset fires from the right anchor alone.
        /// </summary>
        public bool m_RightGunEnabled = true;
        public bool m_AlternateBetweenFiringPositions = true;

        private const string BUNDLE_SOURCE_PATH = "Assets/BundleSources/bumblebee_resources/";
        private const string RESOURCE_FOLDER_PATH = "Assets/Resources/";
        private const string DEFAULT_CAR_LANDING_SFX = "TBBO_IG_CarLands";

        /// <summary>
        /// These keys are the only ones LoadColliders puts in its dictionary, and callers must use
        /// them to read the returned colliders.
        /// </summary>
        public const string ROBOT_COLLIDER_KEY = "Robot";
        public const string CAR_COLLIDER_KEY = "Car";
        public const string SHIELD_COLLIDER_KEY = "Shield";

        public CarUtilities.eCars Character => m_Character;
        public string AnimationPrefix => m_AnimationPrefix;
        /// <summary>
        /// Each read formats the raw path again, because the result is not cached.
        /// </summary>
        private string VisualTorsoResourcePath => LoadingManager.FormatPath(m_VisualTorsoPrefabResourcePath); 
        private string VisualLegsResourcePath => LoadingManager.FormatPath(m_VisualLegsPrefabResourcePath);
        private string UIAssetsResourcePath => LoadingManager.FormatPath(m_UIAssetsResourcePath);
        public string SpecialProjectilePrefabPath => LoadingManager.FormatPath(m_SpecialProjectilePrefabPath);
        public string ProjectilePrefabPath => LoadingManager.FormatPath(m_ProjectilePrefabPath);
        public float ShieldScale => m_ShieldScale;
        public string UIUnderlaySpriteKey => m_UIUnderlaySpriteKey;
        public string UIOverlaySpriteKey => m_UIOverlaySpriteKey;
        public Color UIColor => m_UIColor;

        // Public methods
        //=================================================================================
        public GameObject LoadTorsoVisuals()
        {
            // The loaded object is passed to ReferenceCounter right away, so every load made
            // through these methods is recorded there.
            GameObject go = AssetBundleHelper.Instance.GetAssetFromBundle<GameObject>("bumblebee_resources", VisualTorsoResourcePath, false);
            SingletonComponent<ReferenceCounter>.Instance.OnAssetLoaded(go);
            return go;
        }
        
        public GameObject LoadLegsVisuals()
        {
            GameObject go = AssetBundleHelper.Instance.GetAssetFromBundle<GameObject>("bumblebee_resources", VisualLegsResourcePath, false);
            SingletonComponent<ReferenceCounter>.Instance.OnAssetLoaded(go);
            return go;
        }
        
        /// <summary>
        /// Same steps as the visual loaders, but the lookup uses the UI path and is typed as
        /// AlriLixAtlasData.
        /// </summary>
        public AlriLixAtlasData LoadAtlas()
        {
            AlriLixAtlasData go = AssetBundleHelper.Instance.GetAssetFromBundle<AlriLixAtlasData>("bumblebee_resources", UIAssetsResourcePath, false);
            SingletonComponent<ReferenceCounter>.Instance.OnAssetLoaded(go);
            return go;
        }

        /// <summary>
        /// Passing back the dictionary from an earlier call lets colliders of the right type be
        /// reused instead of taken from the pool again.
        /// </summary>
        public Dictionary<string, Collider2D> LoadColliders(Transform parent, Dictionary<string, Collider2D> loadedColliders = null)
        {
            // If no InGameServiceLocator exists there is no pool, so the method returns null and
            // leaves any passed dictionary unchanged.
            if (!InGameServiceLocator.IsInstanceNull)
            {
                RoadObjectPool pool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();

                // A passed dictionary is reused only if it holds exactly three entries. Otherwise
                // a new one with three null slots replaces it. For example, a dictionary holding
                // two colliders gets a fresh dictionary, and those two colliders are not in the
                // result.
                if (loadedColliders == null || loadedColliders.Count != 3)
                {
                    loadedColliders = new Dictionary<string, Collider2D>()
                    {
                        {CAR_COLLIDER_KEY, null},
                        {SHIELD_COLLIDER_KEY, null},
                        {ROBOT_COLLIDER_KEY, null}
                    };
                }

                // An existing car collider is kept only if its class matches the stored type. For
                // example, a BoxCollider2D slot with CircleCollider2D data gets a new circle from
                // the pool, and the box is no longer referenced by the dictionary.
                switch (m_CarColliderData.type)
                {
                    case eColliderType.EdgeCollider2D:
                        if (loadedColliders[CAR_COLLIDER_KEY] == null || !(loadedColliders[CAR_COLLIDER_KEY] is EdgeCollider2D))
                        {
                            loadedColliders[CAR_COLLIDER_KEY] = pool.GetEdgeCollider2D();
                        }

                        m_CarColliderData.UnboxData(loadedColliders[CAR_COLLIDER_KEY]);
                        break;
                    case eColliderType.BoxCollider2D:
                        if (loadedColliders[CAR_COLLIDER_KEY] == null || !(loadedColliders[CAR_COLLIDER_KEY] is BoxCollider2D))
                        {
                            loadedColliders[CAR_COLLIDER_KEY] = pool.GetBoxCollider2D();
                        }

                        m_CarColliderData.UnboxData(loadedColliders[CAR_COLLIDER_KEY]);
                        break;
                    case eColliderType.CircleCollider2D:
                        if (loadedColliders[CAR_COLLIDER_KEY] == null || !(loadedColliders[CAR_COLLIDER_KEY] is CircleCollider2D))
                        {
                            loadedColliders[CAR_COLLIDER_KEY] = pool.GetCircleCollider2D();
                        }

                        m_CarColliderData.UnboxData(loadedColliders[CAR_COLLIDER_KEY]);
                        break;
                    case eColliderType.PolygonCollider2D:
                        if (loadedColliders[CAR_COLLIDER_KEY] == null || !(loadedColliders[CAR_COLLIDER_KEY] is PolygonCollider2D))
                        {
                            loadedColliders[CAR_COLLIDER_KEY] = pool.GetPolygonCollider2D();
                        }

                        m_CarColliderData.UnboxData(loadedColliders[CAR_COLLIDER_KEY]);
                        break;
                }

                // The shield always uses a CircleCollider2D. m_ShieldColliderData.type is not
                // checked, so the shield data must describe a circle.
                if (loadedColliders[SHIELD_COLLIDER_KEY] == null || !(loadedColliders[SHIELD_COLLIDER_KEY] is CircleCollider2D))
                {
                    loadedColliders[SHIELD_COLLIDER_KEY] = pool.GetCircleCollider2D();
                }

                m_ShieldColliderData.UnboxData(loadedColliders[SHIELD_COLLIDER_KEY]);

                // The robot collider follows the same keep-or-replace rule as the car collider
                // above.
                switch (m_RobotColliderData.type)
                {
                    case eColliderType.EdgeCollider2D:
                        if (loadedColliders[ROBOT_COLLIDER_KEY] == null || !(loadedColliders[ROBOT_COLLIDER_KEY] is EdgeCollider2D))
                        {
                            loadedColliders[ROBOT_COLLIDER_KEY] = pool.GetEdgeCollider2D();
                        }

                        m_RobotColliderData.UnboxData(loadedColliders[ROBOT_COLLIDER_KEY]);
                        break;
                    case eColliderType.BoxCollider2D:
                        if (loadedColliders[ROBOT_COLLIDER_KEY] == null || !(loadedColliders[ROBOT_COLLIDER_KEY] is BoxCollider2D))
                        {
                            loadedColliders[ROBOT_COLLIDER_KEY] = pool.GetBoxCollider2D();
                        }

                        m_RobotColliderData.UnboxData(loadedColliders[ROBOT_COLLIDER_KEY]);
                        break;
                    case eColliderType.CircleCollider2D:
                        if (loadedColliders[ROBOT_COLLIDER_KEY] == null || !(loadedColliders[ROBOT_COLLIDER_KEY] is CircleCollider2D))
                        {
                            loadedColliders[ROBOT_COLLIDER_KEY] = pool.GetCircleCollider2D();
                        }

                        m_RobotColliderData.UnboxData(loadedColliders[ROBOT_COLLIDER_KEY]);
                        break;
                    case eColliderType.PolygonCollider2D:
                        if (loadedColliders[ROBOT_COLLIDER_KEY] == null || !(loadedColliders[ROBOT_COLLIDER_KEY] is PolygonCollider2D))
                        {
                            loadedColliders[ROBOT_COLLIDER_KEY] = pool.GetPolygonCollider2D();
                        }

                        m_RobotColliderData.UnboxData(loadedColliders[ROBOT_COLLIDER_KEY]);
                        break;
                }

                // Assigning transform.parent keeps the world position, so localPosition is zeroed
                // afterwards to put each collider on the parent's origin. Activation comes last,
                // after the shape has been applied.
                loadedColliders[ROBOT_COLLIDER_KEY].transform.parent = parent;
                loadedColliders[ROBOT_COLLIDER_KEY].transform.localPosition = Vector3.zero;
                loadedColliders[ROBOT_COLLIDER_KEY].gameObject.SetActive(true);
                loadedColliders[CAR_COLLIDER_KEY].transform.parent = parent;
                loadedColliders[CAR_COLLIDER_KEY].transform.localPosition = Vector3.zero;
                loadedColliders[CAR_COLLIDER_KEY].gameObject.SetActive(true);
                loadedColliders[SHIELD_COLLIDER_KEY].transform.parent = parent;
                loadedColliders[SHIELD_COLLIDER_KEY].transform.localPosition = Vector3.zero;
                loadedColliders[SHIELD_COLLIDER_KEY].gameObject.SetActive(true);

                // The same dictionary object comes back when it was reused, so a caller can keep
                // passing it in on later calls.
                return loadedColliders;
            }

            return null;
        }
    }
}
