/// <summary>
/// Enums for which device cameras are available and for the kinds of in-game camera.
/// </summary>
public enum eCameraAvailability
{
    NONE,
    FRONT,
    BACK,
    BOTH,
    UNSPECIFIED_LOCATION
}

public enum eCameraType
{
    LOADING,
    CAR,
    ROBOT,
    MORTAR,
    HELICOPTER,
    CHASE
}
