using System.Collections.Generic;

/// <summary>
/// Holds one side's battle state. Only the Current side gets a hand; the enemy side only reads
/// shared data such as name, mana and tower card.
/// </summary>
public class BattlePlayer
{
	public const int MAX_HAND_SIZE = 4;
	private const string KEY_BASE_ID = "base_id";
	private const string KEY_BOARD_SIDE = "board_side";
	private const string KEY_BONUS_MANA = "bonus_mana_applied";
	private const string KEY_CLAN = "clan_name";
	private const string KEY_CARD_LEVEL_ID = "card_level";
	private const string KEY_HAND = "active_cards";
	private const string KEY_HAS_MANA_COIN = "has_mana_coin";
	private const string KEY_ID = "id";
	private const string KEY_MANA = "mana";
	private const string KEY_NAME = "name";
	private const string KEY_TOWER_ABILITY = "tower_ability";
	private const string KEY_TOWER_ATTACK_COUNT = "tower_attack_count";
	private const string KEY_TROPHIES = "trophies";

	private static readonly Dictionary<string, BoardSide> BOARD_SIDE = new Dictionary<string, BoardSide>{
		{"left", BoardSide.Left},
		{"right", BoardSide.Right},    
	};
	
	public const string SERVER_ERROR_MANA_COIN_ALREADY_USED = "MANA_COIN_ALREADY_USED";
	
	private static readonly string[] REQUIRED_KEYS = new string[]
	{
		KEY_BONUS_MANA,
		KEY_HAS_MANA_COIN,
		KEY_ID,
		KEY_MANA,
		KEY_NAME,
		KEY_TOWER_ATTACK_COUNT,
	};
	
	/// <summary>
	/// Fires when the current player's mana changes.
	/// </summary>
	public static event System.Action<BattlePlayer, int> on_battle_player_mana_changed_event;
	
	/// <summary>
	/// Fires when the current player, or enemy uses a mana coin.
	/// </summary>
	public static event System.Action<BattlePlayer, ManaCoinUseData> on_battle_player_mana_coin_used_event;
	
	int m_tower_attack_count;
	
	public BattlePlayer(BattlePlayerType battle_player_type)
	{
		BattlePlayerType = battle_player_type;
		BoardSide = BoardSide.Invalid;
		// Pre-filled with nulls so apply_active_card_data can assign by slot index.
		Hand = new List<CardReferenceBase>(MAX_HAND_SIZE)
		{
			null,
			null,
			null,
			null
		};

		// Subscribes to static events, so the instance stays referenced by Battle until shutdown()
		// removes these handlers. Call shutdown() once per instance.
		Battle.on_battle_mana_coin_use_complete_event += on_battle_mana_coin_use_complete_listener;
		Battle.on_battle_mana_coin_use_error_event += on_battle_mana_coin_use_error_listener;
	}

	public BattlePlayerType BattlePlayerType { get; private set; }
	/// <summary>
	/// Represents which side of the board the player has.
	/// </summary>
	public BoardSide BoardSide { get; private set; }

	public string ClanName { get; private set; }

	/// <summary>
	/// The player's or enemy's unique ID.
	/// </summary>
	public string ID { get; private set; }

	/// <summary>
	/// Represents the amount of extra mana gained at the end of the turn.
	/// </summary>
	public int ManaBonus { get; private set; }
	/// <summary>
	/// Represents the amount of mana the player has at a given time.
	/// </summary>
	public int ManaCurrent { get; private set; }
	/// <summary>
	/// Represents the maximum amount of mana the player has ever had.
	/// </summary>
	public int ManaMax { get; private set; }

	/// <summary>
	/// The player's or enemy's name.
	/// </summary>
	public string Name { get; private set; }

	/// <summary>
	/// Represents which cards the player has in their hand.
	/// </summary>
	public List<CardReferenceBase> Hand { get; private set; }
	/// <summary>
	/// Represents if the player has a mana coin power they can use once per match.
	/// </summary>
	public bool HasManaCoin { get; private set; }

	/// <summary>
	/// Represents the tower card the player could place on the battlefield.
	/// </summary>
	public CardReferenceTower TowerCard { get; private set; }

	/// <summary>
	/// The player's or enemy's trophy count.
	/// </summary>
	public int Trophies { get; private set; }

	public bool CanPlayTowerCard { get { return m_tower_attack_count > 0; } }
	
	public void shutdown()
	{
		Battle.on_battle_mana_coin_use_complete_event -= on_battle_mana_coin_use_complete_listener;
		Battle.on_battle_mana_coin_use_error_event -= on_battle_mana_coin_use_error_listener;
	}
	
