/// <summary>
/// Audiences a metric event is sent to; combined as flags.
/// </summary>
[System.Flags]
public enum MetricsLevel
{
	High = 1,
	AI = 2,
	DataScience = 4,
}
