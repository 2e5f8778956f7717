/*
 * A navigation button bound to one screen. It opens that screen on click and shows selected or
 * unselected visuals depending on whether the screen is active. refresh runs on populate and on
 * every screen show or dismiss event while the button is enabled.
 */
using UnityEngine;

public class WidgetNavigation : MonoBehaviour
{
	[SerializeField]
	private GameObject[] m_display_selected;
	[SerializeField]
	private GameObject[] m_display_unselected;
	[SerializeField]
	private UITweener[] m_tweens_select;

	public IScreenClassReference ScreenClass { get; private set; }

	public bool Locked { get; set; }

	/// <summary>
	/// A null screen hides the button; otherwise it is shown and its visuals are synced at once.
	/// </summary>
	public void populate(IScreenClassReference screen_class)
	{
		ScreenClass = screen_class;
		if (ScreenClass == null)
		{
			NGUITools.SetActive(this, false);
			return;
		}

		NGUITools.SetActive(this, true);

		refresh();
	}

	public void OnClick()
	{
		// Clicks are ignored when locked, when unbound, or while the screen manager is
		// mid-transition.
		if (Locked || ScreenClass == null || MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning)
		{
			return;
		}
		ScreenClass.show();
	}

	/// <summary>
	/// Plays the select tweens when the bound screen is active and rewinds them otherwise.
	/// </summary>
	private void refresh()
	{
		bool selected = ScreenClass != null && ScreenClass.IsActive;
		NGUITools.SetActive(m_display_selected, selected);
		NGUITools.SetActive(m_display_unselected, !selected);

		if (selected)
		{
			UIHelper.play_tweens(m_tweens_select, true);
		}
		else
		{
			UIHelper.reset_tweens(m_tweens_select);
		}
	}

	private void on_screen_show_listener(ScreenBase screen)
	{
		refresh();
	}

	private void on_screen_dismiss_listener(ScreenBase screen)
	{
		refresh();
	}

	private void OnEnable()
	{
		ScreenBase.on_screen_show_event += on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
	}

	private void OnDisable()
	{
		ScreenBase.on_screen_show_event -= on_screen_show_listener;
		ScreenBase.on_screen_dismiss_event -= on_screen_dismiss_listener;
	}
}
