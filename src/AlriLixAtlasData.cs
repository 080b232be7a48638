using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// <para>
/// AlriLix Atlas Data class for defining a texture atlas.
/// </para>
/// <para>
/// The data is used to look up the sprites of the atlas texture at the resolution fitting the screen scale.
/// </para>
/// </summary>
public class AlriLixAtlasData : MonoBehaviour
{

    #region const

    /// <summary>
    /// Marks the cached resolution index as not yet resolved.
    /// </summary>
    protected const int INVALID_RESOLITION_INDEX = -1;

    #endregion

    #region serialized fields

    [SerializeField]
    protected string m_AtlasName;
    /// <summary>
    /// Not serialized, so it only holds a value assigned at runtime.
    /// </summary>
    private AssetBundle m_SourceBundle = null;
    [SerializeField]
    private string m_CreatedVersion;
    [SerializeField]
    private string m_GeneratedVersion;
    [SerializeField]
    protected List<AtlasDataResolution> m_Resolutions = new List<AtlasDataResolution>();
    [SerializeField]
    protected List<string> m_Sprites = new List<string>();

    #endregion

    #region fields

    private int m_CurrentResolutionIndex = INVALID_RESOLITION_INDEX;

    #endregion

    #region public properties

    /// <summary>
    /// Get the Sprite Atlas's name
    /// </summary>
    public string AtlasName
    {
        get { return m_AtlasName; }
        set { m_AtlasName = value; }
    }

    /// <summary>
    /// Get the number of sprites in the Sprite Atlas
    /// </summary>
    public int SpriteCount
    {
        get { return m_Sprites.Count; }
    }

	/// <summary>
	/// The source asset bundle this sprite atlas data was originally from.
	/// </summary>
	public AssetBundle SourceBundle
	{
		get { return m_SourceBundle; }
		set { m_SourceBundle = value; }
	}

    /// <summary>
    /// Get the Budge version this data was created with.
    /// </summary>
    public string CreatedVersion
    {
        get { return m_CreatedVersion; }
        set { }
    }

    /// <summary>
    /// Get the Budge version this data was generated with.
    /// </summary>
    public string GeneratedVersion
    {
        get { return m_GeneratedVersion; }
        set { }
    }

    /// <summary>
    /// Get the list of [AtlasDataResolution] for the data.
    /// </summary>
    public List<AtlasDataResolution> Resolutions
    {
        get { return m_Resolutions; }
    }

    /// <summary>
    /// Get the list of [SpriteData] for the data at the [AlriLix.ScreenScale] resolution.
    /// </summary>
    public List<SpriteData> SpriteDataList
    {
        get
        {
            return GetCurrentResolutionSpriteDatas();
        }
    }

