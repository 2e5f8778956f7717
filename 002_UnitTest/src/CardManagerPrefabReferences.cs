/*
 * Scene singleton that maps a card definition to the ResourceID of the widget used to show it,
 * using references assigned in the inspector. Three internal definitions, for premium currency,
 * soft currency and the mana coin, each have a dedicated widget, and each external card gets one
 * widget per card type and rarity. Awake registers the instance and builds the type-then-rarity
 * lookup from the twelve serialized per-card fields, so it must run before get_widget_resource_id
 * is called.
 */
using UnityEngine;
using System.Collections.Generic;

public class CardManagerPrefabReferences : MonoBehaviourSingleton<CardManagerPrefabReferences>
{
	#region Variables

	public CardDefinitionInternal CurrencyPremium
	{
		get
        {
			return m_card_currency_premium;
		}
	}

	public CardDefinitionInternal CurrencySoft
	{
		get
        {
			return m_card_currency_soft;
		}
	}

	public CardDefinitionInternal ManaCoin
	{
		get
        {
			return m_card_mana_coin;
		}
	}

	/// <summary>
	/// These three assets are matched with == against the argument in get_widget_resource_id to
	/// pick the currency and mana coin widgets.
	/// </summary>
	[SerializeField]
	private CardDefinitionInternal m_card_currency_premium;

	[SerializeField]
	private CardDefinitionInternal m_card_currency_soft;

	[SerializeField]
	private CardDefinitionInternal m_card_mana_coin;

	/// <summary>
	/// Widget IDs for the three internal definitions above; the per-type and per-rarity IDs that
	/// follow feed m_resource_ids.
	/// </summary>
	[SerializeField]
	private ResourceID m_resource_id_card_currency_premium;

	[SerializeField]
	private ResourceID m_resource_id_card_currency_soft;

	[SerializeField]
	private ResourceID m_resource_id_card_mana_coin;

	[SerializeField]
	private ResourceID m_resource_id_card_spell_common;

	[SerializeField]
	private ResourceID m_resource_id_card_spell_rare;

	[SerializeField]
	private ResourceID m_resource_id_card_spell_epic;

	[SerializeField]
	private ResourceID m_resource_id_card_spell_legendary;

	[SerializeField]
	private ResourceID m_resource_id_card_tower_common;

	[SerializeField]
	private ResourceID m_resource_id_card_tower_rare;

	[SerializeField]
	private ResourceID m_resource_id_card_tower_epic;

	[SerializeField]
	private ResourceID m_resource_id_card_tower_legendary;

	[SerializeField]
	private ResourceID m_resource_id_card_unit_common;

	[SerializeField]
	private ResourceID m_resource_id_card_unit_rare;

	[SerializeField]
	private ResourceID m_resource_id_card_unit_epic;

	[SerializeField]
	private ResourceID m_resource_id_card_unit_legendary;

	/// <summary>
	/// Outer key is the card type, inner key the rarity; filled only in Awake.
	/// </summary>
	private Dictionary<CardType, Dictionary<CardRarity, ResourceID>> m_resource_ids;

	#endregion

	#region Public

	/// <summary>
	/// Checks the three internal definitions first, then looks up external cards by CardType and
	/// Rarity. Example: an external Tower card of Epic rarity returns
	/// m_resource_id_card_tower_epic. Null comes back for a null argument and for a type or rarity
	/// with no row, such as CardRarity.Invalid.
	/// </summary>
	public ResourceID get_widget_resource_id(CardDefinitionBase card_definition)
    {
		if (card_definition == null)
        {
			return null;
		}

		if (card_definition == m_card_currency_premium)
        {
			return m_resource_id_card_currency_premium;
		}
        else if (card_definition == m_card_currency_soft)
        {
			return m_resource_id_card_currency_soft;
		}
        else if (card_definition == m_card_mana_coin)
        {
			return m_resource_id_card_mana_coin;
		}

		// Internal definitions other than the three above fail this cast and get null.
		CardDefinitionExteneralBase definition = card_definition as CardDefinitionExteneralBase;
		if (definition == null)
        {
			return null;
		}

		CardType type = definition.CardType;
		CardRarity rarity = definition.Rarity;

		Dictionary<CardRarity, ResourceID> by_rarity = null;
		// m_resource_ids is built only in Awake, so this lookup needs Awake to have run.
		if (m_resource_ids.TryGetValue(type, out by_rarity))
        {
			ResourceID result = null;
			if (by_rarity.TryGetValue(rarity, out result))
            {
				return result;
			}
		}

		return null;
	}

	#endregion

	#region Unity

	private void Awake()
    {
		MonoBehaviourSingleton<CardManagerPrefabReferences>.Instance = this;

		// Each row holds whatever was assigned in the inspector; an unassigned field puts a null
		// ResourceID in the table, and the getter returns that null as found.
		m_resource_ids = new Dictionary<CardType, Dictionary<CardRarity, ResourceID>>()
        {
			{
				CardType.Spell,
				new Dictionary<CardRarity, ResourceID>()
                {
					{ CardRarity.Common, m_resource_id_card_spell_common },
					{ CardRarity.Rare, m_resource_id_card_spell_rare },
					{ CardRarity.Epic, m_resource_id_card_spell_epic },
					{ CardRarity.Legendary, m_resource_id_card_spell_legendary }
				}
			},
			{
				CardType.Tower,
				new Dictionary<CardRarity, ResourceID>()
                {
					{ CardRarity.Common, m_resource_id_card_tower_common },
					{ CardRarity.Rare, m_resource_id_card_tower_rare },
					{ CardRarity.Epic, m_resource_id_card_tower_epic },
					{ CardRarity.Legendary, m_resource_id_card_tower_legendary }
				}
			},
			{
				CardType.Unit,
				new Dictionary<CardRarity, ResourceID>()
                {
					{ CardRarity.Common, m_resource_id_card_unit_common },
					{ CardRarity.Rare, m_resource_id_card_unit_rare },
					{ CardRarity.Epic, m_resource_id_card_unit_epic },
					{ CardRarity.Legendary, m_resource_id_card_unit_legendary }
				}
			}
		};
	}

	#endregion
}
