namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// The character's renderer layers, in the order of its animators (see CarContext's visual indices).
    /// </summary>
    public enum eCarRendererPart
    {
        TORSO = 0,
        LEGS = 1,
    }
}
