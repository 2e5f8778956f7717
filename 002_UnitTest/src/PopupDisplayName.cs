/*
 * Collects a display name from the player, filtering typed characters and enabling OK only for
 * non-blank text. It then hands the name to the profile manager and waits for its result event.
 * Show records whether naming is forced, which blocks back navigation and the dismiss button;
 * on_show_start clears the field on every show. While the request is pending, input is disabled;
 * the result listener re-enables it and either dismisses or shows an invalid-name message, leaving
 * the popup open for another try.
 */
using UnityEngine;

public class PopupDisplayName : PopupBase
{
	[SerializeField]
	private UIButton m_button_ok;

	[SerializeField]
	private UIInput	m_input_display_name;

	[SerializeField]
	private UISprite m_dismiss_button;

	private bool m_force_name_creation;

	public override bool navigate_backwards()
	{
		return !m_force_name_creation;
	}

	public void show(bool force_name_creation, UIShowSource source = UIShowSource.None)
	{
		base.show(UIShowSource.Untracked);

		m_force_name_creation = force_name_creation;
		m_dismiss_button.enabled = !force_name_creation;
	}

	public void on_input_display_name_changed()
	{
		m_button_ok.IsAvailable = !GameHelperVelrerio.is_null_or_white_space(m_input_display_name.value);
	}

	public void on_dismiss_click()
	{
		if (!m_force_name_creation)
		{
			dismiss();
		}
	}

	public void on_ok_click()
	{
		if (GameHelperVelrerio.is_null_or_white_space(m_input_display_name.value))
		{
			return;
		}

		// Input stays disabled until on_display_name_set_listener runs, so the popup becomes
		// usable again only once the result event fires.
		disable_input(this);
		Main.PlayerProfileManager.set_display_name(m_input_display_name.value);
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		Main.PlayerProfileManager.on_display_name_set_event += on_display_name_set_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		Main.PlayerProfileManager.on_display_name_set_event -= on_display_name_set_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		m_button_ok.IsAvailable			= false;
		m_input_display_name.value		= string.Empty;
	}

	private void on_display_name_set_listener(bool success)
	{
		enable_input(this);

		if (success)
		{
			dismiss();
		}
		else
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(Localization.Get("TITLE_INVALID_NAME"), Localization.Get("DESCRIPTION_INVALID_NAME"), null, UIShowSource.Untracked);
		}
	}

	private char on_display_name_validate(string text, int char_index, char added_char)
	{
		// Returning '\0' drops the typed character. For example, a space typed into an empty field
		// is dropped while 'A' is kept, and any character above 127 or '#' is dropped at every
		// position.
		if ((char_index == 0) && char.IsWhiteSpace(added_char))
		{
			return '\0';
		}

		if ((added_char > 127) || (added_char == '#'))
		{
			return '\0';
		}

		return added_char;
	}

	protected override void Awake()
	{
		base.Awake();

		// Registering the filter in Awake puts it in place before any show.
		m_input_display_name.onValidate = on_display_name_validate;
	}
}
