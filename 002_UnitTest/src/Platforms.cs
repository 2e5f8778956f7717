/// <summary>
/// The store platform of the build. This is the Google Play (UNITY_ANDROID) build, so neither iOS
/// nor the Amazon store.
/// </summary>
public static class Platforms
{
#if UNITY_IOS
	public static bool IsiOS { get { return true; } }
#else
	public static bool IsiOS { get { return false; } }
#endif

	public static bool IsAmazon { get { return false; } }
}
