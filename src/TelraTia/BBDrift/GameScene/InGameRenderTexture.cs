/*
 * Renders event, logo, mission and boss icons once into the capture camera's render texture and
 * records where each one landed as a UV rectangle. The camera is sized so one world unit equals
 * one texel. Icons are placed in corners of its view: event then logo along the top-left, missions
 * along the bottom-left and the boss at the top-right. They are moved onto the capture layer, and
 * a single Render fills the texture. Temporary icon objects and sprite atlases are released
 * afterwards, and the public getters run the capture lazily while m_Initialized is false, then
 * read m_UVs.
 */
namespace TelraTia.BBDrift.GameScene
{
    using System.Collections.Generic;
    using UnityEngine;
    using WorldWideEvents;

    public class InGameRenderTexture : MonoBehaviour
    {
        public enum eIconType
        {
            EVENT,
            MISSION1,
            MISSION2,
            MISSION3,
            DECEPTICON_LOGO,
            BOSS
        }

        [SerializeField] private Camera m_CaptureCamera;
        [SerializeField] private AlriLixAtlasData m_EventAtlas;
        [SerializeField] private AlriLixAtlasData m_MissionAtlas;
        [SerializeField] private AlriLix m_DecepticonLogo;
        [SerializeField] private AlriLix m_BossPortrait;

        /// <summary>
        /// Each entry is (xMin, yMin, xMax, yMax) in texture UV space, except that the BOSS entry
        /// stores its y values top first, then bottom.
        /// </summary>
        private Dictionary<eIconType, Vector4> m_UVs = new Dictionary<eIconType, Vector4>();
        private bool m_Initialized;

        private const float SPRITE_MARGIN = 2;
        private const string CAPTURE_LAYER = "CharacterCapture";
        private const string PORTRAIT_SPRITE_FORMAT = "{0}_Portrait";

        private Vector2 TextureSize => new Vector2(m_CaptureCamera.targetTexture.width, m_CaptureCamera.targetTexture.height);

        public Vector2[] GetIconUV(eIconType iconType)
        {
            if(m_Initialized == false)
            {
                TakeCapture();
            }

            // Vertices come back in the order bottom-left, top-right, bottom-right, top-left of
            // the rectangle.
            Vector2[] uv = new Vector2[4];
            uv[0] = new Vector2(m_UVs[iconType].x, m_UVs[iconType].y);
            uv[1] = new Vector2(m_UVs[iconType].z, m_UVs[iconType].w);
            uv[2] = new Vector2(m_UVs[iconType].z, m_UVs[iconType].y);
            uv[3] = new Vector2(m_UVs[iconType].x, m_UVs[iconType].w);

            // With the inverted y range stored for BOSS, swapping these two turns the sampled
            // region a quarter turn, which is why GetIconSize swaps width and height for it.
            if(iconType == eIconType.BOSS)
            {
                Vector2 temp = uv[2];

                uv[2] = uv[3];
                uv[3] = temp;
            }

            return uv;
        }

        public void GetIconUV(eIconType iconType, ref Vector2 uvBottomLeft, ref Vector2 uvTopRight)
        {
            if (m_Initialized == false)
            {
                TakeCapture();
            }

            uvBottomLeft = new Vector2(m_UVs[iconType].x, m_UVs[iconType].y);
            uvTopRight = new Vector2(m_UVs[iconType].z, m_UVs[iconType].w);
        }

        public Vector3 GetIconSize(eIconType iconType)
        {
            if (m_Initialized == false)
            {
                TakeCapture();
            }

            // The UV span times the texture size gives the icon size in texels, e.g. a 0.2 by 0.5
            // span on a 512 by 256 texture gives 102.4 by 128.
            Vector2 spriteSize = new Vector2(Mathf.Abs(m_UVs[iconType].z - m_UVs[iconType].x), Mathf.Abs(m_UVs[iconType].w - m_UVs[iconType].y));
            Vector3 finalSize = Vector2.Scale(spriteSize, TextureSize);
            if(iconType == eIconType.BOSS)
            {
                float temp = finalSize.x;
                finalSize.x = finalSize.y;
                finalSize.y = temp;
            }
            finalSize.z = 1;

            return finalSize;
        }

