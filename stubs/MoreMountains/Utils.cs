// Stand-in for the MoreMountains.NiceProject utility class the game calls.
namespace MoreMountains.NiceProject
{
	public static class Utils
	{
		public static bool is_null_or_empty(string value)
		{
			return string.IsNullOrEmpty(value);
		}
	}
}
