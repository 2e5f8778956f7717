/*
 * Loads card definitions and the player's card inventory from the server and keeps them in two
 * dictionaries keyed by card ID. setup must run first to create the dictionaries. load then chains
 * two requests, definitions first and inventory second, because each CardInventory resolves its
 * card reference from the definitions; success or failure is reported through on_loaded_event.
 * Later changes from chests, upgrades and debug calls flow through apply_inventory_data or
 * on_card_upgrade_finished, which update entries in place and raise static events. Per-type
 * visible card counts are cached lazily and cleared whenever the inventory changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class CardManager : IServerDataManager
{
	#region Variables

	/// <summary>
	/// Raised once per card in apply_inventory_data when a chest is given: the count gained, the
	/// chest, the inventory entry and the shop flag.
	/// </summary>
	public static event System.Action<int, ChestDefinition, CardInventory, bool> on_chest_card_inventory_update_event;

	/// <summary>
	/// Carries the number of cards newly added by one apply_inventory_data call.
	/// </summary>
	public static event System.Action<int> on_card_inventory_update_finished_event;

	public static event System.Action on_card_upgrade_start_event;

    public event System.Action<IServerDataManager, bool> on_loaded_event;

	public Dictionary<string, CardDefinitionExteneralBase> DefinitionsExternal { get; private set; }

	public Dictionary<string, CardInventory> Inventory { get; private set; }

	public bool IsSetup { get; private set; }

	public string Version { get; private set; }

	/// <summary>
	/// A cached value of -1 marks the count as stale; the LINQ scan runs on the next read and its
	/// result is reused until reset_card_counts. Only entries whose ShowInInventory is true are
	/// counted.
	/// </summary>
	public int InventoryCountSpell
	{
		get
        {
			if (m_inventory_count_spell < 0)
            {
				m_inventory_count_spell = Inventory.Count(x => x.Value.ShowInInventory && x.Value.Card.CardType == CardType.Spell);
			}
			return m_inventory_count_spell;
		}
	}

	/// <summary>
	/// Sum of the spell and unit counts, each filled from its own cache.
	/// </summary>
	public int InventoryCountNonTower
	{
		get
        {
			return InventoryCountSpell + InventoryCountUnit;
		}
	}

	public int InventoryCountTower
	{
		get
        {
			if (m_inventory_count_tower < 0)
            {
				m_inventory_count_tower = Inventory.Count(x => x.Value.ShowInInventory && x.Value.Card.CardType == CardType.Tower);
			}
			return m_inventory_count_tower;
		}
	}

	public int InventoryCountUnit
	{
		get
        {
			if (m_inventory_count_unit < 0)
            {
				m_inventory_count_unit = Inventory.Count(x => x.Value.ShowInInventory && x.Value.Card.CardType == CardType.Unit);
			}
			return m_inventory_count_unit;
		}
	}

	public const string KEY_CARD_INVENTORY = "card_inventory";
    private const string KEY_CARD_ID = "card_id";
    private const string KEY_CARD_INFO = "card_info";
    private const string KEY_CARD_LIST = "card_list";
	private const string KEY_INVENTORY = "inventory";
	private const string KEY_VERSION = "version";

    /// <summary>
    /// Save key under which StartingEpicID is persisted through SaveSystem.
    /// </summary>
    private const string SAVE_KEY_STARTING_EPIC = "CardManager::StartingEpic";

	/// <summary>
	/// -1 means not yet counted; the same holds for the two fields below.
	/// </summary>
	private int m_inventory_count_spell = -1;

	private int m_inventory_count_tower = -1;

	private int m_inventory_count_unit = -1;

	#endregion

	#region Properties

	/// <summary>
	/// Always true, so load is gated only by IsSetup.
	/// </summary>
	public bool IsReadyToLoad
    {
        get 
        { 
			return true; 
		}
    }

    /// <summary>
    /// Reads return an empty string when nothing has been saved.
    /// </summary>
    public string StartingEpicID
    {
        get 
        { 
			return SaveSystem.get_string(SAVE_KEY_STARTING_EPIC, string.Empty); 
		}
        set 
        {
			SaveSystem.set_string(SAVE_KEY_STARTING_EPIC, value); 
		}
    }

    #endregion

    #region Public Interface

    /// <summary>
    /// Calls are compiled out unless DEBUG or UNITY_EDITOR is defined; the reply is merged through
    /// apply_inventory_data, so new cards are flagged and events fire as for normal rewards.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG")]
    [System.Diagnostics.Conditional("UNITY_EDITOR")]
    public void debug_get_all_cards()
    {
		RESTfulServerCallManager.send(RESTfulActionType.DebugCardsGetAllCards, null, on_debug_get_all_cards);
    }

	/// <summary>
	/// Name matching ignores case; an unknown name makes Enum.Parse throw ArgumentException.
	/// </summary>
	public static PhaseType get_phase_type(string key)
    {
		return (PhaseType)System.Enum.Parse(typeof(PhaseType), key, true);
	}

	/// <summary>
	/// Parses the name case-sensitively as TargetTypeServer, then casts it, so the result is the
	/// TargetType member with the same underlying value.
	/// </summary>
	public static TargetType get_target_type(string key)
    {
		return (TargetType)System.Enum.Parse(typeof(TargetTypeServer), key);
	}

	/// <summary>
	/// Returns null instead of throwing when the ID is unknown.
	/// </summary>
	public CardDefinitionExteneralBase get_definition_external(string id)
    {
		CardDefinitionExteneralBase definition = null;
		if (!DefinitionsExternal.TryGetValue(id, out definition))
        {
			return null;
		}

		return definition;
	}

	// IServerDataManager -----------------------------------------------

	public void load()
    {
		// Returns early once loaded, so a repeat call does not refetch; only the definitions
		// request is sent here, and its handler sends the inventory request.
		if (IsSetup || !IsReadyToLoad)
        {
			return;
		}

		RESTfulServerCallManager.send(RESTfulActionType.CardsGetAllCards, null, on_get_all_cards_result);
	}

	/// <summary>
	/// Creates empty dictionaries and marks the counts stale; it must run before load and again
	/// after shutdown, which nulls both dictionaries.
	/// </summary>
	public void setup()
    {
		DefinitionsExternal = new Dictionary<string, CardDefinitionExteneralBase>();
		Inventory = new Dictionary<string, CardInventory>();
		IsSetup = false;
		reset_card_counts();
	}

	public void shutdown()
    {
        IsSetup = false;
        DefinitionsExternal = null;
		Inventory = null;
        Version = null;
		reset_card_counts();
	}

	// ------------------------------------------------------------------

	public CardReferenceBase get_card_reference(CardReferenceData data)
    {
		return get_card_reference(data.BaseID, data.CardLevel);
	}

	public CardReferenceBase get_card_reference(string id, int level)
    {
		// Scans every definition and compares keys instead of doing a dictionary lookup. A new
		// reference object is built on each call for the given level, and null comes back if the
		// ID is unknown or its type is not Unit, Spell or Tower.
		foreach (KeyValuePair<string, CardDefinitionExteneralBase> kvp in DefinitionsExternal)
        {
			string key = kvp.Key;
			if (string.IsNullOrEmpty(key))
            {
				continue;
			}

			if (key == id)
            {
				switch (kvp.Value.CardType)
                {
					case CardType.Unit:
                    {
						return new CardReferenceUnit(kvp.Value, level);
					}

					case CardType.Spell:
                    {
						return new CardReferenceSpell(kvp.Value, level);
					}

					case CardType.Tower:
                    {
						return new CardReferenceTower(kvp.Value, level);
					}
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Version and card_list must both be present and non-null, and card_list must be a
	/// string-keyed dictionary, before anything changes; Version is replaced only after those
	/// checks pass. Existing definitions are not cleared, so entries from earlier calls stay unless
	/// a definition with the same BaseID replaces them.
	/// </summary>
	public void setup_card_definitions(Dictionary<string, object> data, bool skip_resource_ids = false)
    {
		if (data == null)
        {
			return;
		}

        if (!data.ContainsKey(KEY_VERSION) || data[KEY_VERSION] == null)
        {
            return;
        }

		if (!data.ContainsKey(KEY_CARD_LIST) || data[KEY_CARD_LIST] == null)
        {
			return;
		}

		Dictionary<string, object> card_list_data = data[KEY_CARD_LIST] as Dictionary<string, object>;
		if (card_list_data == null)
        {
			return;
		}

		Version = data[KEY_VERSION].ToString();

		foreach (KeyValuePair<string, object> kvp in card_list_data)
        {
			string key = kvp.Key;
			if (string.IsNullOrEmpty(key))
            {
				continue;
			}

			// Entries whose value is not a dictionary are skipped silently.
			Dictionary<string, object> card_data = kvp.Value as Dictionary<string, object>;
			if (card_data == null)
            {
				continue;
			}

			setup_card_definition(key, card_data, skip_resource_ids);
		}
    }

	/// <summary>
	/// Returns the total number of cards gained across all entries. Example: an owned card going
	/// from 5 to 8 adds 3, and a new card arriving with a count of 2 adds 2, so the result is 5.
	/// </summary>
	public int apply_inventory_data(IDictionary data, ChestDefinition chest = null, bool is_shop_chest = false)
    {
		int result = 0;
		int new_inventory_item_count = 0;

		foreach (DictionaryEntry entry in data)
        {
			string card_id = entry.Key as string;
			if (string.IsNullOrEmpty(card_id))
            {
				continue;
			}

			int old_count = 0;
			CardInventory inventory = null;
			if (Inventory.ContainsKey(card_id))
            {
                // update count
				inventory = Inventory[card_id];
				// The previous count is captured before apply_data so the gain can be computed; if
				// apply_data stops early, Count is unchanged and this entry contributes 0.
				old_count = inventory.Count;
                inventory.apply_data(entry.Value as IDictionary, this);
				inventory.IsNew = false;
			}
            else
            {
				inventory = new CardInventory();
				// The entry is added before setup so it is already in Inventory when apply_data
				// raises on_inventory_updated_event; it is removed again if setup fails.
				Inventory[card_id] = inventory;

                if (inventory.setup(card_id, entry.Value as IDictionary, this))
                {
					inventory.IsNew = true;
					++new_inventory_item_count;

					// Each new epic overwrites the saved value, so with several in one call the
					// last one iterated is kept.
					if (inventory.Card.Rarity == CardRarity.Epic)
                    {
						StartingEpicID = inventory.ID;
					}
				}
                else
                {
                    Inventory.Remove(card_id);
                    continue;
                }
			}

			int new_count = inventory.Count - old_count;
			result += new_count;

			if (chest != null && on_chest_card_inventory_update_event != null)
            {
				on_chest_card_inventory_update_event(new_count, chest, inventory, is_shop_chest);
			}
		}

		// Clearing the caches lets the next count read see the added cards.
		reset_card_counts();

		if (on_card_inventory_update_finished_event != null)
        {
			on_card_inventory_update_finished_event(new_inventory_item_count);
		}

		return result;
	}

	public void upgrade(CardInventory inventory)
    {
		if (on_card_upgrade_start_event != null)
        {
			on_card_upgrade_start_event();
		}

		Dictionary<string, object> query = new Dictionary<string, object>();
        query[KEY_CARD_ID] = inventory.Card.BaseID;
        RESTfulServerCallManager.send(RESTfulActionType.CardsUpgrade, query, on_card_upgrade_finished);
    }

	// ------------------------------------------------------------------

	private void reset_card_counts()
    {
		// Setting -1 marks every cached type count stale.
		m_inventory_count_spell = -1;
		m_inventory_count_tower = -1;
		m_inventory_count_unit = -1;
	}

	/// <summary>
	/// Builds one definition from server data: card_type is parsed ignoring case, and cards with no
	/// type, an unknown type name or a type other than Unit, Spell or Tower are dropped. The
	/// definition is stored under its own BaseID only if its apply_data succeeds, replacing any
	/// earlier one with that ID.
	/// </summary>
	private void setup_card_definition(string base_id, Dictionary<string, object> data, bool skip_resource_ids)
    {
		// skip card if it has no type
		if (!data.ContainsKey("card_type"))
        {
			return;
		}

		CardType type = CardType.Invalid;
		try
        {
			type = (CardType)System.Enum.Parse(typeof(CardType), data["card_type"].ToString(), true);
		}
        catch (System.Exception)
        {
			// likely the card type doesn't exist, skip it
			return;
		}

		CardDefinitionExteneralBase definition = null;
		switch (type)
        {
			case CardType.Unit:
				{
					definition = new CardDefinitionUnit();
					break;
				}

			case CardType.Spell:
				{
					definition = new CardDefinitionSpell();
					break;
				}

			case CardType.Tower:
				{
					definition = new CardDefinitionTower();
					break;
				}

            default:
                {
                    return;
                }
		}

		if (definition.apply_data(base_id, data, skip_resource_ids))
        {
			DefinitionsExternal[definition.BaseID] = definition;
		}

		return;
	}

	private void on_get_all_cards_result(object obj)
    {
		RESTfulServerCallBase call = obj as RESTfulServerCallBase;
        // On failure, loading is reported as failed and the inventory is never requested; on
        // success the definitions are stored before the inventory request, so CardInventory.setup
        // can resolve card references.
        if (!RESTfulServerCallManager.validate_response(call))
        {
			if (on_loaded_event != null)
            {
				on_loaded_event(this, false);
			}
            return;
        }

		setup_card_definitions(call.ResponseData);
		RESTfulServerCallManager.send(RESTfulActionType.CardsGetInventory, null, on_get_inventory_result);
    }

	private void on_get_inventory_result(object obj)
    {
		RESTfulServerCallBase call = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(call, KEY_INVENTORY))
        {
			if (on_loaded_event != null)
            {
				on_loaded_event(this, false);
			}
			return;
		}

		IDictionary card_inventory = call.ResponseData[KEY_INVENTORY] as IDictionary;
		foreach (DictionaryEntry entry in card_inventory)
        {
			string card_id = entry.Key as string;
			if (string.IsNullOrEmpty(card_id))
            {
				continue;
			}

			// IDs already present are left alone. Unlike apply_inventory_data, an entry is added
			// only after its setup succeeds, and on_card_inventory_update_finished_event is not
			// raised.
			if (Inventory.ContainsKey(card_id))
            {
				continue;
			}

			CardInventory inventory = new CardInventory();

            if (!inventory.setup(card_id, entry.Value as IDictionary, this))
            {
                continue;
            }

			Inventory[card_id] = inventory;
		}

		reset_card_counts();
		// IsSetup is set only here, so load becomes a no-op only after a successful inventory
		// load.
		IsSetup = true;
		if (on_loaded_event != null)
        {
			on_loaded_event(this, true);
		}
	}

	private void on_card_upgrade_finished(object obj)
    {
		RESTfulServerCallBase call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call, KEY_CARD_ID, KEY_CARD_INFO))
        {
            // return early if there's an error
            return;
        }
        
		string card_id = call.ResponseData[KEY_CARD_ID] as string;
		CardInventory inventory;
		// A card_id not in Inventory ends the handler before resources and decks are touched.
		if (!Inventory.TryGetValue(card_id, out inventory))
        {
			return;
		}

		inventory.card_upgrade(call.ResponseData[KEY_CARD_INFO] as IDictionary, this);

		// Resources and decks read the same response; resources are applied only if
		// PlayerResourceManager has finished its own setup.
		if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.IsSetup)
        {
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(call.ResponseData, PlayerResourceSource.CardUpgrade);
		}

		if (Main.DeckManager != null)
        {
			Main.DeckManager.apply_data(call.ResponseData);
		}
	}

    private void on_debug_get_all_cards(object obj)
    {
        RESTfulServerCallBase call = obj as RESTfulServerCallBase;
        if (!RESTfulServerCallManager.validate_response(call, KEY_INVENTORY))
        {
            return;
        }

		apply_inventory_data(call.ResponseData[KEY_INVENTORY] as IDictionary);
    }

	#endregion
}
