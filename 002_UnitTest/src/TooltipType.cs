/// <summary>
/// Tooltip layouts: the side the tooltip sits on, then the corner it grows towards.
/// </summary>
public enum TooltipType
{
	UpLeft = 0,
	UpRight,
	DownLeft,
	DownRight,
	LeftTop,
	LeftBottom,
	RightTop,
	RightBottom,
}
