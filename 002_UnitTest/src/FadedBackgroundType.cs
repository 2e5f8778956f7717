/// <summary>
/// The faded backgrounds behind popups and tutorials.
/// </summary>
public enum FadedBackgroundType
{
	None = 0,
	_2D,
	_3D,
	Tutorial,
}
