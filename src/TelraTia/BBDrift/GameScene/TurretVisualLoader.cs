/*
 * Attaches a pooled turret visual under a configured anchor and later hands it back to the pool.
 * LoadVisual fetches the object for the chosen visual type from the RoadObjectPool and resets its
 * transform under m_VisualAnchor. It also caches the visual's color ramp, visibility updater and
 * first RotatingAnchor child for other code to read. UnloadVisual returns the object to the pool
 * under the same path and clears the loaded state. The component also runs in edit mode, where
 * LoadVisual can be called from the context menu.
 */
namespace TelraTia.BBDrift.GameScene
{
  using Common;
  using Extensions;
  using System.Collections.Generic;
  using UnityEngine;

  /// <summary>
  /// Helper class for loading turret visuals
  /// </summary>
  [ExecuteInEditMode]
  public class TurretVisualLoader : MonoBehaviour
  {
    public enum eVisualType
    {
      BLASTER,
      DOUBLE_BLASTER,
      WALL
    }

    protected const string ROTATING_ANCHOR_ID = "RotatingAnchor";

    /// <summary>
    /// Pool keys per visual type; VisualPath falls back to an empty string for a type missing here.
    /// </summary>
    protected Dictionary<eVisualType, string> VISUAL_TYPE_PATHS = new Dictionary<eVisualType, string>() 
    { 
      { eVisualType.BLASTER, "Prefabs/TurretVisuals/Turret_Blaster" },
      { eVisualType.DOUBLE_BLASTER, "Prefabs/TurretVisuals/Turret_Double_Blaster" },
      { eVisualType.WALL, "Prefabs/TurretVisuals/Turret_Wall" }
    };

    [SerializeField]
    private eVisualType m_VisualType;

    [Space]
    [SerializeField]
    private Transform m_VisualAnchor;
    private Transform m_RotatingAnchor;
    private GameObject m_VisualObject;
    private ProgressionColorRamp m_ProgressionRamp;
    private VisibilityUpdater m_VisibilityUpdater;

    /// <summary>
    /// Set only after a visual was found and attached.
    /// </summary>
    private bool m_IsLoaded = false;

    /// <summary>
    /// Accessor for rotating anchor transform
    /// </summary>
    public Transform RotatingAnchor
    {
      get { return m_RotatingAnchor; }
    }

    /// <summary>
    /// Accessor for geo's progression ramp
    /// </summary>
    public ProgressionColorRamp ProgressionRamp
    {
      get { return m_ProgressionRamp; }
    }

    /// <summary>
    /// Accessor for geo's visibility updater
    /// </summary>
    public VisibilityUpdater VisibilityUpdater
    {
      get { return m_VisibilityUpdater; }
    }

    /// <summary>
    /// Accessor for turret visual loaded state
    /// </summary>
    public bool IsLoaded
    {
      get { return m_IsLoaded; }
    }

    /// <summary>
    /// Accessor for visual path
    /// </summary>
    protected string VisualPath
    {
      get 
      { 
        if (VISUAL_TYPE_PATHS.ContainsKey(m_VisualType))
        {
          return VISUAL_TYPE_PATHS[m_VisualType];
        }
        
        return string.Empty;
      }
    }

    private void Awake()
    {
    }

    /// <summary>
    /// Required for non ExecuteInEdittor calls as well as during play/edittor
    /// </summary>
    [ContextMenu("Load Visual")]
    public void LoadVisual()
    {
      // Outside the editor a loaded visual is not fetched again. In the editor the guard is
      // skipped, so each call fetches and attaches another object.
      if (!m_IsLoaded || Application.isEditor)
      {
        // With no anchor set nothing is loaded and IsLoaded stays false.
        if (m_VisualAnchor != null)
        {
          #region Visual Load
          m_VisualObject = InGameServiceLocator.Instance.GetService<RoadObjectPool>().GetGameObject(VisualPath);

          if (m_VisualObject != null)
          {
            // Texture references are loaded only in play mode.
            if (Application.isPlaying)
            {
              AtlasReference atlasReference = m_VisualObject.GetComponent<AtlasReference>();

              if (atlasReference != null)
              {
                atlasReference.LoadTextureReferences();
              }
            }

            // The transform is reset after parenting so the visual sits exactly at the anchor,
            // whatever state the pooled object had.
            m_VisualObject.transform.parent = m_VisualAnchor;
            m_VisualObject.transform.localPosition = Vector3.zero;
            m_VisualObject.transform.localScale = Vector3.one;
            m_VisualObject.transform.localRotation = Quaternion.identity;
            // Passing true includes inactive children in the search.
            m_ProgressionRamp = m_VisualObject.GetComponentInChildren<ProgressionColorRamp>(true);
            m_VisibilityUpdater = m_VisualObject.GetComponentInChildren<VisibilityUpdater>(true);
          #region RotatingAnchor
            List<Transform> rotatingAnchors = new List<Transform>();
            m_VisualObject.transform.FindChildrenByName(ref rotatingAnchors, ROTATING_ANCHOR_ID, true);

            // Only the first match is used; with none, m_RotatingAnchor keeps its previous value.
            if(rotatingAnchors.Count > 0)
            {
              m_RotatingAnchor = rotatingAnchors[0];
              m_RotatingAnchor.localRotation = Quaternion.identity;
            }
          #endregion
            m_IsLoaded = true;
          }
          else
          {
            Debudge.LogError("Could not find turret visual to load.");
          }
          #endregion
        }
      }
    }

    /// <summary>
    /// Releases references to any content that is added to the RoadObjectPool
    /// </summary>
    public void UnloadVisual()
    {
      if (m_VisualObject != null)
      {
        #region Visual Release
        AtlasReference atlasReference = m_VisualObject.GetComponent<AtlasReference>();

        if (atlasReference != null)
        {
          atlasReference.UnloadTextureReferences();
        }

        // The locator or pool may already be gone during teardown. The object is then not
        // released, but the references are still cleared.
        if (!TelraTia.BBDrift.Common.InGameServiceLocator.IsInstanceNull)
        {
          RoadObjectPool roadObjectPool = TelraTia.BBDrift.Common.InGameServiceLocator.Instance.GetService<RoadObjectPool>();

          if (roadObjectPool != null)
          {
            // The key is recomputed from m_VisualType, so the type must match the one used in
            // LoadVisual for the object to go back under the right entry.
            roadObjectPool.ReleaseGameObject(VisualPath, m_VisualObject);
          }
        }

        m_VisualObject = null;
        m_IsLoaded = false;
        m_RotatingAnchor = null;
        #endregion
      }
    }
  }
}
