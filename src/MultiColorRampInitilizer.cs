using UnityEngine;

/// <summary>
/// Applies a named colour-ramp profile of its ramp data to the materials of its renderers (by default all those on
/// and below this object). The profile it starts with is applied at Start.
/// </summary>
public class MultiColorRampInitilizer : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private MultiColorRampData m_RampData;

    [SerializeField]
    private string m_Profile;

    [Tooltip("Left empty, the renderers on and below this object.")]
    [SerializeField]
    private Renderer[] m_Renderers = new Renderer[0];

    #endregion

    #region Unity Methods

    private void Start()
    {
        if (!string.IsNullOrEmpty(m_Profile))
        {
            SetProfile(m_Profile);
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Applies the profile; refreshRenderers first gathers the renderers below again, for visuals loaded since.
    /// </summary>
    public void SetProfile(string profile, bool refreshRenderers = false)
    {
        m_Profile = profile;

        if (refreshRenderers || m_Renderers.Length == 0)
        {
            m_Renderers = GetComponentsInChildren<Renderer>(true);
        }

        for (int i = 0; i < m_Renderers.Length; i++)
        {
            m_RampData.ApplyRamp(m_Profile, m_Renderers[i].material);
        }
    }

    #endregion
}
