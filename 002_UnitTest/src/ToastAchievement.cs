/*
 * Toast for achievements with a claimable tier. It shows the icon of the first claimable group and
 * counts down m_wait_duration once it has slid in. A click opens the achievements screen only if a
 * claimable tier still exists at that moment.
 */
using UnityEngine;

public class ToastAchievement : ToastBase
{
	[SerializeField] private WidgetIcon2D m_sprite_icon;
	
	public override void show()
	{
		base.show();
		var group = Main.AchievementManager.AchievementGroups.Find(x => x.IsTierClaimable);
		if (m_sprite_icon != null && group != null)
		{
			// The icon only changes when both the widget and a claimable group exist. Otherwise
			// the previous sprite stays.
			m_sprite_icon.change_sprite(group.Sprite);
		}
	}

	public override void on_click()
	{
		base.on_click();
		
		if (is_relevant())
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.@get<ScreenAchievements>().show();
		}
	}

	public override bool is_relevant()
	{
		return Main.AchievementManager.AchievementGroups.Find(x => x.IsTierClaimable) != null;
	}

	protected override void on_show_tweens_finished()
	{
		base.on_show_tweens_finished();
		m_remaining_wait = m_wait_duration;
		StartCoroutine(waiting_coroutine());
	}
}
