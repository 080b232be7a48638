// The game scene's road (see GameContent.cs): the object spawner with its road spawner, which builds the road's pieces
// ahead and takes them apart behind, the ground's quads that the camera sees, the scrolling ground, and the road
// edges that the segments lay with their tiling.
using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Scrolling;
using UnityEngine;

namespace BBDrift.Scenes
{
    public static partial class GameContent
    {
        public const string ROAD_EDGES = "Prefabs/GameEntities/RoadEdges/";

        /// <summary>The edges' tiling of each road biome: the left edge's, then the right edge's.</summary>
        private static readonly Dictionary<eBiomeId, GameEntityTilingUV.eTilingType[]> EDGE_TILINGS = new Dictionary<eBiomeId, GameEntityTilingUV.eTilingType[]>
        {
            { eBiomeId.CITY, new[] { GameEntityTilingUV.eTilingType.SidewalkLeft, GameEntityTilingUV.eTilingType.SidewalkRight } },
            { eBiomeId.DIRT, new[] { GameEntityTilingUV.eTilingType.ForestLeft, GameEntityTilingUV.eTilingType.ForestRight } },
        };

        private const float LANE_WIDTH = 3f;
        private const float ROAD_WIDTH = 4 * LANE_WIDTH;
        private const float EDGE_WIDTH = 2f;

        /// <summary>The road: streamed ahead of the run and taken apart behind it.</summary>
        private static void Road(PlayerScene scene)
        {
            // The road's pieces live in the shifted world, where the player drives; the camera's collider tells which it sees.
            RoadPieceGenerator generator = RoadPieceGenerator(scene.Pool, scene.Shifter.ShiftedTransform.gameObject);
            RoadSpawner road = generator.gameObject.AddComponent<RoadSpawner>();
            PlayerScene.SetField(road, "m_RoadPieceGenerator", generator);
            PlayerScene.SetField(PlayerScene.Add<ObjectSpawner>(scene.Root, "ObjectSpawner"), "m_RoadSpawner", road);
            RoadCamera(scene.MainCamera);

            // The city's ground: the road between two verges, sized to what the camera sees.
            var ground = PlayerScene.Add<WorldQuadResizer>(scene.Root, "Ground");
            PlayerScene.SetField(ground, "m_LeftGrass", Quad(ground.gameObject, "LeftGrass", -ROAD_WIDTH / 2f, -1f));
            PlayerScene.SetField(ground, "m_Road", Quad(ground.gameObject, "Road", 0f, -0.5f));
            PlayerScene.SetField(ground, "m_RightGrass", Quad(ground.gameObject, "RightGrass", ROAD_WIDTH / 2f, 0f));
            ground.transform.Find("Road").localScale = new Vector3(ROAD_WIDTH, 1f, 1f);
            PlayerScene.SetField(ground, "m_SegmentSpawner", scene.Root.GetComponentInChildren<SegmentSpawner>(true));
            StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "RoadSpriteMap", new Material(Shader.Find("RoadSpriteMap")));

            // The ground under the road scrolls at the car's starting speed.
            var scroller = PlayerScene.Add<ScrollController>(scene.Root, "ScrollingGround");
            scroller.m_ScrollSpeed = new Vector2(0f, 15f);
            Transform scrolled = Quad(scroller.gameObject, "Ground", 0f, -0.5f);
            scrolled.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Ground"));
            var texture = scrolled.gameObject.AddComponent<ScrollingTexture>();
            texture.ScrollSpeedModifier = Vector2.one;
            texture.Dimensions = new Vector2(ROAD_WIDTH, ROAD_WIDTH);
            PlayerScene.SetField(scroller, "m_ScrollingItems", new List<ScrollingItem> { texture });

            EdgePrefabs();
        }

        /// <summary>The camera as the road sees it: a collider on the camera's layer, which the road sizes to the view.</summary>
        public static Camera RoadCamera(Camera camera)
        {
            camera.gameObject.layer = LayerMask.NameToLayer("Camera");
            camera.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
            return camera;
        }

        /// <summary>The generator of the road's pieces, with the pool of their meshes and colliders and the materials of their edges and lines.</summary>
        public static RoadPieceGenerator RoadPieceGenerator(RoadObjectPool pool, GameObject parent)
        {
            RoadPieceGenerator generator = PlayerScene.Add<RoadPieceGenerator>(parent, "Road");
            PlayerScene.SetField(generator, "m_RoadObjectPool", pool);
            PlayerScene.SetField(generator, "m_EdgeMaterial", new Material(Shader.Find("Edge")));
            PlayerScene.SetField(generator, "m_EdgeTextureSize", new Vector2(EDGE_WIDTH, 8f));
            PlayerScene.SetField(generator, "m_DottedLineMaterial", new Material(Shader.Find("Dotted")));
            PlayerScene.SetField(generator, "m_DottedLineTextureSize", new Vector2(0.25f, 4f));
            PlayerScene.SetField(generator, "m_SolidLineMaterial", new Material(Shader.Find("Solid")));
            PlayerScene.SetField(generator, "m_SolidLineTextureSize", new Vector2(0.25f, 4f));
            return generator;
        }

