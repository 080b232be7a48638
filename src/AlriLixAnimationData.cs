using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// <para>
/// AlriLix Animation Data class for defining animation clips of a sprite atlas in terms of which frames(sprites) in the atlas it should play through.
/// </para>
/// <para>
/// The data works with the [BudgeAnimatedSprite] class.
/// </para>
/// </summary>
public class AlriLixAnimationData : MonoBehaviour
{
    #region serialized fields

    [SerializeField, HideInInspector]
    private List<AlriLixAnimationClip> m_AnimationClips = new List<AlriLixAnimationClip>();

    #endregion

    #region public properties

    /// <summary>
    /// Get the list of registered [AlriLixAnimationClip] for the animation data.
    /// </summary>
    public List<AlriLixAnimationClip> AnimationClips
    {
        get { return m_AnimationClips; }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Get the [AlriLixAnimationClip] index by its name.
    /// </summary>
    /// <param name="name">The clips unique name</param>
    /// <returns>The clips index or -1 for INVALID_INDEX</returns>
    public int GetClipIdByName(string name)
    {
        // Linear, case-sensitive ordinal match; the first clip with the name wins.
        for(int i = 0; i < m_AnimationClips.Count; i++)
        {
            if(m_AnimationClips[i].ClipName == name)
            {
                return i;
            }
        }
        // Play treats -1 as invalid and fires the started and completed callbacks without playing.
        return -1;
    }

    #endregion
}
