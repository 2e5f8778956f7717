/*
 * Holds an on/off setting for joinable clans and shows it as a localized On or Off label. Awake
 * sets the value from m_default, and each click flips it.
 */
using UnityEngine;

public class WidgetClanSettingJoinableClans : MonoBehaviour
{
	public bool Value { get; private set; }
	
	[SerializeField]
	private UILabel m_label_joinable_clans = null;
	
	[SerializeField]
	private bool m_default = false;
	
	public void on_joinable_clans_click()
	{
		Value = !Value;
		refresh();
	}
	
	public void refresh()
	{
		m_label_joinable_clans.text = Value ? Localization.Get("PHRASE_ON") : Localization.Get("PHRASE_OFF");
	}
	
	private void Awake()
	{
		Value = m_default;
		refresh();
	}
}