        /// <summary>A quad of the ground, a unit high, its side at x: the left quad ends at x, the right one begins there.</summary>
        private static Transform Quad(GameObject parent, string name, float x, float left)
        {
            MeshFilter quad = PlayerScene.Add<MeshFilter>(parent, name);
            quad.transform.localPosition = new Vector3(x, 0f, 1f);
            quad.sharedMesh = new Mesh
            {
                vertices = new[] { new Vector3(left, 0f), new Vector3(left + 1f, 0f), new Vector3(left + 1f, 1f), new Vector3(left, 1f) },
                triangles = new[] { 0, 2, 1, 0, 3, 2 },
            };
            quad.gameObject.AddComponent<MeshRenderer>();
            return quad.transform;
        }

        /// <summary>
        /// The road edges' prefabs, a tiling strip each side of the road, and the tiling data that the edges read their
        /// widths and materials in.
        /// </summary>
        private static void EdgePrefabs()
        {
            TilingMaterialData tilings = ScriptableObject.CreateInstance<TilingMaterialData>();
            foreach (GameEntityTilingUV.eTilingType tiling in EDGE_TILINGS.Values.SelectMany(t => t))
            {
                string material = "Materials/Terrain/" + tiling;
                tilings.TilingMaterialDataList.Add(new TilingMaterialData.TilingData { name = tiling.ToString(), UV_Key = tiling, m_Width = EDGE_WIDTH, m_Material = material });
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, tiling.ToString(), new Material(Shader.Find(tiling.ToString())));
                RunScene.EntityPrefab<GameEntityTilingUV>(ROAD_EDGES + "RoadEdge_" + tiling, edge =>
                {
                    edge.gameObject.AddComponent<BezierPath>();
                    edge.gameObject.AddComponent<GameEntityTilingUVCreator>().m_TiledPieces.Add(tiling);
                    // A unit of road, which the segment's data stretches to the segment's length.
                    PlayerScene.SetField(edge, "m_ControlPoints", new[] { Vector2.zero, new Vector2(0f, Segment.UNIT_LENGTH / 3f), new Vector2(0f, Segment.UNIT_LENGTH * 2f / 3f), new Vector2(0f, Segment.UNIT_LENGTH) });
                    edge.m_UV_Key.Add(tiling);
                    edge.m_MaterialKeys.Add(material);
                    edge.ExtraResourcesToLoad.Add(new LoadingManager.LoadingElement(material, LoadingManager.eAssetType.Material));
                    // The outline its shadow is cut from: the strip's inner side.
                    PlayerScene.SetField(edge, "m_EdgeVertices", new[] { new Vector3(0f, 0f), new Vector3(0f, Segment.UNIT_LENGTH) });
                });
            }
            StandIn.RegisterResource(LoadingManager.FormatPath(GameEntityTilingUV.TILING_DATA_ASSET_PATH), tilings);
        }

        /// <summary>
        /// The segments of <paramref name="paths"/>, each with its road edges on either side, as the segment editor saves
        /// a segment of the city or the dirt road (the robot's base has none).
        /// </summary>
        private static IEnumerable<string> WithEdges(IEnumerable<string> paths)
        {
            List<string> segments = paths.ToList();
            foreach (string path in segments)
            {
                Segment segment = Resources.Load<Segment>(path);
                GameEntityTilingUV.eTilingType[] tilings;
                if (segment != null && EDGE_TILINGS.TryGetValue(segment.m_Biome, out tilings))
                {
                    for (int side = 0; side < 2; side++)
                    {
                        var edge = new GameEntityData
                        {
                            m_ID = ROAD_EDGES + "RoadEdge_" + tilings[side],
                            transform = new TransformData { localPosition = new Vector3((side == 0 ? -1f : 1f) * (ROAD_WIDTH + EDGE_WIDTH) / 2f, 0f, 0f), localScale = Vector3.one },
                        };
                        edge[GameEntityTilingUV.LENGTH_KEY] = (float)segment.m_UnitLengthCount;
                        edge[GameEntityTilingUV.FLIP_KEY] = side == 1;
                        edge[GameEntityTilingUV.ORDER_FLIPPED_KEY] = false;
                        segment.m_GameEntities.Add(edge);
                    }
                }
            }
            return segments;
        }
    }
}
