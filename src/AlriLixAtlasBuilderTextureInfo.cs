using UnityEngine;
using System;

//----------------------------------------------------------------------------------
// AlriLixAtlasBuilderTextureInfo
//----------------------------------------------------------------------------------
// Stores information about added textures in the AlriLix Atlas Builder
//----------------------------------------------------------------------------------
[Serializable]
public class AlriLixAtlasBuilderTextureInfo
{
    //----------------------------------------------------------------------------------
    // PUBLIC ENUM
    //----------------------------------------------------------------------------------    
    public enum eSpriteAnchor
    {
        /// <summary>
        /// Values are serialized as integers, so reordering the entries changes saved anchors.
        /// Order runs left to right, top to bottom. CUSTOM uses CustomAnchorX and CustomAnchorY.
        /// </summary>
        TOP_LEFT = 0,
        TOP_CENTER,
        TOP_RIGHT,
        MIDDLE_LEFT,
        MIDDLE_CENTER,
        MIDDLE_RIGHT,
        BOTTOM_LEFT,
        BOTTOM_CENTER,
        BOTTOM_RIGHT,
        CUSTOM,
    }
    
    //----------------------------------------------------------------------------------
    // PRIVATE MEMBERS
    //----------------------------------------------------------------------------------
    [SerializeField] private string m_TexturePath;
    [SerializeField] private string m_Name;
    [SerializeField] private eSpriteAnchor m_Anchor = eSpriteAnchor.MIDDLE_CENTER;
    [SerializeField] private float m_CustomAnchorX;
    [SerializeField] private float m_CustomAnchorY;
    [SerializeField] private bool m_OverlapVertices;
    /// <summary>
    /// Hidden in the inspector, but still saved with the asset.
    /// </summary>
    [SerializeField, HideInInspector] private bool m_IsEmpty;

    //----------------------------------------------------------------------------------
    // CONSTRUCTORS
    //----------------------------------------------------------------------------------
    public AlriLixAtlasBuilderTextureInfo(string texturePath)
    {
        // Going through the setter derives Name from the path.
        TexturePath = texturePath;
    }

    //----------------------------------------------------------------------------------
    // PROPERTIES
    //----------------------------------------------------------------------------------
    public string Name
    {
        get { return m_Name; }
        // Name can change only through TexturePath or a subclass.
        protected set { m_Name = value; }
    }

	/// <summary>
	/// Texture path to Texture2D
	/// </summary>
	public string TexturePath
    {
        get { return m_TexturePath; }
        set 
        {
            m_TexturePath = value;
            // FileInfo throws for a null or empty path.
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(m_TexturePath);
            // Only the last extension is dropped. "Assets/ui/btn.ok.png" becomes "btn.ok".
            Name = System.IO.Path.GetFileNameWithoutExtension(fileInfo.Name);
        }
    }

    /// <summary>
    /// Anchor type of the texture
    /// </summary>
    public eSpriteAnchor Anchor
    {
        get { return m_Anchor; }
        set { m_Anchor = value; }
    }

    /// <summary>
    /// X position of custom anchor
    /// </summary>
    public float CustomAnchorX
    {
        get { return m_CustomAnchorX; }
        set { m_CustomAnchorX = value; }
    }

    /// <summary>
    /// Y position of custom anchor
    /// </summary>
    public float CustomAnchorY
    {
        get { return m_CustomAnchorY; }
        set { m_CustomAnchorY = value; }
    }

	/// <summary>
	/// If more than 1.0f px per unit, use custom overlay setting
	/// </summary>
	public bool OverlapVertices
	{
		get { return m_OverlapVertices; }
		set { m_OverlapVertices = value; }
	}

	/// <summary>
	/// If the texture is empty
	/// </summary>
	public bool IsEmpty
	{
		get { return m_IsEmpty; }
		set { m_IsEmpty = value; }
	}
}
