using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Clips a sprite along a line: the line runs through this transform, and what lies on the side its up direction
    /// points to is cut away by the clipping shader.
    /// </summary>
    public class ClipLine : MonoBehaviour
    {
        private const string CLIP_SHADER_NAME = "AlriLix/UnlitBlendColorClipLine";
        private const string CLIP_LINE_PROPERTY = "_ClipLine";

        [SerializeField]
        private Renderer m_Renderer = null;

        /// <summary>
        /// Puts the clipping shader on the sprite's material and gives it the line (a point, then the normal).
        /// </summary>
        public void SetShader()
        {
            Material material = m_Renderer.material;
            material.shader = Shader.Find(CLIP_SHADER_NAME);

            Vector3 point = transform.position;
            Vector3 normal = transform.up;
            material.SetVector(CLIP_LINE_PROPERTY, new Vector4(point.x, point.y, normal.x, normal.y));
        }
    }
}
