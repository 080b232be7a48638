using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// Recolours the materials that a run's segments register with it: a transition moves their colour ramp
    /// (the _RampColor{i} colours of the ramp shader) from one ramp to another over a duration, for a biome or a boss.
    /// </summary>
    public class ColorizeController : MonoBehaviour
    {
        private readonly List<Material> m_Materials = new List<Material>();

        private MultiColorRampData.sColorRamp m_FromRamp;
        private MultiColorRampData.sColorRamp m_ToRamp;
        private float m_Duration;
        private float m_Elapsed;
        private bool m_IsTransitioning;

        /// <summary>
        /// The ramp colours put on the materials, once a transition has begun.
        /// </summary>
        private Color[] m_CurrentColors;

        /// <summary>
        /// Registers materials to recolour; they take the current ramp at once.
        /// </summary>
        public void AddColorizeMaterials(IList<Material> materials)
        {
            for (int i = 0; i < materials.Count; i++)
            {
                if (materials[i] != null && !m_Materials.Contains(materials[i]))
                {
                    m_Materials.Add(materials[i]);
                    if (m_CurrentColors != null)
                    {
                        ApplyColors(materials[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Moves the registered materials from one ramp to the other over the duration (at once for 0).
        /// </summary>
        public void BeginTransition(MultiColorRampData.sColorRamp fromRamp, MultiColorRampData.sColorRamp toRamp, float duration)
        {
            m_FromRamp = fromRamp;
            m_ToRamp = toRamp;
            m_Duration = duration;
            m_Elapsed = 0f;
            m_IsTransitioning = true;

            UpdateTransition(0f);
        }

        private void Update()
        {
            if (m_IsTransitioning)
            {
                UpdateTransition(Time.deltaTime);
            }
        }

        private void UpdateTransition(float deltaTime)
        {
            m_Elapsed += deltaTime;
            float ratio = m_Duration > 0f ? Mathf.Clamp01(m_Elapsed / m_Duration) : 1f;

            int count = Mathf.Max(m_FromRamp.Colors.Length, m_ToRamp.Colors.Length);
            m_CurrentColors = new Color[count];
            for (int i = 0; i < count; i++)
            {
                Color from = m_FromRamp.Colors[Mathf.Min(i, m_FromRamp.Colors.Length - 1)];
                Color to = m_ToRamp.Colors[Mathf.Min(i, m_ToRamp.Colors.Length - 1)];
                m_CurrentColors[i] = Color.Lerp(from, to, ratio);
            }

            m_Materials.RemoveAll(material => material == null);
            for (int i = 0; i < m_Materials.Count; i++)
            {
                ApplyColors(m_Materials[i]);
            }

            if (ratio >= 1f)
            {
                m_IsTransitioning = false;
            }
        }

        private void ApplyColors(Material material)
        {
            material.DisableKeyword(MultiColorRampData.DISABLE_COLOUR_RAMP_KEY);
            for (int i = 0; i < m_CurrentColors.Length; i++)
            {
                material.SetColor(string.Format(MultiColorRampData.RAMP_COLOR_PROPERTY_FORMAT, i), m_CurrentColors[i]);
            }
        }
    }
}
