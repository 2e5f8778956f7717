/// <summary>
/// Short form of the engine log.
/// </summary>
public static class HDebug
{
	public static void LogWarning(object message)
	{
		UnityEngine.Debug.LogWarning(message);
	}
}
