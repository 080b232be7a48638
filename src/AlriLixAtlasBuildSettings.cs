/*
 * Holds the options for building an atlas, with defaults taken from constants. Copying goes
 * through Unity's JSON serializer. CopyFrom serializes the other instance and overwrites this
 * one's fields in place, and Copy overwrites a fresh default instance from this one. Only fields
 * JsonUtility serializes are carried over.
 */
using System;
using UnityEngine;

[Serializable]
public class AlriLixAtlasBuildSettings
{
    // PRIVATES
    private const string DEBUG_TAG = "AlriLixAtlasBuildSettings";

    /// <summary>
    /// Public so callers can restore the default for MaxVerticesCount.
    /// </summary>
    public const int DEFAULT_MAX_VERTICES_COUNT = 2;
    private const int   DEFAULT_PVRTC_EXTRA_PADDING = 9;
    private const float DEFAULT_COLOR_TOLERANCE = 0.02f;
    private const float DEFAULT_ALPHA_TOLERANCE = 0.05f;
    private const int   DEFAULT_TEXTURE_MAXIMUM_SIZE = 1024;
    
    // PUBLIC VARIABLES
    public Shader CustomShader = null;

	public bool UsePVRTC_ExtraPadding = false;
	public bool UseDicing = false;
    public bool FixBilinearFiltering = true;
    public bool NormalizeVertices = false;

    public int BilinearFilteringPassCount = 1;

    public float ScaleFactor = 1.0f;
    
    public int PVRTC_ExtraPadding = DEFAULT_PVRTC_EXTRA_PADDING;
    public int MaxVerticesCount = DEFAULT_MAX_VERTICES_COUNT;
    
    public float ColorTolerance = DEFAULT_COLOR_TOLERANCE;
    public float AlphaTolerance = DEFAULT_ALPHA_TOLERANCE;

    public bool DetectIdentical = false;

    public AlriLixAtlasBuilder.eTextureCompression AtlasCompression;
    public bool UseDithering = false;

    public AlriLixAtlasBuilder.eShaderType ShaderType = AlriLixAtlasBuilder.eShaderType.BLEND_ALPHA;
    
    public AlriLixAtlasBuilder.ePackingAlgorithm PackAlgorithms = AlriLixAtlasBuilder.ePackingAlgorithm.BOTTOM_LEFT_RULE;
    
	public bool CanCreateMultipleAtlases = true;
	public bool DeleteSourceTextures = false;
	
    public bool AutoSyncFiles = true;
    
    public bool UseResolutionInName = true;

    public bool OverlapVertices = true;
    
    public Color32 DiscardColor = Color.magenta;
    public Color32 DiscardColorTolerance;
    public bool UseDiscardColor = false;
	
	/// <summary>
	/// Hidden in the inspector but still a public serialized field, so copies carry it.
	/// </summary>
	[HideInInspector] public bool IsInitialized = false;
	
    /// <summary>
    /// Copy from other settings
    /// </summary>
    /// <param name="other"></param>
    public void CopyFrom(AlriLixAtlasBuildSettings other)
    {
        // A round trip through text gives this instance its own values rather than shared
        // references to the other's arrays or objects.
        string json = SerializeToJson(other);
        DeserializeJson(json, this);
    }

    /// <summary>
    /// Copy from self
    /// </summary>
    /// <returns></returns>
    public AlriLixAtlasBuildSettings Copy()
    {
        AlriLixAtlasBuildSettings otherSettings = new AlriLixAtlasBuildSettings();
        otherSettings.CopyFrom(this);

        return otherSettings;
    }

    /// <summary>
    /// Serialize the settings,
    /// This is better than the binary serialization because it won't fail when its not serializable.
    /// </summary>
    private static string SerializeToJson(AlriLixAtlasBuildSettings settings)
    {
        return JsonUtility.ToJson(settings);
    }

    /// <summary>
    /// Deserialize the settings
    /// </summary>
    /// <param name="json"></param>
    /// <returns></returns>
    private static void DeserializeJson(string json, AlriLixAtlasBuildSettings settingsToOverwrite)
    {
        // Writes into the existing object instead of creating one; fields absent from the JSON
        // keep their current values.
        JsonUtility.FromJsonOverwrite(json, settingsToOverwrite);
    }

    private static void LogError(string message)
    {
        Debudge.LogError(DEBUG_TAG, message);
    }
}
