/// <summary>
/// How a serial effect's visuals spread over its targets.
/// </summary>
public enum SerialType
{
	Delay = 0,
	Duration,
	Wildfire,
}
