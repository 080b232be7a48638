using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The AlriLix Animation Frame component to be added to the [AlriLixAnimationData] of a animation clips onFrame event list
/// </summary>
[Serializable]
public class AlriLixAnimationFrame
{
    #region serialized fields

    [SerializeField]
    private AlriLixAtlasData m_SpriteAtlas;
    /// <summary>
    /// The sprite is kept by name and resolved to an index on read, so the frame follows its sprite
    /// if the atlas list is reordered.
    /// </summary>
    [SerializeField]
    private string m_SpriteName;
    [SerializeField]
    private bool m_TriggerEvent;
    [SerializeField]
    private int m_EventInt;
    [SerializeField]
    private float m_EventFloat;
    [SerializeField]
    private string m_EventInfo = string.Empty;

    #endregion

    #region constructor

    public AlriLixAnimationFrame(AlriLixAtlasData data = null, int spriteId = 0)
    {
        // The atlas must be set before SpriteId, whose setter looks the name up in it.
        SpriteAtlas = data;
        SpriteId = spriteId;
    }

    public AlriLixAnimationFrame(AlriLixAnimationFrame source)
    {
        CopyFrom(source);
    }

    #endregion

    #region public properties

    /// <summary>
    /// The [AlriLixAtlasData] to play this frame from
    /// </summary>
    public AlriLixAtlasData SpriteAtlas
    {
        get { return m_SpriteAtlas; }
        set { m_SpriteAtlas = value; }
    }

    /// <summary>
    /// The current sprite index played at this animated frame
    /// </summary>
    public int SpriteId
    {
        // A name missing from the atlas reads as index 0.
        get { return Mathf.Max(0, m_SpriteAtlas.Sprites.IndexOf(m_SpriteName)); }
        set
        {
            // With no atlas or an out-of-range index, the stored name is left unchanged.
            if ((m_SpriteAtlas != null) && (value >= 0) && (value < m_SpriteAtlas.Sprites.Count))
            {
                m_SpriteName = m_SpriteAtlas.Sprites[value];
            }
        }
    }

    /// <summary>
    /// Should an event fire when the animation frame is reached
    /// </summary>
    public bool TriggerEvent
    {
        get { return m_TriggerEvent; }
        set { m_TriggerEvent = value; }
    }

    /// <summary>
    /// The info for this events information - default, empty
    /// </summary>
    public string EventInfo
    {
        get { return m_EventInfo; }
        set { m_EventInfo = value; }
    }

    /// <summary>
    /// An integer value to trigger from the frame animation event, for around default 0
    /// </summary>
    public int EventInt
    {
        get { return m_EventInt; }
        set { m_EventInt = value; }
    }

    /// <summary>
    /// An float value to trigger from the frame animation event, for around default 0
    /// </summary>
    public float EventFloat
    {
        get { return m_EventFloat; }
        set { m_EventFloat = value; }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Copy ther source animation frames settings from the one time to this new one(s)
    /// </summary>
    /// <param name="source">The source animation frame to copy from</param>
    public void CopyFrom(AlriLixAnimationFrame source)
    {
        SpriteAtlas = source.SpriteAtlas;
        // Copies the name directly, so it is kept even when it is absent from the atlas.
        m_SpriteName = source.m_SpriteName;
        TriggerEvent = source.TriggerEvent;
        EventInfo = source.EventInfo;
        EventInt = source.EventInt;
        EventFloat = source.EventFloat;
    }

    #endregion
}
