/// <summary>
/// Achievements through Apple's Game Center; only its debug reset is used, and only on iOS.
/// </summary>
public class GameCenterAchievementsAdapter : AchievementsAdapterBase
{
	public const string ADAPTER_NAME = "GameCenterAchievementsAdapter";

	public override string AdapterName
	{
		get { return ADAPTER_NAME; }
	}

	public static void DEBUG_reset_all_achievements()
	{
#if UNITY_IOS
		UnityEngine.SocialPlatforms.GameCenter.GameCenterPlatform.ResetAllAchievements(null);
#endif
	}
}
