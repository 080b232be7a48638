/*
 * Walks a GameObject's hierarchy. GetComponentInParent searches upward from the parent. The
 * shader, color and texture helpers first recurse into every child, then edit the materials on the
 * object's own Renderer. The layer helpers set the object's layer and then each descendant's.
 */
using System;
using TelraTia.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace TelraTia.Extensions
{
    public static class GameObjectExtensions
    {
        public static T GetComponentInParent<T>(this GameObject self) where T: Component
        {
            Transform parent = self.transform.parent;
            UnityEngine.Object retVal = null;

            // The search starts at the parent, never at self, and keeps climbing while nothing was
            // found or the hit is a disabled MonoBehaviour. A disabled hit followed by a level
            // without the component resets retVal to null. At the root, whatever the root returned
            // is the result, which may be disabled.
            while (parent != null && (retVal == null || (retVal is MonoBehaviour && !(retVal as MonoBehaviour).enabled)))
            {
                retVal = parent.GetComponent(typeof(T));
                parent = parent.parent;
            }

            return retVal as T;
        }

        public static void ReplaceShader(this GameObject self, Shader originalShader, Shader newShader)
        {
            //Recursively go over each child of the given GameObject and change shader to the new given shader
            for (int i = 0; i < self.transform.childCount; i++)
            {
                ReplaceShader(self.transform.GetChild(i).gameObject, originalShader, newShader);
            }

            Renderer curRender = self.GetComponent<Renderer>();

            if (curRender != null)
            {
                // Renderer.materials returns this renderer's own material instances, so the edits
                // below affect this object only and leave the shared material assets unchanged.
                Material[] materials = curRender.materials;
                foreach (Material mat in materials)
                {
                    // Only check original shader so that we don't change it if it doesn't have the original shader
                    if (mat.shader == originalShader)
                    {
                        mat.shader = newShader;
                    }
                }
            }
        }

        public static void ChangeShaderMainColor(this GameObject self, Color color)
        {
            for (int i = 0; i < self.transform.childCount; i++)
            {
                ChangeShaderMainColor(self.transform.GetChild(i).gameObject, color);
            }

            Renderer curRender = self.GetComponent<Renderer>();

            if (curRender != null)
            {
                Material[] materials = curRender.materials;
                foreach (Material mat in materials)
                {
                    if (mat.HasProperty("_Color"))
                    {
                        mat.color = color;
                    }
                }
            }
        }

        public static void ChangeShaderMainColorAlpha(this GameObject self, float alphaValue)
        {
            for (int i = 0; i < self.transform.childCount; i++)
            {
                ChangeShaderMainColorAlpha(self.transform.GetChild(i).gameObject, alphaValue);
            }

            Renderer curRender = self.GetComponent<Renderer>();

            if (curRender != null)
            {
                Material[] materials = curRender.materials;
                foreach (Material mat in materials)
                {
                    if (mat.HasProperty("_Color"))
                    {
                        // Color is a struct, so the copy is edited and written back; (1,0,0,1)
                        // with 0.5 becomes (1,0,0,0.5).
                        Color temp = mat.color;
                        temp.a = alphaValue;
                        mat.color = temp;
                    }
                }
            }
        }

        public static void ChangeShaderTextureAt(this GameObject self, string propertyName, Texture tex)
        {
            for (int i = 0; i < self.transform.childCount; i++)
            {
                ChangeShaderTextureAt(self.transform.GetChild(i).gameObject, propertyName, tex);
            }

            Renderer curRender = self.GetComponent<Renderer>();

            if (curRender != null)
            {
                Material[] materials = curRender.materials;
                foreach (Material mat in materials)
                {
                    // No HasProperty check is made here; every material on the renderer is given
                    // the texture under propertyName.
                    mat.SetTexture(propertyName, tex);
                }
            }
        }

        public static void ChangeLayersRecursively(this GameObject self, string layerName)
        {
            // NameToLayer returns -1 for a name that is not a defined layer, and that value is
            // passed on as is.
            int layer = LayerMask.NameToLayer(layerName);
            ChangeLayersRecursively(self, layer);
        }

        public static void ChangeLayersRecursively(this GameObject self, int layer)
        {
            self.layer = layer;
            // Iterating a Transform yields only its direct children; the recursion reaches deeper
            // levels.
            foreach (Transform child in self.transform)
            {
                ChangeLayersRecursively(child.gameObject, layer);
            }
        }
    }
}