	/// <summary>
	/// Updates the player's data with a data dictionary provided by the server.
	/// </summary>
	/// <param name="data">The player data received from the server.</param>
	/// <param name="card_manager">
	/// The client's card manager. This must <b>always</b> be provided if the method has any chance in hell of 
	/// receiving card data in the provided data parameter.
	/// </param>
	public bool apply_data(System.Collections.IDictionary data, CardManager card_manager = null)
	{
		// at minimum, we need to be able to read the player's name, 
		// mana information, and how many times they can play their tower card.
		if (data == null || data.Count == 0)
		{
			return false;
		}
		
		if (card_manager == null)
		{
			// Falls back to the global manager, so card data is still read when no manager is
			// passed, unless Main.CardManager is null too.
			card_manager = Main.CardManager;
		}
		
		if (!DictHelper.contains_all_keys(data, REQUIRED_KEYS))
		{
			return false;
		}
		
		int mana;
		if (!DictHelper.try_get_int(data, KEY_MANA, out mana, true))
		{
			return false;
		}
		
		int bonus_mana;
		if (!DictHelper.try_get_int(data, KEY_BONUS_MANA, out bonus_mana, true))
		{
			return false;
		}
		
		bool has_mana_coin;
		if (!DictHelper.try_get_bool(data, KEY_HAS_MANA_COIN, out has_mana_coin, true))
		{
			return false;
		}
		
		// Writes straight into the field, so a failed parse here can leave the tower attack count
		// changed while the method returns false.
		if (!DictHelper.try_get_int(data, KEY_TOWER_ATTACK_COUNT, out m_tower_attack_count, true))
		{
			return false;
		}
		
		string name = data[KEY_NAME] as string;
		// strip out the tag from the server name.
		int index_of = name.IndexOf("#");
		// A '#' at position 0 is kept, so a name such as "#abc" is not reduced to an empty string.
		if (index_of > 0)
		{
			name = name.Substring(0, index_of);
		}
		ID = data[KEY_ID] as string;
		Name = name;
		
		set_mana(mana, bonus_mana);
		HasManaCoin = has_mana_coin;

		// Board side, trophies and clan are set only while still unset. Later updates never change
		// them once they hold a value.
		if (BoardSide == BoardSide.Invalid
			&& data.Contains(KEY_BOARD_SIDE))
		{
			BoardSide casted_side;
			if (BOARD_SIDE.TryGetValue(data[KEY_BOARD_SIDE] as string, out casted_side))
			{
				BoardSide = casted_side;	
			}
		}

		if (card_manager != null)
		{
			// Check for the hand if we're the current player. There is no information on the opponent's
			// hand of cards. We may not have a hand of cards if this is a mid-match resync.
			if (BattlePlayerType == BattlePlayerType.Current
				&& data.Contains(KEY_HAND))
			{
				if (!apply_active_card_data(data[KEY_HAND] as System.Collections.IList, card_manager))
				{
					return false;
				}
			}
			
			if (data.Contains(KEY_TOWER_ABILITY))
			{
				System.Collections.IDictionary tower_data = data[KEY_TOWER_ABILITY] as System.Collections.IDictionary;
				CardReferenceTower prefab_tower = get_card_reference(tower_data, card_manager) as CardReferenceTower;
				// the given tower is different, we need to re-acquire the tower resource.
				if (TowerCard == null
				    || (prefab_tower != null 
				        && prefab_tower.BaseID != TowerCard.BaseID))
				{
					TowerCard = prefab_tower;
				}
				// A tower entry that resolves to no card fails the whole update. Fields set above
				// this point stay applied.
				if (TowerCard == null)
				{
					return false;	
				}
				TowerCard.apply_data(tower_data);
			}		
		}
		
		int trophies;
		// don't parse trophies if we aren't going to use it; we save a second on parsing a single
		// value from the server.
		if (Trophies <= 0 && DictHelper.try_get_int(data, KEY_TROPHIES, out trophies, false))
		{
			Trophies = trophies;
		}
		
		if (string.IsNullOrEmpty(ClanName) && data.Contains(KEY_CLAN))
		{
			ClanName = data[KEY_CLAN] as string;
		}
		return true;
	}
	
	public PlayerActionError can_cast_card(CardReferenceBase card)
	{
		if (card == null)
		{
			return PlayerActionError.Invalid;
		}
		
		if (BattlePlayerType != BattlePlayerType.Current)
		{
			return PlayerActionError.Invalid;
		}
		
		// Tower use is checked before mana, so a spent tower reports TowerAlreadyUsed even when
		// mana is short too.
		if (TowerCard == card && !CanPlayTowerCard)
		{
			return PlayerActionError.TowerAlreadyUsed;
		}
		
		if (card.ManaCost > ManaCurrent)
		{
			return PlayerActionError.InsufficientMana;
		}
		
		// Any card that is neither the tower card nor in the hand is refused. This also catches
		// cards that look the same but are different references.
		if (TowerCard != card && !Hand.Contains(card))
		{
			return PlayerActionError.Invalid;
		}
		
		if (!card.HasValidCardPlayLocations)
		{
			return PlayerActionError.NoValidTarget;
		}
		
		// Valid card can be cast.
		return PlayerActionError.None;
	}
	