        [ContextMenu("take Capture")]
        private void TakeCapture()
        {
            Vector2 textureSize = TextureSize;
            Vector2 halfTextureSize = textureSize / 2.0f;

            // Orthographic size is half the view height, so the view spans exactly width by height
            // world units and bounds sizes divide straight into UVs.
            m_CaptureCamera.aspect = textureSize.x / textureSize.y;
            m_CaptureCamera.orthographicSize = textureSize.y / 2;

            // NameToLayer returns a layer index, which is what GameObject.layer takes.
            int characterCaptureLayerMask = LayerMask.NameToLayer(CAPTURE_LAYER);
            List<GameObject> toDestroy = new List<GameObject>();

            // Camera position minus (halfWidth, -halfHeight) is the top-left corner of the view.
            Vector2 startPosition = new Vector2(m_CaptureCamera.transform.position.x, m_CaptureCamera.transform.position.y) - new Vector2(halfTextureSize.x, -halfTextureSize.y);

            if (EventManager.Instance.HasCurrentEvent)
            {
                GameObject iconObject = new GameObject();
                toDestroy.Add(iconObject);

                iconObject.transform.parent = transform;
                iconObject.transform.localPosition = Vector3.zero;

                string[] layers = new string[] { EventManager.Instance.CurrentIconBackground, EventManager.Instance.CurrentIconForeground };

                MissionsUtilities.BuildIcon(layers, iconObject.transform, m_EventAtlas, null, null);

                Bounds bounds = GetBoundsAndSetLayer(iconObject, characterCaptureLayerMask);

                // Shifts the icon so the top-left corner of its bounds sits at startPosition; e.g.
                // a 100 by 80 icon on a 512 by 256 texture gets UV (0, 0.6875, 0.195, 1).
                iconObject.transform.position += (Vector3)(startPosition + new Vector2(bounds.extents.x, -bounds.extents.y) - (Vector2)bounds.center);
                m_UVs[eIconType.EVENT] = new Vector4(0, 1 - (bounds.size.y / textureSize.y), bounds.size.x / textureSize.x, 1);

                startPosition.x += bounds.size.x + SPRITE_MARGIN;
            }
            else
            {
                // A zero rectangle makes the logo's u range below start from the margin alone.
                m_UVs[eIconType.EVENT] = Vector4.zero;
            }

            if (m_DecepticonLogo != null)
            {
                Bounds bounds = GetBoundsAndSetLayer(m_DecepticonLogo.gameObject, characterCaptureLayerMask);

                m_DecepticonLogo.transform.position += (Vector3)(startPosition + new Vector2(bounds.extents.x, -bounds.extents.y) - (Vector2)bounds.center);
                // The logo starts SPRITE_MARGIN texels to the right of the event icon's right
                // edge.
                m_UVs[eIconType.DECEPTICON_LOGO] = new Vector4((m_UVs[eIconType.EVENT].z) + SPRITE_MARGIN / textureSize.x, 
                    1 - (bounds.size.y / textureSize.y), 
                    (m_UVs[eIconType.EVENT].z) + (SPRITE_MARGIN + bounds.size.x) / textureSize.x,
                    1);
            }

            // Missions fill the bottom row left to right from the view's bottom-left corner, with
            // bufferX tracking the same offset in texels for the UVs.
            Vector2 missionIconStartPosition = new Vector2(m_CaptureCamera.transform.position.x, m_CaptureCamera.transform.position.y) - halfTextureSize;
            float bufferX = 0.0f;
            for (int i = 0; i < 3; ++i)
            {
                // Indices 0 to 2 map to MISSION1 to MISSION3.
                eIconType iconType = (eIconType)i + 1;

                BaseMission mission = MissionDataManager.Instance.Missions[i];
                if (mission == null)
                {
                    m_UVs[iconType] = Vector4.zero;
                    continue;
                }

                GameObject iconObject = new GameObject();
                toDestroy.Add(iconObject);

                iconObject.transform.parent = transform;
                iconObject.transform.localPosition = Vector3.zero;

                MissionsUtilities.BuildIcon(mission.IconLayers, iconObject.transform, m_MissionAtlas, null, null);

                Bounds bounds = GetBoundsAndSetLayer(iconObject, characterCaptureLayerMask);

                // Moves the bottom-left corner of the bounds onto missionIconStartPosition.
                iconObject.transform.position += (Vector3)(missionIconStartPosition + (Vector2)bounds.extents - (Vector2)bounds.center);
                m_UVs[iconType] = new Vector4(bufferX / textureSize.x,
                    0.0f,
                    (bufferX + bounds.size.x) / textureSize.x,
                    bounds.size.y / textureSize.y);

                missionIconStartPosition.x += bounds.size.x + SPRITE_MARGIN;
                bufferX += bounds.size.x + SPRITE_MARGIN;
            }

            if (Singleton<BossDataManager>.Instance.HasBoss == false)
            {
                m_BossPortrait.gameObject.SetActive(false);
            }
            else
            {
                if (m_BossPortrait != null)
                {
                    string portarit = string.Format(PORTRAIT_SPRITE_FORMAT, Singleton<BossDataManager>.Instance.GetActiveBoss(false, false).BossName);
                    m_BossPortrait.SwitchSprite(portarit);

                    Bounds bounds = GetBoundsAndSetLayer(m_BossPortrait.gameObject, characterCaptureLayerMask);

                    // This is the top-right corner of the view; the top-right corner of the
                    // portrait's bounds is moved onto it.
                    Vector2 finalPosition = (Vector2)m_CaptureCamera.transform.position + halfTextureSize;
                    m_BossPortrait.transform.position += (Vector3)(finalPosition - (Vector2)bounds.extents - (Vector2)bounds.center);
                    m_UVs[eIconType.BOSS] = new Vector4(1- (bounds.size.x / textureSize.x),
                        1,
                        1,
                        1 - (bounds.size.y/ textureSize.y));
                }
            }

            // Renders once now, before the icon objects are destroyed and the atlases unloaded.
            m_CaptureCamera.Render();

            UnloadAtlases(toDestroy);

            m_Initialized = true;
        }

