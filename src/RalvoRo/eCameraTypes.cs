namespace RalvoRo
{
    /// <summary>
    /// The CameraManager camera a canvas attaches to.
    /// </summary>
    public enum eCameraTypes
    {
        World,
        GUI,
    }
}
