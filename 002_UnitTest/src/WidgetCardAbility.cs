/*
 * Fills one ability row with a colour-formatted name, a description and an icon for a card
 * ability. It hides itself when the ability or its strings are missing.
 */
using UnityEngine;

public class WidgetCardAbility : MonoBehaviour
{
    /// <summary>
    /// {0} receives the display name and {1} the description, each inside NGUI colour tags.
    /// </summary>
    private const string DESCRIPTION_FORMAT = "[000000]{0} - [-][6c5237] {1}";
    [SerializeField] private UILabel m_label_description;
    [SerializeField] private UISprite m_sprite_ability;
    
    public void populate(CardAbilityBase ability)
    {
        if (ability == null)
        {
            NGUITools.SetActive(this, false);
            return;
        }

        // get the display data
        CardAbilityType ability_type = ability.AbilityType;
        // An ability type with no display name falls back to OnAttack when its phase is Attack,
        // AttackStart or AttackDone. Any other phase hides the widget.
        if (!StringDefinitions.DISPLAY_NAMES_CARD_ABILITY.ContainsKey(ability_type))
        {
            // MODDERS - for whatever reason, events can effectively translate to abilities
            if (ability.Phase == PhaseType.Attack || ability.Phase == PhaseType.AttackDone || ability.Phase == PhaseType.AttackStart)
            {
                ability_type = CardAbilityType.OnAttack;
            }
            else
            {
                NGUITools.SetActive(this, false);
                return;    
            }
        }

        string display_name = null;
        if (!StringDefinitions.DISPLAY_NAMES_CARD_ABILITY.TryGetValue(ability_type, out display_name))
        {
            NGUITools.SetActive(this, false);
            return;
        }

        string description = null;
        // A missing description also hides the widget.
        if (string.IsNullOrEmpty(description) && !StringDefinitions.DESCRIPTIONS_CARD_ABILITY.TryGetValue(ability_type, out description))
        {
            NGUITools.SetActive(this, false);
            return;
        }

        // populate the ui
        NGUITools.SetActive(this, true);
        m_label_description.text = string.Format(DESCRIPTION_FORMAT, display_name, description);

        // The icon uses ability_type after the OnAttack fallback.
        MonoBehaviourSingleton<CardHelper>.Instance.set_sprite_name(ability_type, m_sprite_ability);
    }
}
