/*
 * Sizes and places three quads, a left grass strip, a road and a right grass strip, so they cover
 * the part of the city biome that lies in the camera view, and hides them when none does. The
 * city's vertical range is built from SegmentSpawner events and moved along with WorldShifter
 * shifts. Awake writes each mesh's sprite-map rectangle into uv2 and uv3 once and assigns a shared
 * material. LateUpdate then rescales the quads, moves this object and rewrites uv from the vertex
 * positions every frame.
 */
namespace TelraTia.BBDrift.GameScene
{
  using UnityEngine;

  /// <summary>
  /// Class responsible to resizing the quads that make the world (at the bottom).
  /// </summary>
  public class WorldQuadResizer : MonoBehaviour
  {
    private const string MATERIAL_PATH = "Materials/Terrain/City/RoadSpriteMap";

    [SerializeField]
    private Transform m_LeftGrass = null;
    [SerializeField]
    private Transform m_RightGrass = null;
    [SerializeField]
    private Transform m_Road = null;
    [SerializeField]
    private SegmentSpawner m_SegmentSpawner = null;

    [SerializeField]
    private float m_Margin = 2f;

    private Camera m_Camera = null;
    private TelraTia.BBDrift.GameModes.eBiomeId m_CurrentBiome;
    /// <summary>
    /// Starts with zero height, so all three quads stay hidden until a city segment spawns.
    /// </summary>
    private MinMaxFloat m_CityRange = new MinMaxFloat(-2000f, -2000f);
    private Mesh m_LeftGrassMesh;
    private Mesh m_RightGrassMesh;
    private Mesh m_RoadMesh;
    private Renderer m_LeftGrassRenderer;
    private Renderer m_RightGrassRenderer;
    private Renderer m_RoadRenderer;
    /// <summary>
    /// Reusable buffer for four vertex UVs; each assignment to mesh.uv copies it, so the next call
    /// can overwrite it.
    /// </summary>
    private Vector2[] m_UV1 = new Vector2[4];
    /// <summary>
    /// Scales the MIN and SIZE rectangles below into the sprite map's texture coordinates.
    /// </summary>
    private readonly Vector2 SPRITE_MAP_TEXTURE_SIZE_SCALE = new Vector2(0.0011709601f, 0.0014705883f);
    private readonly Vector2 GRASS_SIZE = new Vector2(200f, 200f);
    private readonly Vector2 ROAD_SIZE = new Vector2(850f, 100f);
    private readonly Vector2 GRASS_MIN = new Vector2(2, 106f);
    private readonly Vector2 ROAD_MIN = new Vector2(2, 2);

