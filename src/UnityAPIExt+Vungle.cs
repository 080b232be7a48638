/// <summary>
/// Ad settings enums, where None is -1, so Male is 0 and Female is 1.
/// </summary>
public enum VungleGender
{
	None = -1,
	Male,
	Female
};

public enum VungleAdOrientation
{
	AutoRotate = 0,
	MatchVideo = 1
};
