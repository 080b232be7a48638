using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the named scene as soon as this object wakes. An empty name leaves the object inert.
/// </summary>
public class SceneChanger : MonoBehaviour
{
#region Variables

    [SerializeField]
    private string m_SceneName;

    #endregion

    #region Mono Behaviour Methods

    /// <summary>
    /// Called when the behaviour wakes up. This happens BEFORE all other events (i.e Start, Update, etc...).
    /// </summary>
    void Awake()
    {
        if( string.IsNullOrEmpty( m_SceneName ) == false )
        {
            // LoadScene defaults to single mode, so the current scene, including this object, is
            // unloaded.
            SceneManager.LoadScene( m_SceneName );
        }
    }

    #endregion
}
