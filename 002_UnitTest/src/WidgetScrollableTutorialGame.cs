/*
 * Shows one tutorial battle in a scrollable list with its localised name and a completion mark.
 * When played, it raises a static callback with its data.
 */
using System;
using UnityEngine;

public class WidgetScrollableTutorialGame : WidgetScrollable
{
	[SerializeField] private UILabel m_label_game_name;
	[SerializeField] private UISprite m_sprite_complete;
	
	public static Action<TutorialGameData> on_tutorial_game_clicked_event = null;
	
	public override ISortable Data { get { return m_data; } }
	private TutorialGameData m_data;

	public override void populate(object data)
	{
		// Null data is ignored and the previous data stays.
		if (data == null)
		{
			return;
		}

		m_data = data as TutorialGameData;
		// Index picks the name key and Index + 1 is its number, so index 0 is shown as game 1.
		m_label_game_name.text = Localization.Format(StringDefinitions.KEYS_TUTORIAL_BATTLE_NAMES[m_data.Index], m_data.Index + 1);

		bool completed = MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial(m_data.Index) && !MonoBehaviourSingleton<TutorialManager>.Instance.has_skipped_tutorial(m_data.Index);
		NGUITools.SetActive(m_sprite_complete, completed);
	}

	public override void refresh()
	{
		
	}

	public void on_play_game_click()
	{
		if (on_tutorial_game_clicked_event != null)
		{
			on_tutorial_game_clicked_event(m_data);
		}
	}
}