    /// <summary>
    /// Get the list of [Sprites]
    /// </summary>
    public List<string> Sprites
    {
        get { return m_Sprites; }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Get the [SpriteData] at a specific index for the maximum resolution
    /// </summary>
    /// <param name="index">The sprite's index</param>
    /// <returns>A [SpriteData]</returns>
    public SpriteData GetSpriteDataByIndex(int index)
    {
        // Uses the last resolution entry.
        return GetSpriteDataByIndex(m_Resolutions.Count - 1, index);
    }

    /// <summary>
    /// Get the [SpriteData] at a specific index for a specific resolution
    /// </summary>
    /// <param name="resolution">The resolution to check at</param>
    /// <param name="index">The sprite's index</param>
    /// <returns>A [SpriteData]</returns>
    public SpriteData GetSpriteDataByIndex(int resolution, int index)
    {
        // The index is mapped to a sprite name and then looked up by name in that resolution's
        // data, so every resolution must hold every name in m_Sprites.
        return m_Resolutions[resolution].SpriteDataList[m_Sprites[index]];
    }

    /// <summary>
    /// Get the [SpriteData] at a specific index of the current resolution used by the game
    /// </summary>
    /// <param name="index">The sprite's index</param>
    /// <returns>A [SpriteData]</returns>
    public virtual SpriteData GetCurrentResolutionSpriteDataByIndex(int index)
    {
        // Resolved once and cached. Later ScreenScale changes do not affect this method, unlike
        // GetCurrentResolutionSpriteDatas, which recomputes on each call.
        if (m_CurrentResolutionIndex == INVALID_RESOLITION_INDEX)
        {
            m_CurrentResolutionIndex = GetCurrentResolutionIndex();
        }
        return m_Resolutions[m_CurrentResolutionIndex].SpriteDataList[m_Sprites[index]];
    }

    /// <summary>
    /// Get the [SpriteData] list of the current resolution scale used by the game
    /// </summary>
    /// <returns>A list of [SpriteData]</returns>
    public virtual List<SpriteData> GetCurrentResolutionSpriteDatas()
    {
        int resolution = GetCurrentResolutionIndex();
        return m_Resolutions[resolution].SpriteDataList.Values;
    }

    /// <summary>
    /// Get the resolution index from the screen scale
    /// </summary>
    /// <returns>A resolution index</returns>
    public virtual int GetCurrentResolutionIndex()
    {
        // Needs at least one entry, since the result indexes m_Resolutions. Outside play mode the
        // last entry is always used.
        int resolution = m_Resolutions.Count - 1;

        if (Application.isPlaying)
        {
            //find the resolution index we need for this scale.
            for (int i = m_Resolutions.Count - 1; i >= 0; i--)
            {
                // Walks back from the last entry and stops at the first Scale above ScreenScale.
                // Scales [4, 2, 1] with ScreenScale 2.5 give 1; if the last Scale already exceeds
                // it, the last index is kept.
                if (AlriLix.ScreenScale >= m_Resolutions[i].Scale)
                {
                    resolution = i;
                }
                else
                {
                    break;
                }
            }
        }
        return resolution;
    }

    #endregion

}

#region subclassing

/// <summary>
/// Unity does not serialize Dictionary, so keys and values are mirrored into two parallel lists
/// around serialization.
/// </summary>
[Serializable]
public class AlriLixDictionary <TKey, TValue> : ISerializationCallbackReceiver
{    
    [SerializeField]
    List<TKey> m_Keys = new List<TKey> ();
    [SerializeField]
    List<TValue> m_Values = new List<TValue> ();

    /// <summary>
    /// The live data; it is not serialized itself.
    /// </summary>
    Dictionary<TKey, TValue> m_Dictionary = new Dictionary<TKey, TValue>();

    public Dictionary<TKey, TValue> AlriLixDictionaryData
    {
        get { return m_Dictionary; }
    }

    public void Add(TKey key, TValue value)
    {
        // Throws on a duplicate key.
        m_Dictionary.Add(key, value);
    }

    public void Clear()
    {
        m_Dictionary.Clear();
    }

    /// <summary>
    /// Keys and Values return the serialized lists, which only match the dictionary as of the last
    /// serialize or deserialize.
    /// </summary>
    public List<TValue> Values
    {
        get { return m_Values; }
    }

    public List<TKey> Keys
    {
        get { return m_Keys; }
    }

    public TValue this[TKey key]
    {
        get { return m_Dictionary[key]; }
        // Set adds or replaces; get throws for a missing key.
        set { m_Dictionary[key] = value; }
    }

    // save the dictionary to lists
    public void OnBeforeSerialize()
    {
        // The lists are rebuilt from scratch, in dictionary enumeration order.
        m_Keys.Clear();
        m_Values.Clear();
        foreach(KeyValuePair<TKey, TValue> pair in m_Dictionary)
        {
            m_Keys.Add(pair.Key);
            m_Values.Add(pair.Value);
        }
    }

    // load dictionary from lists
    public void OnAfterDeserialize() {
        m_Dictionary.Clear();

        // Unequal counts mean one of the types did not serialize.
        if (m_Keys.Count != m_Values.Count)
        {
            throw new Exception (string.Format ("There are {0} keys and {1} values after deserialization. Make sure that both key and value types are serializable.", m_Keys.Count, m_Values.Count));
        }

        for (var i = 0; i < m_Keys.Count; i++)
        {
            // Duplicate keys in the lists make this throw.
            m_Dictionary.Add(m_Keys[i], m_Values[i]);
        }
    }
}

#endregion
