/// <summary>
/// The sprite-atlas builder of the AlriLix kit. The builder is an editor tool, not part of the game: the game holds
/// only the options that its build settings (<see cref="AlriLixAtlasBuildSettings"/>) name.
/// </summary>
public class AlriLixAtlasBuilder
{
    public enum eTextureCompression
    {
    }

    public enum eShaderType
    {
        BLEND_ALPHA,
    }

    public enum ePackingAlgorithm
    {
        BOTTOM_LEFT_RULE,
    }
}
