/*
 * Common base for popup interstitials. It blocks a popup while another popup, a tutorial or a
 * battle is active, and it enforces one cooldown shared by every subclass through a single saved
 * last-shown time. The subclasses here call its can_show first and its show last.
 */
using System;
using System.Diagnostics;

public abstract class InternalInterstitialPopupBase : InternalInterstitial
{
	#region Private properties
	const string SAVE_KEY_TIME_LAST_SHOWN = "InternalInterstitialPopupBase::TimeLastShown";
	#endregion

	#region Properties
	public static double TimeLastShown
	{
		get { return SaveSystem.get_double(SAVE_KEY_TIME_LAST_SHOWN, 0.0d); }
		private set { SaveSystem.set_double(SAVE_KEY_TIME_LAST_SHOWN, value); }
	}

	/// <summary>
	/// Example: CurrentTime 1000 and TimeLastShown 800 give 200, so with a 300-second cooldown
	/// can_show returns false. A last-shown time ahead of now reads as 0.
	/// </summary>
	public static double SecondsSinceLastShown { get { return Math.Max(0.0d, Main.CurrentTime - TimeLastShown); } }
	#endregion

	#region Public methods
	[Conditional("DEBUG"), Conditional("UNITY_EDITOR")]
	public static void debug_skip_popup_interstitial_cooldown()
	{
		TimeLastShown = Main.CurrentTime - ABVariables.INTERSTITIALS_COOLDOWN_POPUP.Value;
	}
	#endregion

	#region InternalInterstitial
	public override bool can_show()
	{
		if (PopupManager.Instance.is_any_active(false) ||
			TutorialManager.Instance.is_any_active() ||
			Main.BattleManager.IsInBattle)
		{
			return false;
		}

		return SecondsSinceLastShown >= ABVariables.INTERSTITIALS_COOLDOWN_POPUP.Value;
	}

	public override void show(string placement_alias, string placement_id)
	{
		base.show(placement_alias, placement_id);
		TimeLastShown = Main.CurrentTime;
	}
	#endregion
}