    private void Awake()
    {
      // If no camera manager exists during Awake, m_Camera stays null and LateUpdate does nothing.
      if (CameraManager.IsInstanceNull == false)
      {
        m_Camera = CameraManager.Instance.MainCamera;
      }

      m_SegmentSpawner.SegmentSpawned += OnSegmentSpawned;

      // texture coordinates
      Vector2 grassMin = Vector2.Scale(GRASS_MIN, SPRITE_MAP_TEXTURE_SIZE_SCALE);
      Vector2 grassMax = Vector2.Scale(GRASS_MIN + GRASS_SIZE, SPRITE_MAP_TEXTURE_SIZE_SCALE);
      Vector2 roadMin = Vector2.Scale(ROAD_MIN, SPRITE_MAP_TEXTURE_SIZE_SCALE);
      Vector2 roadMax = Vector2.Scale(ROAD_MIN + ROAD_SIZE, SPRITE_MAP_TEXTURE_SIZE_SCALE);
      Vector2[] minArray = new Vector2[4];
      Vector2[] maxArray = new Vector2[4];
      Vector2[] roadMinArray = new Vector2[4];
      Vector2[] roadMaxArray = new Vector2[4];
      // Every vertex of a quad gets the same rectangle bounds. The arrays hold four entries,
      // matching four-vertex quad meshes.
      for (int index = 0; index < minArray.Length; index++)
      {
        minArray[index] = grassMin;
        maxArray[index] = grassMax;
        roadMinArray[index] = roadMin;
        roadMaxArray[index] = roadMax;
      }

      // set uv2 and uv3
      m_LeftGrassMesh = m_LeftGrass.GetComponentInChildren<MeshFilter>().mesh;
      m_RightGrassMesh = m_RightGrass.GetComponentInChildren<MeshFilter>().mesh;
      m_RoadMesh = m_Road.GetComponentInChildren<MeshFilter>().mesh;
      // MeshFilter.mesh gives each object its own mesh instance, so these writes do not touch the
      // shared asset.
      m_LeftGrassMesh.uv2 = minArray;
      m_LeftGrassMesh.uv3 = maxArray;
      m_RightGrassMesh.uv2 = minArray;
      m_RightGrassMesh.uv3 = maxArray;
      m_RoadMesh.uv2 = roadMinArray;
      m_RoadMesh.uv3 = roadMaxArray;

      // add the material
      m_LeftGrassRenderer = m_LeftGrass.GetComponentInChildren<Renderer>();
      m_RightGrassRenderer = m_RightGrass.GetComponentInChildren<Renderer>();
      m_RoadRenderer = m_Road.GetComponentInChildren<Renderer>();
      Material material = AssetBundleHelper.Instance.GetAssetFromBundle<Material>("bumblebee_resources", MATERIAL_PATH, false);

      // If the bundle has no material, the renderers keep the ones they already have.
      if (material != null)
      {
        m_LeftGrassRenderer.sharedMaterial = material;
        m_RightGrassRenderer.sharedMaterial = material;
        m_RoadRenderer.sharedMaterial = material;
      }

      TelraTia.BBDrift.Common.InGameServiceLocator.Instance.GetService<WorldShifter>().OnWorldShifted += OnWorldShifted;
    }

    private void OnDestroy()
    {
      // The service locator can be gone during teardown, in which case the unsubscribe is skipped.
      if (TelraTia.BBDrift.Common.InGameServiceLocator.IsInstanceNull == false)
      {
        WorldShifter worldShifter = TelraTia.BBDrift.Common.InGameServiceLocator.Instance.GetService<WorldShifter>();

        if (worldShifter != null)
        {
          worldShifter.OnWorldShifted -= OnWorldShifted;
        }
      }
    }

    private void LateUpdate()
    {
      if (m_Camera == null)
      {
        return;
      }

      ResizeAndRepositionQuads();
    }

