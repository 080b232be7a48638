/*
 * Holds one sprite's mesh data, material path and anchor as plain serialized fields.
 */
using System;
using UnityEngine;

//----------------------------------------------------------------------------------
// SpriteData
//----------------------------------------------------------------------------------
// A data class for storing individual sprite within a sprite sheet.
//----------------------------------------------------------------------------------
[Serializable]
public class SpriteData
{
    //----------------------------------------------------------------------------------
    // PUBLIC MEMBERS
    //----------------------------------------------------------------------------------
    public string name;
    public Vector3[] vertices;
    public Vector2[] uvs;
    /// <summary>
    /// Defaults to two triangles, 0-3-1 and 2-3-0, sharing edge 0–3 of a four-vertex quad.
    /// </summary>
    public int[] indices = new int[]{0, 3, 1, 2, 3, 0};
    /// <summary>
    /// Loaded through Resources by this path, or from a bundle by its file name.
    /// </summary>
    public string material;
	public string sourceTextureGUID;
    public AlriLixAtlasBuilderTextureInfo.eSpriteAnchor anchor;
}
