/// <summary>
/// Piece of the move path drawn on the board tiles. The prefab pieces point along +column at 0
/// degrees; a corner at 0 degrees joins the +column and +row sides.
/// </summary>
public class WidgetBoardMoveIndicator : ResourceBase
{
	public static float get_start_endcap_angle(IntVector2 current, IntVector2 next)
	{
		return get_direction_angle(current, next);
	}

	public static float get_destination_endcap_angle(IntVector2 last, IntVector2 current)
	{
		return get_direction_angle(current, last);
	}

	public static float get_straight_angle(IntVector2 last, IntVector2 current)
	{
		return get_direction_angle(last, current);
	}

	/// <summary>
	/// The corner is turned so that its two sides face the previous and the next cell.
	/// </summary>
	public static float get_corner_angle(IntVector2 last, IntVector2 current, IntVector2 next)
	{
		float angle_last = get_direction_angle(current, last);
		float angle_next = get_direction_angle(current, next);
		return (angle_next - angle_last + 360f) % 360f == 90f ? angle_last : angle_next;
	}

	/// <summary>
	/// Angle of the step between two neighbouring cells: 0 for +column, 90 for +row, 180 and 270
	/// for the opposite ways.
	/// </summary>
	private static float get_direction_angle(IntVector2 from, IntVector2 to)
	{
		if (to.Col > from.Col)
		{
			return 0f;
		}
		if (to.Row > from.Row)
		{
			return 90f;
		}
		if (to.Col < from.Col)
		{
			return 180f;
		}
		return 270f;
	}
}
