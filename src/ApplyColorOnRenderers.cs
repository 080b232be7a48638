/*
 * Gives each AlriLix under a target object a MultiColorRamp component, points every sprite
 * renderer at one shared material copy, and hands each ramp component the replacement shader, ramp
 * data and chosen ramp name. Start applies the serialized ramp name when m_ApplyOnStart is set,
 * and other callers may pass another ramp name or target.
 */
using UnityEngine;
using TelraTia.BBDrift.Utilities;
using TelraTia.BBDrift.Common;

/// <summary>
/// Iterate the budge sprites and replaces their materials with the multi color ramp material, configures said materials to the ramp name
/// </summary>
public class ApplyColorOnRenderers : MonoBehaviour 
{
    [SerializeField]
    private GameObject m_TargetObject;
    [SerializeField]
    private Shader m_RampReplacementShader;

    [SerializeField]
    private MultiColorRampData m_RampData;

    [SerializeField]
    private string m_RampName;

    /// <summary>
    /// Child sprites of m_TargetObject, gathered by ApplyColor and reused until it receives a
    /// different target.
    /// </summary>
    private AlriLix[] m_Sprites;
    /// <summary>
    /// Copied from the first sprite's shared material and then reused for every sprite on every
    /// later call, including after a target switch.
    /// </summary>
    private Material m_CachedMaterial;

    [SerializeField]
    private bool m_ApplyOnStart = true;

    void Start()
    {
        if(m_ApplyOnStart) {
            ApplyColor(m_RampName);
        }
    }
    
    public void ApplyColor(string rampName, GameObject targetObj = null)
    {
        // The child search runs on the first call and when a different target is passed; passing
        // null or the current target reuses the cached list.
        if(m_Sprites == null || (targetObj != null && m_TargetObject != targetObj)) {
            m_TargetObject = targetObj == null ? m_TargetObject : targetObj;
            m_Sprites = m_TargetObject.GetComponentsInChildren<AlriLix>();
        }

        // Only null falls back to the serialized m_RampName; an empty string is applied as given.
        string rampToApply = rampName == null ? m_RampName : rampName;
        if (m_TargetObject != null)
        {
            for (var i = 0; i < m_Sprites.Length; i++)
            {
                MultiColorRamp mcr = m_Sprites[i].gameObject.GetComponent<MultiColorRamp>();
                if (mcr == null)
                    mcr = m_Sprites[i].gameObject.AddComponent<MultiColorRamp>();

                if(m_CachedMaterial == null) {
                    m_CachedMaterial = new Material(m_Sprites[i].MeshRenderer.sharedMaterial);
                }

                // Assigning sharedMaterial keeps all sprites on the single copy instead of giving
                // each renderer its own instance.
                m_Sprites[i].MeshRenderer.sharedMaterial = m_CachedMaterial;

                mcr.ReplacementShader = m_RampReplacementShader;

                mcr.RampData = m_RampData;
                mcr.RampName = rampToApply;
            }
        }
    }
}
