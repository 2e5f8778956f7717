using System;
using UnityEngine;

/// <summary>
/// Shared math constants and small numeric helpers.
/// </summary>
public static class MathHelper
{
	public static readonly Vector2 VECTOR2_ZERO = Vector2.zero;
	public static readonly Vector3 VECTOR3_ZERO = Vector3.zero;
	public static readonly Quaternion QUATERNION_IDENTITY = Quaternion.identity;

	public static bool approximately(Vector3 a, Vector3 b)
	{
		return Mathf.Approximately(a.x, b.x) && Mathf.Approximately(a.y, b.y) && Mathf.Approximately(a.z, b.z);
	}

	/// <summary>
	/// True when value lies in [min, max].
	/// </summary>
	public static bool within(float value, float min, float max)
	{
		return value >= min && value <= max;
	}

	/// <summary>
	/// The latest moment at hour:minute:second that is not after the date, e.g. 10:30 floored to
	/// 11:00:00 gives 11:00 of the day before.
	/// </summary>
	public static DateTime floor_to_time(DateTime date, int hour, int minute, int second)
	{
		DateTime floored = date.Date.Add(new TimeSpan(hour, minute, second));
		return floored > date ? floored.AddDays(-1) : floored;
	}

	public static int round_to_multiple(int value, int multiple)
	{
		return (int)MathHelperVelrerio.round_to_multiple(value, multiple);
	}
}
