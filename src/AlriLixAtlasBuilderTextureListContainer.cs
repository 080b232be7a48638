using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Debug = Debudge;

//----------------------------------------------------------------------------------
// AlriLixAtlasBuilderTextureListContainer
//----------------------------------------------------------------------------------
// A serializable collection for managing list of texture infos,
// used by AlriLix Atlas Builder
//----------------------------------------------------------------------------------
[Serializable]
public class AlriLixAtlasBuilderTextureListContainer
{
    //----------------------------------------------------------------------------------
    // PRIVATE STATIC READONLY MEMBERS
    //----------------------------------------------------------------------------------
    private static readonly Regex m_Regex = new Regex(@"\d+|\D+");
    
    //----------------------------------------------------------------------------------
    // PRIVATE MEMBERS
    //----------------------------------------------------------------------------------
    [SerializeField] protected List<AlriLixAtlasBuilderTextureInfo> m_TextureInfos = new List<AlriLixAtlasBuilderTextureInfo>();

    //----------------------------------------------------------------------------------
    // PROPERTIES
    //----------------------------------------------------------------------------------
    /// <summary>
    /// Get AlriLixAtlasBuilderTextureInfo from list based on the index
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public AlriLixAtlasBuilderTextureInfo this[int key]
    {
        get { return m_TextureInfos[key]; }
        set { m_TextureInfos[key] = value; }
    }
    /// <summary>
    /// Get the count of list of AlriLixAtlasBuilderTextureInfo
    /// </summary>
    public int Count
    {
        get { return m_TextureInfos.Count; }
    }

    /// <summary>
    /// Add a string to the list
    /// </summary>
    /// <param name="path"></param>
    public void Add(string path)
    {
        m_TextureInfos.Add(new AlriLixAtlasBuilderTextureInfo(path));
    }

    /// <summary>
    /// Add a texture info to the list
    /// </summary>
    /// <param name="texture"></param>
    public void AddTextureInfo(AlriLixAtlasBuilderTextureInfo texture)
    {
        m_TextureInfos.Add(texture);
    }

    /// <summary>
    /// Clear the list
    /// </summary>
    public void Clear()
    {
        m_TextureInfos.Clear();
    }

	/// <summary>
	/// Remove item from the list
	/// </summary>
	/// <param name="index"></param>
	/// <param name="count"></param>
	public void RemoveRange(int index, int count)
	{
		m_TextureInfos.RemoveRange(index, count);
	}

    /// <summary>
    /// Remove the item at asset at the index
    /// </summary>
    /// <param name="index"></param>
    public void RemoveAt(int index)
    {
        m_TextureInfos.RemoveAt(index);
    }

	/// <summary>
	/// Find the first index of the element containing a path in the list
	/// </summary>
	public int FindIndex(Predicate<AlriLixAtlasBuilderTextureInfo> match)
	{
		return m_TextureInfos.FindIndex(match);
	}

    /// <summary>
    /// Removes item from the list
    /// </summary>
    /// <param name="match"></param>
    public void Remove(Predicate<AlriLixAtlasBuilderTextureInfo> match)
	{
	    // Only the first matching entry is removed.
	    int index = m_TextureInfos.FindIndex(match);
		if (index >= 0)
		    m_TextureInfos.RemoveAt(index);
	}

	/// <summary>
	/// Checks if the list contains a path
	/// </summary>
	/// <param name="path"></param>
	/// <returns></returns>
	public bool Contains(string path)
	{
        foreach (var textureInfo in m_TextureInfos)
        {
            // Exact, case-sensitive path comparison.
            if (textureInfo.TexturePath == path)
                return true;
        }

        return false;
	}

    /// <summary>
    /// Sorting by natural order
    /// </summary>
    public void SortByName()
    {
        // List.Sort is not stable, so entries that compare equal may change order.
        m_TextureInfos.Sort((CompareTextureName));
    }

	/// <summary>
	/// Set the overlap setting for all textures info
	/// </summary>
	public void SetOverlapForAll(bool overlap)
	{
		for (int i=0; i<m_TextureInfos.Count; ++i)
		{
			m_TextureInfos[i].OverlapVertices = overlap;
		}
	}

    /// <summary>
    /// Names must be non-empty, because First() throws when there are no matches.
    /// CompareTextureName guarantees this.
    /// </summary>
    private static int NaturalSort(string string1, string string2)
    {
        // Collect all matches.
        MatchCollection matches1 = m_Regex.Matches(string1);
        int length1 = matches1.Cast<Match>().OrderByDescending(match => match.Length).First().Value.Length;


        // Collect all matches.
        MatchCollection matches2 = m_Regex.Matches(string2);
        int length2 = matches2.Cast<Match>().OrderByDescending(match => match.Length).First().Value.Length;

        // Every number is padded to the longest run in either name. "walk2" vs "walk10" compares
        // "walk0002" with "walk0010", so walk2 sorts first.
        int length = Mathf.Max(length1, length2);

        string output = string.Empty;
        for (int i=0; i<length; ++i)
        {
            output += "0";
        }

        return string.Compare(GetNaturalString(matches1, output), GetNaturalString(matches2, output));
    }

    private static string GetNaturalString(MatchCollection original, string outputString)
    {
        // Collect all matches.
        string output = string.Empty;

        foreach (Match match in original)
        {
            int intDump;
            // Digit runs too large for Int32 fail to parse and are compared as plain text.
            if (Int32.TryParse(match.Value, out intDump))
            {
                // A format of zeros left-pads with zeros. A number longer than the format is
                // written in full.
                output += intDump.ToString(outputString);
            }
            else
            {
                output += match.Value;
            }
        }

        return output;
    }

    private static int CompareTextureName(AlriLixAtlasBuilderTextureInfo texture1, AlriLixAtlasBuilderTextureInfo texture2)
    {
        // Null or unnamed entries sort before named ones, and two such entries compare equal.
        if (texture1 == null || string.IsNullOrEmpty(texture1.Name))
        {
            if (texture2 == null || string.IsNullOrEmpty(texture2.Name))
                return 0;
            else
                return -1;
        }

        if (texture2 == null || string.IsNullOrEmpty(texture2.Name))
            return 1;

        return NaturalSort(texture1.Name, texture2.Name);
    }
}
