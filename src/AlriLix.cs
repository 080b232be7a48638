/*
 * Renders one sprite from an atlas asset as a mesh on the attached MeshFilter, picking one of the
 * atlas's resolution variants from the screen scale. Changes to the atlas, sprite name or sprite
 * id go through Refresh or Build. Build runs PreBuild to fetch the sprite's data from the cached
 * resolution, copies its vertices, UVs and indices into the mesh, fills the vertex colors and then
 * assigns the material. Materials load from Resources unless a bundle is set on the component or
 * the atlas, in which case they load from that bundle by file name. The cached resolution is
 * cleared by Refresh and on atlas changes, so the next Build chooses again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;

//----------------------------------------------------------------------------------
// AlriLix
//----------------------------------------------------------------------------------
// Render sprites based generated Budge SpriteAtlas
//----------------------------------------------------------------------------------
[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
[ExecuteInEditMode]
public class AlriLix : MonoBehaviour
{
    //----------------------------------------------------------------------------------
    // PUBLIC STATIC
    //----------------------------------------------------------------------------------
    public const float DEFAULT_DPI = 132.0f;
    public const float DEFAULT_SCREEN_SCALE = 1.0f;

    /// <summary>
    /// Shared by every instance; only lookups that found a shader are stored.
    /// </summary>
    private static Dictionary<string, Shader> ShaderMap = new Dictionary<string, Shader>();
    /// <summary>
    /// Negative means no override, so ScreenScale falls back to detection; the setter accepts only
    /// positive values, so once set the override can't be cleared through the property.
    /// </summary>
    private static float m_CustomScreenScale = -1.0f;

    //----------------------------------------------------------------------------------
    // PROTECTED MEMBERS
    //----------------------------------------------------------------------------------
    [HideInInspector, SerializeField] protected AlriLixAtlasData m_AtlasData;
    [HideInInspector, SerializeField] protected string m_CurrentSprite;

	[HideInInspector, SerializeField] protected Color m_Color = Color.white;
	/// <summary>
	/// Kept apart from m_Color.a: the color setter copies its alpha here, while Alpha writes here
	/// and, in play mode only, into m_Color.a.
	/// </summary>
	[HideInInspector, SerializeField] protected float m_Alpha = 1.0f;

	private Mesh m_Mesh;
	/// <summary>
	/// Reused buffer for per-vertex colors, reallocated only when the mesh's vertex count changes.
	/// </summary>
	private Color[] m_MeshColors;
    
    /// <summary>
    /// When true, UpdateMaterial replaces the renderer's material with the atlas material; when
    /// false, it only moves the new texture onto whatever material is attached.
    /// </summary>
    [HideInInspector, SerializeField] protected bool m_UsingOriginalMaterial = true;

	//----------------------------------------------------------------------------------
	// PRIVATE MEMBERS
	//----------------------------------------------------------------------------------
	private SpriteData m_CurrentSpriteData;
    /// <summary>
    /// Null means the Resolution property will choose again on its next access.
    /// </summary>
    private AtlasDataResolution m_Resolution;

    /// <summary>
    /// Compared with the requested path in GetMaterial to skip reloading the same Resources
    /// material.
    /// </summary>
    private string m_CurrentMaterialPath;
    private Material m_CurrentMaterial;

    private MeshRenderer m_MeshRenderer;
	/// <summary>
	/// Serialized so a bundle set in the editor persists; when null, GetMaterial may copy the
	/// atlas's bundle here.
	/// </summary>
	[HideInInspector, SerializeField] private AssetBundle m_SourceBundle;

    //--------------------------------------
    // Getters/Setters
    //--------------------------------------

    /// <summary>
    /// If the mesh is empty, build it
    /// </summary>
    private Mesh SpriteMesh
    {
        get
        {
            // Builds on first access; with no atlas assigned, Build returns before creating a mesh
            // and this returns null.
            if (m_Mesh == null || m_Mesh.uv == null)
                Build();

            return m_Mesh;
        }
    }

    /// <summary>
    /// Returns the atlas data for the renderer
    /// </summary>
    public AlriLixAtlasData AtlasData
    {
        get { return m_AtlasData; }
        set
        {
            if (m_AtlasData != value)
            {
                m_AtlasData = value;
                // Clearing the cached resolution makes the Build below select one from the new
                // atlas.
                m_Resolution = null;
                Build();
            }
        }
    }

    /// <summary>
    /// Get/ set the id of the sprite
    /// </summary>
    public int SpriteId
    {
        get
        {
            // IndexOf gives -1 for a missing or null name, and the clamp turns that into 0, so an
            // unknown sprite reports id 0.
            int index = m_AtlasData.Sprites.IndexOf(CurrentSprite);
            return Mathf.Clamp(index, 0, m_AtlasData.Sprites.Count - 1);;
        }
        set
        {
            // Only the upper bound is checked: ids at or past Count are ignored, so callers must
            // pass a non-negative id.
            if (value < m_AtlasData.Sprites.Count)
            {
                // Going through CurrentSprite triggers Refresh(false), which rebuilds without
                // re-checking the attached material.
                if (m_CurrentSprite != m_AtlasData.Sprites[value])
                    CurrentSprite = m_AtlasData.Sprites[value];
            }
        }
    }

    public List<SpriteData> SpriteDataList
    {
        // Reads straight through to the atlas, so an atlas must be assigned.
        get { return m_AtlasData.SpriteDataList; }
    }

    /// <summary>
    /// Returns the name of the currenlty used sprite
    /// </summary>
    public string CurrentSprite
    {
        get { return m_CurrentSprite; }
        set
        {
            if (m_CurrentSprite != value)
            {	
                m_CurrentSprite = value;
                // Passing false keeps the cached m_UsingOriginalMaterial, so a sprite change alone
                // doesn't re-evaluate the material.
                Refresh(false);
			}
        }
    }
	
	/// <summary>
	/// Gets / Sets the current color
	/// </summary>
	public Color color
	{
		get { return m_Color; }
		set
		{
			if (value != m_Color)
			{
                m_Color = value;
                // Keeps m_Alpha in step so the Alpha getter reports the new color's alpha.
                m_Alpha = m_Color.a;
                UpdateColors();
			}
		}
	}

	/// <summary>
	/// Gets / Sets alpha of the color
	/// </summary>
	public float Alpha
	{
		get { return m_Alpha; }
		set
		{
			m_Alpha = value;
            // In edit mode SetAlpha returns early, so only m_Alpha changes and the mesh keeps its
            // old colors.
            SetAlpha(m_Alpha);
		}
	}

	public AssetBundle SourceBundle
	{
		get { return m_SourceBundle; }
		set { m_SourceBundle = value; }
	}
	
	/// <summary>
	/// Get screen scale according to DPI, return 1 if iPhone 4S
	/// </summary>
	public static float ScreenScale
	{
	    get
	    {
            if (m_CustomScreenScale > 0.0f)
                return m_CustomScreenScale;

            // Models whose name contains "iPhone4" (any case) get scale 1; otherwise the scale is
            // dpi over 132, e.g. 264 dpi gives 2.0.
            if (SystemInfo.deviceModel.IndexOf("iPhone4", StringComparison.OrdinalIgnoreCase) >= 0)
	            return DEFAULT_SCREEN_SCALE;
	        else
	        {
	            return Screen.dpi / DEFAULT_DPI;
	        }
	    }
		set
		{
			if (value > 0.0f)
			{
				m_CustomScreenScale = value;
			}
		}
	}

    public MeshRenderer MeshRenderer
    {
        get
        {
            if (m_MeshRenderer == null)
                m_MeshRenderer = GetComponent<MeshRenderer>();
            return m_MeshRenderer;
        }
    }

    /// <summary>
    /// Current data resolution that the renderer is using
    /// </summary>
    private AtlasDataResolution Resolution
    {
        get
        {
            // Recomputed on first use after any reset; GetResolution needs an atlas with at least
            // one resolution.
            if (m_Resolution == null)
                m_Resolution = GetResolution();
            return m_Resolution;
        }
    }

	//----------------------------------------------------------------------------------
	// METHODS
	//----------------------------------------------------------------------------------
    protected virtual void Awake()
    {
        // Builds on load so a serialized atlas and sprite show without a Refresh;
        // ExecuteInEditMode makes this run in the editor too.
        if (m_Mesh == null || m_Mesh.uv == null) 
            Build();
    }

    private void OnDestroy()
    {
        m_Mesh = null;
        m_AtlasData = null;
        m_MeshColors = null;
        m_CurrentMaterialPath = null;
        m_Resolution = null;
    }

    /// <summary>
    /// Refresh the renderer
    /// </summary>
    public virtual void Refresh(bool checkForOriginalMaterial = true)
    {
        // Dropping the cached resolution lets Build pick again, e.g. after ScreenScale changed.
        m_Resolution = null;
        Build(checkForOriginalMaterial);
    }

    /// <summary>
    /// Switch sprite in the current collections
    /// </summary>
    public virtual void SwitchSprite(string name)
    {
        // An unknown name maps to id 0, the first sprite.
        SpriteId = GetSpriteIdFromName(name);
    }

    /// <summary>
    /// Switch to another collections
    /// </summary>
    public virtual void SwitchCollection(AlriLixAtlasData newAtlas)
    {
        // Unlike the AtlasData setter this does not rebuild. Because m_CurrentSprite is null
        // afterwards, any later valid SpriteId assignment differs from it and triggers a Refresh,
        // as the SwitchCollectionAndSprite overloads rely on.
        if (newAtlas != m_AtlasData)
        {
            m_AtlasData = newAtlas;
            m_CurrentSprite = null;
            m_Resolution = null;
        }

		// Runs even when the atlas is unchanged, so newAtlas must not be null.
		SourceBundle = newAtlas.SourceBundle;
    }
	
	public void SwitchCollectionAndSprite(AlriLixAtlasData newAtlas, int newSpriteId)
	{
		SwitchCollection(newAtlas);
		SpriteId = newSpriteId;
	}
	
	public void SwitchCollectionAndSprite(AlriLixAtlasData newAtlas, string newSpriteName)
	{
		SwitchCollection(newAtlas);
		// Unknown names fall back to sprite 0.
		SpriteId = GetSpriteIdFromName(newSpriteName);
	}

    /// <summary>
    /// Get spriteID from the name, return 0 if it can't be found.
    /// </summary>
    /// <param name="name"></param>
    public int GetSpriteIdFromName(string name)
    {
        int index = 0;
        if (m_AtlasData != null)
        {
            // A missing name gives -1, mapped to 0; with no atlas the result is also 0.
            index = m_AtlasData.Sprites.IndexOf(name);
            if (index < 0)
                index = 0;
        }

        return index;
    }

    /// <summary>
    /// Revert to original material using the one from the resolution folder
    /// </summary>
    public void RevertToOriginalMaterial()
    {
        if (Application.isPlaying)
            return;
    }

    /// <summary>
    /// Get the appropriate resolution, you should not override this unless you want a complete control over
    /// the resolution selection process
    /// </summary>
    /// <param name="getDefaultResolution"></param>
    /// <returns></returns>
    public AtlasDataResolution GetResolution(bool getDefaultResolution = false)
    {
        // Defaults to the last entry, which is also the result in edit mode or when the default is
        // requested. The loop walks from the end, keeping each usable resolution whose Scale
        // ScreenScale reaches and stopping at the first it doesn't. With Scales [4, 2, 1] and
        // ScreenScale 2.5 it keeps 1, then 2, stops at 4 and returns 2.
        AtlasDataResolution resolutionData = m_AtlasData.Resolutions[m_AtlasData.Resolutions.Count - 1];

        if (Application.isPlaying && !getDefaultResolution)
        {
            // Get the highest resolution that we can get
            for (int i = m_AtlasData.Resolutions.Count - 1; i >= 0; i--)
            {
                // Resolutions with no loadable material for the current sprite are passed over
                // without ending the search.
                if (AtlasDataExists(m_AtlasData.Resolutions[i]))
                {
                    if (ScreenScale >= m_AtlasData.Resolutions[i].Scale)
                    {
                        resolutionData = m_AtlasData.Resolutions[i];
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        return resolutionData;
    }

    private bool AtlasDataExists(AtlasDataResolution resolutionData)
    {
        // Requires an entry for the current sprite with a material path. It then loads the
        // material to test it: by full path from Resources, or by file name without extension from
        // the bundle.
        if (resolutionData != null &&
            resolutionData.SpriteDataList != null &&
            resolutionData.SpriteDataList.Keys.Contains(m_CurrentSprite) &&
            !string.IsNullOrEmpty(resolutionData.SpriteDataList[m_CurrentSprite].material))
        {
            if (SourceBundle == null)
                return Resources.Load<Material>(resolutionData.SpriteDataList[m_CurrentSprite].material) != null;

            return SourceBundle.LoadAsset<Material>(Path.GetFileNameWithoutExtension(resolutionData.SpriteDataList[m_CurrentSprite].material)) != null;
        }

        return false;
    }

    /// <summary>
    /// Unload resource when it's not in use
    /// </summary>
    public void Unload(bool resourceUnload = true)
    {
		if (m_AtlasData != null)
		{
			m_AtlasData = null;
		}

		// With resourceUnload the material and its main texture are unloaded from memory;
		// otherwise only the reference is dropped. After Unload, Build returns early until an
		// atlas is assigned again.
		if (m_CurrentMaterial != null)
		{
			if (resourceUnload)
			{
				Resources.UnloadAsset(m_CurrentMaterial.mainTexture);
				Resources.UnloadAsset(m_CurrentMaterial);
			}

			m_CurrentMaterial = null;
		}

		// Clearing the path makes the next GetMaterial call load again.
		m_CurrentMaterialPath = null;
        m_CurrentSpriteData = null;
        m_Resolution = null;
    }

    /// <summary>
    /// Checks if the original material is attached to the renderer
    /// </summary>
    public void CheckForOriginalMaterial()
    {
        m_UsingOriginalMaterial = IsCurrentMaterialOriginal();
    }

    protected virtual void Clean()
    {
        // DestroyImmediate is used because the component also runs in edit mode, where Destroy is
        // not permitted.
        DestroyImmediate(m_Mesh);
        GetComponent<MeshFilter>().mesh = null;

        m_Mesh = null;
        m_MeshColors = null;

        Renderer renderer = GetComponent<Renderer>();
        renderer.sharedMaterial = null;
        renderer.material = null;
        m_Resolution = null;
    }

	/// <summary>
	/// Build the sprite renderer
	/// </summary>
	/// <param name="checkForOriginalMaterial"></param>
	protected virtual void Build(bool checkForOriginalMaterial = true)
	{
        // PreBuild sets m_CurrentSpriteData, which every step below reads.
        PreBuild();

        // Check if data is found
        if (m_AtlasData == null)
            return;

	    if (m_Mesh == null)
	    {
	        m_Mesh = new Mesh();
	        GetComponent<MeshFilter>().mesh = m_Mesh;
	    }

    	// Clearing first when the vertex count changes keeps Unity from rejecting new vertices
    	// that don't match the old triangles and UVs.
    	if (m_Mesh.vertexCount != m_CurrentSpriteData.vertices.Length)
			m_Mesh.Clear();

	    // Triangles are assigned last so their indices refer to the vertices just set.
	    m_Mesh.vertices = m_CurrentSpriteData.vertices;
        m_Mesh.uv = m_CurrentSpriteData.uvs;
        m_Mesh.triangles = m_CurrentSpriteData.indices;

		// One color per vertex, e.g. 4 for a quad.
		if (m_MeshColors == null || m_MeshColors.Length != m_Mesh.vertexCount)
			m_MeshColors = new Color[m_Mesh.vertexCount];

        UpdateColors();

        // Bounds are recomputed from the new vertices so culling uses the sprite's real extent.
        m_Mesh.RecalculateBounds();

        // This is a cached check, comment this out if you are detaching the original
        // material from the mesh renderer
		if (checkForOriginalMaterial)
            CheckForOriginalMaterial();

        // Runs after the optional check because it reads m_UsingOriginalMaterial.
        UpdateMaterial();
	}

    protected virtual void PreBuild()
    {
        // Check if data is found
        if (m_AtlasData != null)
        {
            // Check if sprite data exists
            if (!m_AtlasData.Sprites.Contains(CurrentSprite) && m_AtlasData.Sprites.Count > 0)
                m_CurrentSprite = m_AtlasData.Sprites[0];

            // The sprite name is corrected above first, falling back to the first sprite when
            // missing, because reading Resolution chooses a resolution using m_CurrentSprite.
            m_CurrentSpriteData = Resolution.SpriteDataList[CurrentSprite];
        }
    }

    /// <summary>
    /// Update the material and check if we have the original material attached
    /// </summary>
    protected virtual void UpdateMaterial()
    {
        MeshRenderer renderer = MeshRenderer;
        // An empty renderer first receives the sprite's atlas material.
        if (renderer.sharedMaterial == null)
            renderer.sharedMaterial = GetMaterial(m_CurrentSpriteData.material);

        if (renderer.sharedMaterial != GetMaterial(m_CurrentSpriteData.material))
        {
            if (Application.isPlaying)
            {
                // A renderer still on the original material is switched to the new one; a custom
                // material keeps itself and only gets the texture.
                if (m_UsingOriginalMaterial)
                    renderer.sharedMaterial = GetMaterial(m_CurrentSpriteData.material);
                else
                {
                    if (GetMaterial(m_CurrentSpriteData.material) != null 
                        && renderer.sharedMaterial.mainTexture != m_CurrentMaterial.mainTexture
                        && renderer.sharedMaterial != null)
                    {
                        // Without a bundle, renderer.material makes a per-renderer copy, so the
                        // shared asset is untouched; with a bundle the shared material itself is
                        // edited.
                        if (SourceBundle == null)
                            renderer.material.mainTexture = m_CurrentMaterial.mainTexture;
                        else
                            renderer.sharedMaterial.mainTexture = m_CurrentMaterial.mainTexture;
                    }
                }
            }
            else
            {
                // In edit mode the material last loaded by GetMaterial is assigned.
                if (m_UsingOriginalMaterial)
                    renderer.sharedMaterial = m_CurrentMaterial;
                else
                {
                    if (renderer.sharedMaterial != null && m_CurrentMaterial != null)
                        renderer.sharedMaterial.mainTexture = m_CurrentMaterial.mainTexture;
                }
            }
        }     
    }

    protected virtual void UpdateColors()
    {
		if (m_Mesh != null && m_MeshColors != null)
		{
			// Every vertex gets the same color, and the whole array is reassigned since
			// Mesh.colors takes a copy.
			for (int i = 0; i < m_MeshColors.Length; ++i)
				m_MeshColors[i] = m_Color;

			m_Mesh.colors = m_MeshColors;
        }
    }

    protected virtual void SetAlpha(float alpha)
    {
        // Outside play mode the mesh colors and m_Color are left unchanged.
        if (!Application.isPlaying)
            return;
		
        m_Color.a = alpha;
        UpdateColors();
    }

    //--------------------------------------
    //  UTILS
    //--------------------------------------
    protected Material GetMaterial(string resourcesPath)
    {
	    // Resources is used only when neither the component nor the atlas has a bundle.
	    if (SourceBundle == null && AtlasData.SourceBundle == null)
        {
            if (m_CurrentMaterialPath != resourcesPath)
            {
                m_CurrentMaterialPath = resourcesPath;
                m_CurrentMaterial = Resources.Load<Material>(resourcesPath);
            }
        }
        else
        {
	        // The component's bundle takes priority and is filled from the atlas when missing.
	        // Bundle assets are found by name, so directory and extension are dropped, e.g.
	        // "Atlases/hero.mat" becomes "hero".
	        if (SourceBundle == null)
				SourceBundle = AtlasData.SourceBundle;
	        
            // Since we are using AssetBundle, simply load it as Material
            string materialName = Path.GetFileNameWithoutExtension(resourcesPath);
            if (m_CurrentMaterialPath != resourcesPath)
            {
                m_CurrentMaterialPath = materialName;
                m_CurrentMaterial = SourceBundle.LoadAsset<Material>(materialName);
                // Swaps in a locally found shader of the same name, keeping the bundle's shader
                // when none is found.
                m_CurrentMaterial.shader = FindShader(m_CurrentMaterial.shader.name) ?? m_CurrentMaterial.shader;
            }
        }

        return m_CurrentMaterial;
    }

    protected virtual bool IsCurrentMaterialOriginal()
    {
        if (m_AtlasData == null)
            return true;

        // Compares against the material of the default (last) resolution, not the one currently
        // selected.
        return GetComponent<Renderer>().sharedMaterial == GetMaterial(GetResolution(true).SpriteDataList[m_CurrentSprite].material);
    }
	
	private static Shader FindShader(string name)
	{
		// Failed lookups are not stored, so a missing shader is searched for again on each call.
		if (!ShaderMap.ContainsKey(name))
		{
			Shader shader = Shader.Find(name);
			
			if (shader != null)
				ShaderMap.Add(name, shader);
		}

		return ShaderMap.ContainsKey(name) ? ShaderMap[name] : null;
	}
}