	/// <summary>
	/// This is a debug command to respond to debug events sent by the server.
	/// </summary>
	/// <param name="mana">The amount of mana to set.</param>
	[System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
	public void debug_set_mana(int mana)
	{
		set_mana(mana, 0);
	}
	
	void on_battle_mana_coin_use_complete_listener(ManaCoinUseData data)
	{ 
		//Legacy Usage: A null player id means that this coin is being used by the other 
		//player which this version of the client does not display or utilize any information 
		//regarding.
		//Non-Legacy Behaviour: A null player id means that the coin is being used by the enemy player
		//and we want to display that information.
		if (data.PlayerID == null)
		{
			if (BattlePlayerType == BattlePlayerType.Enemy)
			{
				if (on_battle_player_mana_coin_used_event != null)
				{
					on_battle_player_mana_coin_used_event(this, data);
				}
			}
			return;
		}
		// Updates for other IDs are ignored, so each instance reacts only to its own coin use.
		if (ID != data.PlayerID)
		{
			return;
		}
				
		// The coin is once per match, so it is cleared before mana is reset from the server's
		// values.
		HasManaCoin = false;
		set_mana(data.ManaAfter, data.ManaBonus);
			
		if (on_battle_player_mana_coin_used_event != null)
		{
			on_battle_player_mana_coin_used_event(this, data);
		}
	}
	
	void on_battle_mana_coin_use_error_listener(string error_name, System.Collections.IDictionary request)
	{
		// A coin that was already used is ignored here, and all other errors are ignored too.
		if (error_name == SERVER_ERROR_MANA_COIN_ALREADY_USED)
		{
			return;
		}
	}
	
	bool apply_active_card_data(System.Collections.IList card_list, CardManager card_manager)
	{
		if (card_list == null || card_manager == null)
		{
			return false;
		}
		
		// safe to loop like this; our data is guaranteed to have exactly 4 entries in it.
		for (int idx = 0; idx < card_list.Count; ++idx)
		{
			System.Collections.IDictionary card_data = card_list[idx] as System.Collections.IDictionary;
			CardReferenceBase prefab = get_card_reference(card_data, card_manager);
			// no need to check for deempof, it won't exist in the data.
			if (prefab == null)
			{
				// An unresolvable entry clears its slot and does not fail the update.
				Hand[idx] = null;
				continue;
			}
			// If we don't have a hand yet, there isn't any change and we don't
			// need to reassign it. 
			if (Hand[idx] != prefab)
			{
				Hand[idx] = prefab;	
			}
			
			Hand[idx].apply_data(card_data);
		}
		return true;
	}
	
	CardReferenceBase get_card_reference(System.Collections.IDictionary card_data, CardManager card_manager)
	{
		// hand is already empty.
		if (card_data == null || card_data.Count == 0)
		{
			return null;
		}
		// empty hand slot.
		if (!card_data.Contains(KEY_BASE_ID)
		    || !card_data.Contains(KEY_CARD_LEVEL_ID))
		{
			return null;
		}
		
		string base_id = card_data[KEY_BASE_ID] as string;
		// empty hand slot/deempof slot was not an entry in the SDP.
		if (base_id == null)
		{
			return null;
		}
		// Convert.ToInt32 throws on a level value it cannot convert, and a null level becomes 0.
		int card_level = System.Convert.ToInt32(card_data[KEY_CARD_LEVEL_ID]);
		CardReferenceBase prefab = card_manager.get_card_reference(base_id, card_level);
		if (prefab == null)
		{
			return null;
		}
		return prefab;
	}
	
	void set_mana(int mana, int bonus)
	{
		// An update with the same mana and bonus returns early, so the event fires only on a real
		// change.
		if (mana == ManaCurrent
			&& bonus == ManaBonus)
		{
			return;
		}
		
		// Signed change reported to listeners, e.g. going from 3 to 7 mana sends +4, and spending
		// from 7 to 2 sends -5.
		int new_mana = mana - ManaCurrent;
		
		ManaCurrent = mana;
		ManaBonus = bonus;
		// the bonus mana is granted at the end of the turn, so we want to 
		// exclude it from the mana max computation.
		if (ManaCurrent - bonus > ManaMax)
		{
			ManaMax = ManaCurrent;
		}
		if (on_battle_player_mana_changed_event != null)
		{
			on_battle_player_mana_changed_event(this, new_mana);
		}
	}
}
