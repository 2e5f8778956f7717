/*
 * Shows a badge for a set of notice types: the icon is visible while any of them is active, and
 * the optional label shows how many are. It refreshes when enabled, whenever a notice changes and
 * whenever the unclaimed achievement count updates, and it stays subscribed only while enabled.
 */
using UnityEngine;

public class Notice : MonoBehaviour
{
	#region Inspector properties
	[SerializeField] NoticeType[] m_notice_types;
	[SerializeField] GameObject m_notice_icon;
	[SerializeField] UILabel m_notice_label;
	#endregion

	#region Private methods
	void refresh()
	{
		// Without an icon there is nothing to show, so the label is not updated either.
		if (m_notice_icon == null)
		{
			return;
		}

		NoticeManager notice_manager = NoticeManager.Instance;
		bool is_active = notice_manager.is_any_notice_active(m_notice_types);
		NGUITools.SetActive(m_notice_icon, is_active);

		if (is_active && m_notice_label != null)
		{
			int num_active = notice_manager.num_notice_active(m_notice_types);
			// A count of 0 leaves the label blank; while no notice is active, the label keeps its
			// last text.
			m_notice_label.text = num_active > 0 ? num_active.ToString() : string.Empty;
		}
	}

	void on_notice_active_listener(NoticeType notice_type, bool active)
	{
		refresh();
	}

	void on_num_unclaimed_achievements_updated_listener()
	{
		refresh();
	}

	void add_listeners()
	{
		NoticeManager.on_notice_active_event += on_notice_active_listener;
		Main.AchievementManager.on_num_unclaimed_achievements_updated_event += on_num_unclaimed_achievements_updated_listener;
	}

	void remove_listeners()
	{
		NoticeManager.on_notice_active_event -= on_notice_active_listener;
		Main.AchievementManager.on_num_unclaimed_achievements_updated_event -= on_num_unclaimed_achievements_updated_listener;
	}
	#endregion

	#region Callbacks
	private void OnEnable()
	{
		add_listeners();
		refresh();
	}

	private void OnDisable()
	{
		remove_listeners();
	}
	#endregion
}
