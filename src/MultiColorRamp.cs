using UnityEngine;

/// <summary>
/// Puts a named colour ramp of its ramp data on the material of its renderer, the ramp shader swapped in first
/// where one is given.
/// </summary>
public class MultiColorRamp : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private Shader m_ReplacementShader;

    [SerializeField]
    private MultiColorRampData m_RampData;

    [SerializeField]
    private string m_RampName;

    #endregion

    #region Properties

    public Shader ReplacementShader
    {
        set { m_ReplacementShader = value; }
    }

    public MultiColorRampData RampData
    {
        set { m_RampData = value; }
    }

    public string RampName
    {
        set { SetRamp(value); }
    }

    #endregion

    #region Unity Methods

    private void Start()
    {
        if (!string.IsNullOrEmpty(m_RampName))
        {
            SetRamp(m_RampName);
        }
    }

    #endregion

    #region Public Methods

    public void SetRamp(string rampName)
    {
        m_RampName = rampName;

        Material material = GetComponent<Renderer>().sharedMaterial;
        if (m_ReplacementShader != null)
        {
            material.shader = m_ReplacementShader;
        }

        m_RampData.ApplyRamp(rampName, material);
    }

    #endregion
}