    private void ResizeAndRepositionQuads()
    {
      // get the height of the city biome
      float cityHeight = Mathf.Max(m_CityRange.Max - m_CityRange.Min, 0f);

      // calculate the camera rectangle and margin
      Vector2 rectSize = Vector2.one;
      // Example: orthographicSize 10, aspect 0.5 and margin 2 give a view of 20 by 10, grown to 24
      // by 14.
      rectSize.y = m_Camera.orthographicSize * 2f;
      rectSize.x = rectSize.y * m_Camera.aspect;
      rectSize += Vector2.one * m_Margin * 2f;

      // get the vertical values of the camera
      MinMaxFloat verticalViewValues = new MinMaxFloat(m_Camera.transform.position.y - rectSize.y / 2f, m_Camera.transform.position.y + rectSize.y / 2f);

      // update the gameObject position to never be inside the camera view
      float posY = verticalViewValues.Min;

      // calculate the grass height
      if (verticalViewValues.Min > m_CityRange.Max || verticalViewValues.Max < m_CityRange.Min)
      {
        // No overlap between the view and the city range, so the quads are hidden below.
        cityHeight = 0;
      }
      else if (verticalViewValues.Min < m_CityRange.Min)
      {
        // The view reaches below the city, including when it contains the whole city. The band
        // starts at the city bottom and ends at the view top or the city top. Example: city 100 to
        // 300 and view 98 to 122 give height 22 placed at 100.
        cityHeight = Mathf.Min(cityHeight, verticalViewValues.Max - m_CityRange.Min);
        posY = m_CityRange.Min;
      }
      else if (verticalViewValues.Max > m_CityRange.Max)
      {
        // The view top is above the city, so the band runs from the view bottom, where it is
        // placed, to the city top.
        cityHeight = Mathf.Min(cityHeight, m_CityRange.Max - verticalViewValues.Min);
      }
      else
      {
        // The view lies inside the city, so the band is the whole view height.
        cityHeight = Mathf.Min(cityHeight, rectSize.y);
      }

      if(cityHeight <= 0)
      {
        m_LeftGrassRenderer.enabled = false;
        m_RightGrassRenderer.enabled = false;
        m_RoadRenderer.enabled = false;

        return;
      }
      
      // Each quad's height becomes the band height. The road keeps its current x scale, and the
      // two grass strips share the remaining view width equally.
      m_LeftGrassRenderer.enabled = true;
      m_RightGrassRenderer.enabled = true;
      m_RoadRenderer.enabled = true;

      // calculate the road width
      float roadWidth = m_Road.localScale.x;

      // update the road scale
      m_Road.localScale = new Vector3(roadWidth, cityHeight, 1f);

      // calculate the grass width
      float grassWidth = (rectSize.x - roadWidth) / 2f;

      // update the grass scale
      m_LeftGrass.localScale = new Vector3(grassWidth, cityHeight, 1f);
      m_RightGrass.localScale = new Vector3(grassWidth, cityHeight, 1f);

      // update the position
      Vector3 pos = transform.position;
      pos.y = posY;
      transform.position = pos;

      // All three quads share m_UV1; each SetUV call fills it and copies it into its mesh before
      // the next call.
      SetUV(m_LeftGrassRenderer.transform, m_LeftGrassMesh, GRASS_SIZE);
      SetUV(m_RightGrassRenderer.transform, m_RightGrassMesh, GRASS_SIZE);
      SetUV(m_RoadRenderer.transform, m_RoadMesh, ROAD_SIZE);

      // difference from slice
      m_UV1[0].x = 0f;
      // Only the road's horizontal UVs are overwritten, to span 0 to 1 across its width. The
      // vertical values left by its SetUV call stay, so this must run after that call.
      m_UV1[1].x = 1f;
      m_UV1[2].x = 1f;
      m_UV1[3].x = 0f;
      m_RoadMesh.uv = m_UV1;
    }

    private void SetUV(Transform parent, Mesh mesh, Vector2 size)
    {
      MeshFactory.GetMeshUVs(ref m_UV1, mesh.vertices, size, parent, 0.02f);
      mesh.uv = m_UV1;
    }

    private void OnSegmentSpawned(int segmentUnitLength, TelraTia.BBDrift.Common.Segment segment, GameObject createdSegment)
    {
      // Starting-state segments are ignored and do not change the remembered biome.
      if (segment.m_Type.CompareTo(TelraTia.BBDrift.GameModes.eGameModeStateId.STARTING_STATE) == 0)
      {
        return;
      }

      // remember the city segment boundaries
      if (segment.m_Biome == TelraTia.BBDrift.GameModes.eBiomeId.CITY)
      {
        // check if previous segment wasn't a city also
        if (m_CurrentBiome != TelraTia.BBDrift.GameModes.eBiomeId.CITY)
        {
          // A city segment after any other biome starts a new range, and consecutive city segments
          // only extend its top. Example: city segments at y 100 and 150, each 50 long, give 100
          // to 200.
          m_CityRange.Min = createdSegment.transform.position.y;
        }

        m_CityRange.Max = createdSegment.transform.position.y + segment.Length;
      }

      // A non-city segment leaves the range in place, so the quads keep covering the last city
      // stretch.
      m_CurrentBiome = segment.m_Biome;
    }

    private void OnWorldShifted(Vector3 distance)
    {
      // modify the ranges accordingly
      m_CityRange.Min += distance.y;
      // The range moves by the same distance as the world, so it stays aligned with the shifted
      // segments.
      m_CityRange.Max += distance.y;
    }
  }
}