        private Bounds GetBoundsAndSetLayer(GameObject parent, int layer)
        {
            // Expects at least one renderer under parent; with none, reading bounds.Value throws.
            Renderer[] renderers = parent.GetComponentsInChildren<Renderer>();
            Bounds? bounds = null;
            // Merges the world bounds of every child renderer into one box and moves each renderer
            // to the given layer.
            for (int i = 0; i < renderers.Length; ++i)
            {
                if(bounds == null)
                {
                    bounds = renderers[i].bounds;
                }
                else
                {
                    Bounds combined = bounds.Value;
                    combined.Encapsulate(renderers[i].bounds);
                    bounds = combined;
                }
                
                renderers[i].gameObject.layer = layer;
            }

            return bounds.Value;
        }

        private void UnloadAtlases(List<GameObject> toDestroy)
        {
            for (int i = 0; i < toDestroy.Count; ++i)
            {
                Destroy(toDestroy[i]);
            }

            if(m_DecepticonLogo != null)
            {
                m_DecepticonLogo.Unload(false);
                m_DecepticonLogo.MeshRenderer.materials = new Material[0];
            }

            if (m_BossPortrait != null)
            {
                // The portrait's sprite data is unloaded under its current collection, then again
                // after switching to the event atlas and to the mission atlas.
                m_BossPortrait.Unload(true);
                m_BossPortrait.MeshRenderer.materials = new Material[0];
                m_BossPortrait.SwitchCollection(m_EventAtlas);
                m_BossPortrait.Unload(true);
                m_BossPortrait.MeshRenderer.materials = new Material[0];
                m_BossPortrait.SwitchCollection(m_MissionAtlas);
                m_BossPortrait.Unload(true);
                m_BossPortrait.MeshRenderer.materials = new Material[0];
            }

            m_EventAtlas = null;
            m_MissionAtlas = null;
        }
    }
}
