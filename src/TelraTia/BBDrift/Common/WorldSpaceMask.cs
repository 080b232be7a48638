/*
 * Feeds a material the world position and size of a mask so its shader can mask the object in
 * world space. Awake picks the material, swaps in the mask shader by name and pushes the anchor
 * and texture. Each LateUpdate then writes the anchor's position to _MaskCenter and the texture
 * size, optionally scaled, to _MaskSize. SetMaterial rebinds to a child renderer's own material
 * instance.
 */
#region Using


using System;

using UnityEngine;

#endregion // Using


namespace TelraTia.BBDrift.Common
{
    [ExecuteInEditMode]
    public class WorldSpaceMask : MonoBehaviour
    {

        #region Constants

        protected const string DEFAULT_MASK_SHADER_NAME = "AlriLix/UnlitBlendWorldSpaceMask";

        #endregion  // Constants

        #region Unity Inspector Exposed

        [SerializeField] protected string m_MaskShaderName = DEFAULT_MASK_SHADER_NAME;
        [SerializeField] protected UnityEngine.Transform m_MaskAnchor = null;
        [SerializeField] protected Texture2D m_MaskTexture = null;
        [SerializeField] protected bool m_UseWorldScale = true;
        [SerializeField] protected bool m_UseAnchorScale = false;

        /// <summary>
        /// When left empty, Awake takes the renderer's sharedMaterial, which every other renderer
        /// using that material also sees.
        /// </summary>
        [SerializeField] private Material m_Material = null;
        [SerializeField] private MeshRenderer m_Renderer = null;

        public Transform MaskAnchor {
            get { return m_MaskAnchor; }
            set { m_MaskAnchor = value; }
        }

        public virtual Texture2D MaskTexture {
            get { return m_MaskTexture; }
            // The texture is stored and sent to _MaskTex only when a material exists; with none,
            // the assignment is dropped and MaskTexture keeps its old value.
            set {
                if (m_Material != null) {
                    m_MaskTexture = value;
                    m_Material.SetTexture("_MaskTex", m_MaskTexture);
                }
            }
        }

        protected virtual void Awake() {
            if (m_Material == null && m_Renderer != null) {
                m_Material = m_Renderer.sharedMaterial;
            }

            if (!string.IsNullOrEmpty(m_MaskShaderName) && m_Material != null && m_Material.name.CompareTo(m_MaskShaderName) != 0) {
                m_Material.shader = Shader.Find(m_MaskShaderName);
            }

            SetMask(MaskAnchor, MaskTexture);
        }

        /// <summary>
        /// LateUpdate runs after every Update, so anchor moves made this frame show up in the mask.
        /// </summary>
        protected virtual void LateUpdate() {
            if (m_Material != null) {
                UpdateMask(m_Material);
            }
        }
        #endregion // Unity Inspector Exposed

        #region Update

        protected virtual void UpdateMask(Material material) {
            if (m_MaskAnchor != null && m_MaskTexture != null) {
                Vector3 objScale = transform.lossyScale;
                Vector3 anchorScale = m_MaskAnchor.transform.lossyScale;

                material.SetVector("_MaskCenter", m_MaskAnchor.position);

                Vector4 maskSize = Vector4.zero;

                // Width and height come from the texture's pixel size, and world scale wins over
                // anchor scale when both flags are on. Example: a 256 by 128 texture on an object
                // with lossyScale (0.5, 2) gives _MaskSize (128, 256, 0, 0).
                maskSize.x = m_MaskTexture.width;
                if (m_UseWorldScale) {
                    maskSize.x *= objScale.x;
                } else if (m_UseAnchorScale) {
                    maskSize.x *= anchorScale.x;
                }

                maskSize.y = m_MaskTexture.height;
                if (m_UseWorldScale) {
                    maskSize.y *= objScale.y;
                } else if (m_UseAnchorScale) {
                    maskSize.y *= anchorScale.y;
                }

                material.SetVector("_MaskSize", maskSize);
            }
        }
        #endregion // Update

        #region Helper Methods

        protected virtual void OnDestroy() {
            m_MaskAnchor = null;
            m_MaskTexture = null;
        }
        public virtual void SetMask(Transform maskAnchor, Texture2D maskTexture) {
            this.MaskAnchor = maskAnchor;
            this.MaskTexture = maskTexture;
        }

        public void SetMaterial() {
            Renderer r = gameObject.GetComponentInChildren<Renderer>();
            if (r != null) {
                // Renderer.material gives this renderer its own copy, so shader and texture
                // changes made here do not reach other objects sharing the original material.
                m_Material = r.material;
                if (!string.IsNullOrEmpty(m_MaskShaderName) && m_Material.name.CompareTo(m_MaskShaderName) != 0) {
                    m_Material.shader = Shader.Find(m_MaskShaderName);
                }
                // Reassigning pushes the stored texture into the newly picked material.
                MaskTexture = m_MaskTexture;
            }
        }

        #endregion // Helper Methods

    }

}
