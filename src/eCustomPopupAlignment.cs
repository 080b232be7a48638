/// <summary>
/// Lists the bottom-edge positions a custom popup can be aligned to.
/// </summary>
public enum eCustomPopupAlignment
{
	BOTTOM_LEFT,
	BOTTOM_CENTER,
	BOTTOM_RIGHT
}
