/*
 * Scrolls a mesh's texture by moving its material offset by movement units divided by a size.
 * Awake picks the material and fills in that size, and each UpdateScrolling call then adds to the
 * offset.
 */
namespace TelraTia.BBDrift.Scrolling
{
    using UnityEngine;

    [RequireComponent(typeof(MeshRenderer))]
    public class ScrollingTexture : ScrollingItem
    {
        [SerializeField]
        private Vector2 m_Dimensions;

        private Material m_Material = null;
        [SerializeField]
        private bool m_UseSharedMaterial = true;
        private Vector2 m_Offset = Vector2.zero;

        public Vector2 Dimensions
        {
            get { return m_Dimensions; }
            set { m_Dimensions = value; }
        }

        private void Awake()
        {
            // In Unity, changing the shared material shows on every renderer that uses it, while
            // the per-renderer material affects only this one.
            m_Material = m_UseSharedMaterial
                ? GetComponent<MeshRenderer>().sharedMaterial
                : GetComponent<MeshRenderer>().material;

            if (m_Dimensions.Equals(Vector2.zero))
            {
                m_Dimensions = new Vector2(m_Material.mainTexture.width,
                    m_Material.mainTexture.height);
            }
        }

        public override void UpdateScrolling(Vector2 units)
        {
            m_Offset = m_Material.mainTextureOffset;
            // For example, 32 units over a width of 256 adds 0.125, which is one eighth of the
            // texture.
            m_Offset.x += units.x / m_Dimensions.x;
            m_Offset.y += units.y / m_Dimensions.y;
            m_Material.mainTextureOffset = m_Offset;
        }
    }
}
