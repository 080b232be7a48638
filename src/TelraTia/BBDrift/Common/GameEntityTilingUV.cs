/*
 * Builds strip meshes along a Bezier path made from the serialized control points, one strip per
 * entry in m_UV_Key, laid side by side across the path. InternalInit loads the shared tiling table
 * once, takes pooled mesh holders and builds each strip's vertices. SetUVs then supplies a start
 * distance per strip. Once the entity is initialized, AssignUvs sets materials and UVs, records
 * where each strip's tiling ends so a following entity can continue from it, and builds a shadow
 * from the edge vertices. OnRemoved returns the holders and shadow to the pool and drops the
 * cached path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// Holds and controls tiling UVs.
    /// </summary>
    public class GameEntityTilingUV : GameEntity
    {
        /// <summary>
        /// Passed through LoadingManager.FormatPath before Resources.Load; loaded once per run
        /// because the table is static.
        /// </summary>
        public const string TILING_DATA_ASSET_PATH = "Assets/Resources/DynamicConfigs/TilingMaterialData.asset";
        public enum eTilingType
        {
            EMPTY,
            SidewalkLeft,
            SidewalkRight,
            ForestLeft,
            ForestRight,
            ConcreteBarrierLeft,
            ConcreteBarrierRight,
            Grass,
            Dirt,
            WhiteLine,
            Road,
            BaseWallLeft,
            TreeLeft,
            TreeRight,
            ForestRoadGrass,
            BaseFloor,
            BaseOuterWall,
            CliffRight,
            YellowLine,
            LightMud,
            ForestWallLeft,
            ForestWallRight,
            ForestRoad,
            BaseWallRight,
            Cliff01Left,
            Cliff01Right,
            Cliff01Left_Shadow,
			RiverPatern,
            AutoboBaseFloor
        }

        /// <summary>
        /// Default for m_TilingDistance, the tiling distance used for path-based UVs.
        /// </summary>
        private const float MESH_TILING_DISTANCE = 1f;
        /// <summary>
        /// Vertex count across each strip, used for its vertices, triangles and path-based UVs.
        /// </summary>
        private const int NUM_VERTICES_WIDE = 2;
        /// <summary>
        /// Added twice to the shadow's z: with a first-strip m_ZDepth of 0.1, the shadow sits at
        /// 0.05 + 0.1 + 0.05 = 0.2.
        /// </summary>
        private const float SHADOW_DEPTH = 0.05f;

        public const string WIDTH_KEY = "WIDTH_KEY";
        public const string FLIP_KEY = "FLIP_KEY";
        public const string MIRROR_KEY = "MIRROR_KEY";
        public const string LENGTH_KEY = "LENGTH_KEY";
        /// <summary>
        /// Bool entity data: true lays strips by decreasing offset across the path instead of
        /// increasing.
        /// </summary>
        public const string ORDER_FLIPPED_KEY = "ORDER_LAYER_FLIPPED_KEY";

        /// <summary>
        /// Static, so every instance shares one table, filled by the first InternalInit.
        /// </summary>
        public static Dictionary<eTilingType, TilingMaterialData.TilingData> m_TilingDataDictionary;
        
        [SerializeField]
        protected Vector2[] m_ControlPoints;
        [SerializeField]
        protected float m_TilingDistance = MESH_TILING_DISTANCE;
        [SerializeField]
        protected Color m_MeshColor = Color.white;

        /// <summary>
        /// Index-aligned with m_UV_Key: AssignUvs loads the material for strip i from the key at i.
        /// </summary>
        [ReadOnly]
        public List<string> m_MaterialKeys = new List<string>();
        public List<eTilingType> m_UV_Key = new List<eTilingType>();

        /// <summary>
        /// Per-strip lists with one entry per m_UV_Key entry found in the tiling table, in key
        /// order; rebuilt by InternalInit.
        /// </summary>
        protected List<float> m_EndUVs = new List<float>();
        protected List<float> m_StartUVs = new List<float>();
        protected List<GameObject> m_MeshHolders = new List<GameObject>();
        protected List<MeshRenderer> m_Renderers = new List<MeshRenderer>();
        protected List<MeshFilter> m_MeshFilters = new List<MeshFilter>();

        /// <summary>
        /// Built on the first GetPathPoints call and kept until OnRemoved clears it.
        /// </summary>
        protected PathPoints m_Path;

        protected bool m_UVsSet;

        public float PathLength
        {
            get
            {
                // Builds and caches the path on first use.
                GetPathPoints();
                return m_Path.Length;
            }
        }

        public string GetUVKey(int index)
        {
            // Out of range returns the same text as eTilingType.EMPTY.ToString().
            if (m_UV_Key.Count <= index)
            {
                return "EMPTY";
            }
            return m_UV_Key[index].ToString();
        }

        /// <summary>
        /// This function gets the the d value in the UV parameters for each mesh for this entity.
        /// Entities know their own scale, so the meshes are required to be send to it and must
        /// all be set when called (SetUVs).
        /// </summary>
        /// <param name="index">The index for the child entity.</param>
        /// <returns>End UV Value</returns>
        public float GetEndUVs(int index)
        {
            // Returns 0 with a logged error until AssignUvs has run, or when index is past the
            // stored list.
            if (!m_UVsSet || m_EndUVs.Count <= index)
            {
                Debudge.LogError(DEBUDGE_GAME_ENTITY_TAG, "UVs are not set! Please make sure to set the UVs before getting the end result.");
                return 0f;
            }
            return m_EndUVs[index];
        }

        public float TilingDistance
        {
            get
            {
                return m_TilingDistance;
            }
        }

        public void SetUVs(float startY,int index)
        {
            // index must already exist in m_StartUVs, which InternalInit fills.
            m_StartUVs[index] = startY;
            if (m_IsInitialized)
            {
                AssignUvs();
            }
            else
            {
                // Removing before adding keeps a single subscription when SetUVs is called several
                // times before init, so AssignUvs runs once on init using the latest start values.
                m_OnInitialized -= AssignUvs;
                m_OnInitialized += AssignUvs;
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            // Base removal runs first; renderers are then detached from the colorizer set before
            // their holders go back to the pool.
            for (int i = 0; i < m_Renderers.Count; ++i)
            {
                if (m_Colorizeables != null)
                {
                    m_Colorizeables.RemoveRenderer(m_Renderers[i]);
                }
            }

            for (int i = 0; i < m_MeshHolders.Count; ++i)
            {
                if (m_MeshHolders[i] != null)
                {
                    // The release covers both strip holders and the shadow that GenerateShadow
                    // adds to this list.
                    RoadObjectPool.ReleaseRegularMesh(m_MeshHolders[i]);
                    m_MeshHolders[i] = null;
                }
            }
            m_MeshHolders.Clear();
            // Clearing makes the next GetPathPoints rebuild the path from current data.
            m_Path = null;
        }

        public PathPoints GetPathPoints()
        {
            // Copies the points so the straight-path rewrite below leaves m_ControlPoints
            // untouched.
            Vector2[] points = new Vector2[m_ControlPoints.Length];
            for (int i = 0; i != m_ControlPoints.Length; ++i)
            {
                points[i] = m_ControlPoints[i];
            }
            int divisor = 50;

            // A path counts as straight when the average x of the control points equals the first
            // point's x; this branch reads points[3], so it needs at least four points.
            if (m_ControlPoints.Average(x => x.x) == points[0].x)
            {
                // Straight path
                // Scale it!
                float scale = 1f;

                // LENGTH_KEY acts as a length multiplier; children are stretched on y by the same
                // factor.
                if(Data[LENGTH_KEY] != null && Data[LENGTH_KEY] is float)
                {
                    scale = (float)Data[LENGTH_KEY];
                }

                for (int i = 0; i != m_ChildEntities.Count; ++i)
                {
                    Vector3 oldScale = m_ChildEntities[i].transform.localScale;
                    oldScale.y = scale;
                    m_ChildEntities[i].transform.localScale = oldScale;
                }

                // Worked: with points[0].y 0, points[3].y 4 and scale 2, origScaleDist is 8, so
                // the inner points move to y 2 and 6 and the end point to y 8.
                float origScaleDist = scale * (points[3].y - points[0].y);

                // Overwrite control points
                points[3] = new Vector2(points[3].x, points[0].y + (0.25f * 4.0f * origScaleDist)); //end
                points[1] = new Vector2(points[1].x, points[0].y + (0.25f * origScaleDist)); // second
                points[2] = new Vector2(points[2].x, points[0].y + (0.75f * origScaleDist)); // third
                // Divisor passed to OptimizedBezierPath.GetPath: 2 for straight paths, 50
                // otherwise.
                divisor = 2;
            }

            // Points and child scales are recomputed on every call, but a path already cached is
            // returned unchanged.
            if (m_Path == null)
            {
                m_Path = OptimizedBezierPath.GetPath(points, divisor);
            }
            return m_Path;
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            if (m_TilingDataDictionary == null)
            {
                string assetPath = LoadingManager.FormatPath(TILING_DATA_ASSET_PATH);
                m_TilingDataDictionary = Resources.Load<TilingMaterialData>(assetPath).GetTilingData();
            }
            // Children are initialized with this entity's Colorizer before any strip is built.
            for (int i = 0; i != m_ChildEntities.Count; ++i)
            {
                m_ChildEntities[i].Initialize(Colorizer);
            }
            // Lists are cleared because a removed entity can be initialized again.
            m_StartUVs.Clear();
            m_EndUVs.Clear();
            m_MeshFilters.Clear();
            m_MeshHolders.Clear();
            m_Renderers.Clear();

            float offset = 0;
            PathPoints path = GetPathPoints();
            // Direction at the path start; its perpendicular (y, -x) is the axis along which
            // strips are shifted.
            Vector3 dirOnPath = path.GetDirectionOnPath(0);
            bool flip = false;
            if (Data[ORDER_FLIPPED_KEY] != null)
            {
                flip = (bool)Data[ORDER_FLIPPED_KEY];
            }

            // offset tracks each strip's centre across the path, moving by half a width before and
            // after each strip so neighbours touch; left and right offsets pull strips into
            // overlap, and self offsets shift them. Worked, not flipped, no extra offsets: strip 0
            // of width 2 is centred at 0 and leaves offset at 1; strip 1 of width 4 adds 2 to sit
            // at 3, spanning 1 to 5 against strip 0's edge.
            for (int i = 0; i < m_UV_Key.Count; ++i)
            {
                if (m_TilingDataDictionary.ContainsKey(m_UV_Key[i]))
                {
                    TilingMaterialData.TilingData data = m_TilingDataDictionary[m_UV_Key[i]];
                    m_StartUVs.Add(0);
                    m_EndUVs.Add(1);

                    GameObject meshHolder = RoadObjectPool.GetRegularMesh();
                    meshHolder.transform.parent = transform;
                    meshHolder.transform.localPosition = Vector3.zero;
                    meshHolder.transform.localEulerAngles = Vector3.zero;
                    meshHolder.transform.localScale = Vector3.one;
                    m_MeshHolders.Add(meshHolder);

                    MeshFilter mf = meshHolder.GetComponent<MeshFilter>();
                    MeshRenderer mr = meshHolder.GetComponent<MeshRenderer>();

                    m_MeshFilters.Add(mf);
                    m_Renderers.Add(mr);

                    // Determine small changes in offset
                    if (i > 0)
                    {
                        if (flip)
                        {
                            offset -= data.m_Width / 2f;
                            offset += data.m_RightOffset;
                        }
                        else
                        {
                            offset += data.m_Width / 2f;
                            offset -= data.m_LeftOffset;
                        }
                    }

                    // Use self offsets
                    if (m_UV_Key.Count > 1)
                    {
                        if (flip)
                        {
                            offset -= data.m_SelfOffset;
                        }
                        else
                        {
                            offset += data.m_SelfOffset;
                        }
                    }
                    else
                    {
                        // A lone strip uses its singular offset in place of the self offset.
                        offset += data.m_SingularOffset;
                    }

                    Color meshColor = m_MeshColor;

                    // Any ramp colour other than the default replaces the serialized mesh colour.
                    if (data.m_RampColor != default(Color))
                    {
                        meshColor = data.m_RampColor;
                    }

                    // Actually set the mesh
                    CalculateMesh(path, mf.mesh, i, offset, data, meshColor);

                    // The holder sits at offset along the perpendicular, at the strip's z depth
                    // from the table.
                    Vector3 oldPos = new Vector3(dirOnPath.y, -dirOnPath.x, 0f) * offset;
                    oldPos.z = data.m_ZDepth;
                    meshHolder.transform.localPosition = oldPos;

                    // Use self offsets
                    if (flip)
                    {
                        offset -= data.m_Width / 2f;
                        offset += data.m_LeftOffset;
                        offset -= data.m_SelfOffset;
                    }
                    else
                    {
                        offset += data.m_Width / 2f;
                        offset -= data.m_RightOffset;
                        offset += data.m_SelfOffset;
                    }

                    // An EMPTY key still gets a mesh when the table holds an entry for it; only an
                    // error is logged.
                    if (m_UV_Key[i] == eTilingType.EMPTY)
                    {
                        Debudge.LogErrorFormat(DEBUDGE_GAME_ENTITY_TAG, "Entity: {0} has a UV_KEY set to Empty.", gameObject.name);
                    }
                }
                else
                {
                    // A missing key gets no mesh and no entries in the per-strip lists.
                    Debudge.LogErrorFormat(DEBUDGE_GAME_ENTITY_TAG, "Key {0} not found in tiling Material Data. From {1}", m_UV_Key[i].ToString(), gameObject.name);
                }
            }
        }

        protected void AssignUvs()
        {
            for (int i = 0; i < m_UV_Key.Count; ++i)
            {
                // A missing material logs and ends the loop, so later strips get no material or
                // UVs in this pass.
                if (!m_LoadedResources.ContainsKey(m_MaterialKeys[i]))
                {
                    Debudge.LogErrorFormat(DEBUDGE_GAME_ENTITY_TAG, "Cannot find material {0} in loaded resources of entity {1}", m_MaterialKeys[i], ID);
                    break;
                }

                m_Renderers[i].material = m_LoadedResources[m_MaterialKeys[i]] as Material;
                TilingMaterialData.TilingData data = null;
                bool swapAxis = false;
                if (m_TilingDataDictionary.ContainsKey(m_UV_Key[i]))
                {
                    data = m_TilingDataDictionary[m_UV_Key[i]];
                    // The axis swap applies only when the strip uses a sprite map.
                    swapAxis = data.m_UseSpriteMap && data.m_SwapAxis;
                }

                // Positive world tiling on both axes derives UVs from vertex positions through
                // this transform; otherwise UVs run along the path with m_TilingDistance and the
                // FLIP_KEY value, which must be stored as a bool.
                if (data != null && data.m_WorldUVTiling.x > 0 && data.m_WorldUVTiling.y > 0)
                {
                    m_MeshFilters[i].mesh.uv = GetMeshUV(m_StartUVs[i], GetPathPoints().Length, data.m_WorldUVTiling, m_MeshFilters[i].mesh, i);
                }
                else
                {
                    m_MeshFilters[i].mesh.uv = GetMeshUV(m_StartUVs[i], GetPathPoints(), false, false, m_TilingDistance, NUM_VERTICES_WIDE, (bool)Data[FLIP_KEY], i, swapAxis);
                }

                // Sprite-map strips also get uv2 and uv3, carrying the same min and max on every
                // vertex.
                if (data != null && data.m_UseSpriteMap)
                {
                    AssignExtraUVs(m_MeshFilters[i].mesh, data);
                }

                // Each renderer joins the colorizer set, and its materials are registered with the
                // Colorizer.
                if (m_Colorizeables != null)
                {
                    m_Colorizeables.AddRenderer(m_Renderers[i]);
                    m_Colorizeables.UpdateMaterials();
                    Colorizer.AddColorizeMaterials(m_Colorizeables.Materials);
                }
            }
            m_UVsSet = true;
            // The shadow is built from m_EdgeVertices only after every strip has its UVs.
            GenerateShadow(m_EdgeVertices);
        }

        protected void AssignExtraUVs(Mesh mesh, TilingMaterialData.TilingData data)
        {
            Vector2[] uv2 = new Vector2[mesh.vertexCount];
            Vector2[] uv3 = new Vector2[mesh.vertexCount];
            for (int i = 0; i < uv2.Length; ++i)
            {
                uv2[i] = data.m_UVMin;
                uv3[i] = data.m_UVMax;
            }
            mesh.uv2 = uv2;
            mesh.uv3 = uv3;
        }

        protected override GameObject GenerateShadow(Vector3[] edgeVertices)
        {
            // No edge vertices means no shadow, and null is returned.
            if (edgeVertices == null || edgeVertices.Length == 0)
            {
                return null;
            }

            List<Vector3> vertices = new List<Vector3>();

            // The total height of the used texture UVs in world space.
            float uvHeight = m_ControlPoints[m_ControlPoints.Length - 1].y - m_ControlPoints[0].y;

            // Where the shadow should start in UV world space.
            float offsetY = UnityEngine.Application.isEditor && !UnityEngine.Application.isPlaying ? 0f : m_StartUVs[0] % uvHeight;
            // With start UV 6 and uvHeight 4, offsetY above is 2 (0 in the editor outside play
            // mode); with LENGTH_KEY 2, endY is 8.
            float endY = uvHeight;

            if (Data[LENGTH_KEY] != null && Data[LENGTH_KEY] is float)
            {
                // Convert to scale
                endY *= (float)Data[LENGTH_KEY];
            }
            Vector3 offset = new Vector3(0, -offsetY, 0); // Subtract the shadow's offset to force it to always start from the texture's start position.
            int edgeIndex = 0;

            // Walks the edge vertices cyclically, shifted by offset, until the last added vertex
            // reaches endY; each lap through the list raises offset by uvHeight.
            while (vertices.Count == 0 || vertices[vertices.Count - 1].y < endY)
            {
                if (vertices.Count == 0) // First loop or we are currently starting the shadow
                {
                    // Vertices below offsetY are skipped; the first one at or above it starts the
                    // shadow, preceded by an interpolated vertex exactly at offsetY, which the
                    // offset moves to y 0.
                    if (edgeVertices[edgeIndex].y >= offsetY)
                    {
                        // Create a vertex between the previous and the current edge vertex.
                        if (edgeIndex > 0)
                        {
                            float subAmount = (offsetY - edgeVertices[edgeIndex - 1].y) / (edgeVertices[edgeIndex].y - edgeVertices[edgeIndex - 1].y);
                            vertices.Add(Vector3.Lerp(edgeVertices[edgeIndex - 1], edgeVertices[edgeIndex], subAmount) + offset);
                        }

                        vertices.Add(edgeVertices[edgeIndex] + offset);
                    }
                }
                else // Otherwise we're going through a loop
                {
                    // If we've got an edge above our end, find a vertex between this and the previous
                    if (edgeVertices[edgeIndex].y + offset.y >= endY)
                    {
                        // On wrap, the previous vertex is the last in the list; offset has already
                        // been raised, so uvHeight is taken back off it.
                        Vector3 prevVtx = edgeVertices[edgeIndex - 1 >= 0 ? edgeIndex - 1 : edgeVertices.Length - 1] + offset;
                        if (edgeIndex == 0)
                        {
                            prevVtx.y -= uvHeight;
                        }

                        Vector3 currVtx = edgeVertices[edgeIndex] + offset;

                        float diff = currVtx.y - prevVtx.y;
                        // A flat step (diff 0) takes the previous vertex as the end point.
                        float sub = diff == 0 ? 0 : (endY - prevVtx.y) / diff;
                        Vector3 lerp = Vector3.Lerp(prevVtx, currVtx, sub);

                        vertices.Add(lerp);

                        // When the end point is not at the last edge vertex's x, a vertex at that
                        // x and endY closes the outline.
                        if (Mathf.Abs(edgeVertices[edgeVertices.Length - 1].x - lerp.x) > float.Epsilon)
                        {
                            // Connect to start
                            vertices.Add(new Vector3(edgeVertices[edgeVertices.Length - 1].x, endY, edgeVertices[edgeVertices.Length-1].z));
                        }
                        break;
                    }

                    // Otherwise, add the edge to the shadow.
                    vertices.Add(edgeVertices[edgeIndex] + offset);
                }

                // When during the first loop we arrive at the end of the list, move the offset to key it down for the next loop.
                if (edgeIndex == edgeVertices.Length - 1)
                {
                    offset.y += uvHeight;
                }

                edgeIndex = (edgeIndex + 1) % edgeVertices.Length;
            }

            // The gathered outline goes to the base builder; the result is stored in m_MeshHolders
            // so OnRemoved returns it to the pool.
            GameObject shadow = base.GenerateShadow(vertices.ToArray());
            float zDepth = SHADOW_DEPTH;
            if (m_TilingDataDictionary != null && m_TilingDataDictionary.ContainsKey(m_UV_Key[0]))
            {
                zDepth += m_TilingDataDictionary[m_UV_Key[0]].m_ZDepth;
            }
            shadow.transform.localPosition = new Vector3(0, 0, zDepth + SHADOW_DEPTH);
            m_MeshHolders.Add(shadow);

            return shadow;
        }

        private void CalculateMesh(PathPoints path, Mesh mesh, int index, float offset, TilingMaterialData.TilingData data, Color meshColor)
        {
            float tileWidth = data.m_Width / 2f;
            // Vertices come from the path shifted sideways by offset, spanning half the strip
            // width on each side.
            PathPoints newPath = path.GetLocalOffsetPath(offset);
            Vector3[] verts = MeshFactory.GetMeshVertices(newPath, -tileWidth, tileWidth, true, NUM_VERTICES_WIDE);
            mesh.Clear();
            mesh.vertices = verts;
            mesh.triangles = MeshFactory.GetTriangles(newPath.LocalPoints.Count, NUM_VERTICES_WIDE);
            mesh.RecalculateBounds();
            // Every vertex gets the same colour.
            Color[] vertexcolors = new Color[verts.Length];
            for (int j = 0; j != vertexcolors.Length; ++j)
            {
                vertexcolors[j] = meshColor;
            }

            mesh.colors = vertexcolors;
        }

        private Vector2[] GetMeshUV(float startDistance, PathPoints path, bool mirror, bool stretch = false, float tilingDistance = 1f, int numVerticesWide = 2, bool flip = false, int index = 0, bool swapAxis = false)
        {
            Vector2[] vectors = MeshFactory.GetMeshUVs(path, tilingDistance, startDistance, flip, stretch, mirror, numVerticesWide, swapAxis);
            // The end distance is start plus path length: a start of 3.5 on a path of length 10
            // records 13.5, a value a following strip can pass to SetUVs.
            m_EndUVs[index] = startDistance + path.Length;
            return vectors;
        }

        private Vector2[] GetMeshUV(float startDistance, float pathLength, Vector2 worldUVTiling, Mesh mesh, int index = 0)
        {
            Vector2[] vectors = MeshFactory.GetMeshUVs(mesh.vertices, worldUVTiling, transform);
            // Records the end the same way as the path-based overload, though the UVs here come
            // from vertex positions and world tiling.
            m_EndUVs[index] = startDistance + pathLength;
            return vectors;
        }
    }
}
