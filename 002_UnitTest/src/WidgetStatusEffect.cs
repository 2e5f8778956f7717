/*
 * Shows one status effect's name and description with a buff or debuff marker and its icon.
 * populate hides the widget if either lookup table lacks the effect. Otherwise it writes both
 * strings into one label, shows the widget, picks the marker from the effect type and sets the
 * sprite.
 */
using UnityEngine;

public class WidgetStatusEffect : MonoBehaviour
{
	#region Variables/Properties
	/// <summary>
	/// NGUI color markup: the name in one color, [-] ends that color, then the description in a
	/// second color.
	/// </summary>
	private const string DESCRIPTION_FORMAT = "[000000]{0} - [-][6c5237] {1}";

	[SerializeField] private GameObject m_display_buff;
	[SerializeField] private GameObject m_display_debuff;
	[SerializeField] private UILabel m_label_description;
	[SerializeField] private UISprite m_sprite_status_effect;
	#endregion

	#region Functions
	public void populate(StatusEffectType status_effect)
	{
		string name = null;
		if (!StringDefinitions.DISPLAY_NAMES_STATUS_EFFECT.TryGetValue(status_effect, out name))
		{
			// An effect missing from either table hides the whole widget and leaves the label and
			// sprite unchanged.
			NGUITools.SetActive(this, false);
			return;
		}

		string description = null;
		if (!StringDefinitions.DESCRIPTIONS_STATUS_EFFECT.TryGetValue(status_effect, out description))
		{
			NGUITools.SetActive(this, false);
			return;
		}

		m_label_description.text = string.Format(DESCRIPTION_FORMAT, name, description);
		NGUITools.SetActive(this, true);

		// Stays false for any effect not listed below, so such effects show the debuff marker.
		bool is_buff = false;

		switch (status_effect)
		{
			case StatusEffectType.AttackBuff:
			case StatusEffectType.Haste:
			case StatusEffectType.Shield:
			{
				is_buff = true;
			}
			break;
			case StatusEffectType.Confuse:
			case StatusEffectType.Disarm:
			case StatusEffectType.Freeze:
			{
				is_buff = false;
			}
			break;
		}

		NGUITools.SetActive(m_display_buff, is_buff);
		NGUITools.SetActive(m_display_debuff, !is_buff);

		m_sprite_status_effect.spriteName = StatusEffectHelper.SPRITE_NAMES[status_effect];
	}
	#endregion
}
