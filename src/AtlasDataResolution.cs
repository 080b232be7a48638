/*
 * Holds one resolution variant of an atlas: a scale factor and a dictionary from sprite name to
 * that sprite's mesh and material data, both serialized with the atlas. The renderer compares
 * Scale with the screen scale to choose a variant, then looks the current sprite up in
 * SpriteDataList.
 */
using System;
using UnityEngine;

//----------------------------------------------------------------------------------
// AtlasDataResolution
//----------------------------------------------------------------------------------
// A serializable class to store index data for Budge SpriteAtlas
//----------------------------------------------------------------------------------
[Serializable]
public class AtlasDataResolution
{
    //----------------------------------------------------------------------------------
    // PRIVATE MEMBERS
    //----------------------------------------------------------------------------------
    [SerializeField] private float m_Scale = 1.0f;
    /// <summary>
    /// Created inline and exposed without a setter, so callers fill or clear the same dictionary in
    /// place.
    /// </summary>
    [SerializeField] private DictionaryStringSpriteData m_SpriteDataList = new DictionaryStringSpriteData();

    //----------------------------------------------------------------------------------
    // CONSTRUCTOR
    //----------------------------------------------------------------------------------
    /// <summary>
    /// Initialize AtlasDataResolution instances
    /// </summary>
    /// <param name="scale"></param>
    public AtlasDataResolution(float scale)
    {
        m_Scale = scale;
    }

    //----------------------------------------------------------------------------------
    // GETTERS
    //----------------------------------------------------------------------------------
    /// <summary>
    /// Sprite data dictionary
    /// </summary>
    public DictionaryStringSpriteData SpriteDataList
    {
        get { return m_SpriteDataList; }
    }  
   
    public float Scale
    {
        get { return m_Scale; }
        set { m_Scale = value; }
    }

    //----------------------------------------------------------------------------------
    // PUBLIC METHODS
    //----------------------------------------------------------------------------------
    public void ClearData()
    {
        // Removes every sprite entry but keeps the scale.
        m_SpriteDataList.Clear();
    }

    public override string ToString()
    {
        // E.g. a scale of 2 gives "@2x".
        return "@" + m_Scale + "x";
    }
}
