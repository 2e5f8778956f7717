/*
 * Builds a record of one finished battle from a loosely typed dictionary. create reads the
 * battle-level fields, then calls create_player_info twice, once with the player keys and once
 * with the opponent keys. It returns null as soon as a required field is missing or cannot be
 * converted. Properties have private setters, so their values are fixed by create. Sorting goes by
 * ID, and SecondsSinceBattleEnded measures from the stored end time to Main.CurrentTime.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BattleInfo : ISortable
{
	public BattleType BattleType { get; private set; }
	/// <summary>
	/// Taken from battle_ended and subtracted from Main.CurrentTime, so both must use the same
	/// clock and units.
	/// </summary>
	public double EndTime { get; private set; }
	public int ID { get; private set; }
	public PlayerInfo Player1 { get; private set; }
	public PlayerInfo Player2 { get; private set; }
	public BattleResult Result { get; private set; }
	public int TrophyDelta { get; private set; }

	public string DisplayName
	{
		get
		{
			return string.Empty;
		}
	}

	public string ObjectName
	{
		get
		{
			return ID.ToString();
		}
	}

	public double SecondsSinceBattleEnded
	{
		get
		{
			return Main.CurrentTime - EndTime;
		}
	}

	public int SortWeight
	{
		get
		{
			return ID;
		}
	}

	/// <summary>
	/// Lookup table handed to try_get_enum to turn battle_type strings into BattleType values.
	/// </summary>
	public static readonly Dictionary<string, BattleType> BATTLE_TYPES = new Dictionary<string, BattleType>
	{
		{ "rank", BattleType.Ranked },
		{ "clan", BattleType.Clan },
		{ "frie", BattleType.Friendly },
		{ "training", BattleType.Training },
	};

	private const string KEY_BATTLE_ENDED = "battle_ended";
	private const string KEY_BATTLE_TROPHIES = "battle_trophies";
	private const string KEY_BATTLE_TYPE = "battle_type";
	private const string KEY_CARDS = "cards";
	private const string KEY_CLAN_ICON_ID = "clan_icon_id";
	private const string KEY_CLAN_NAME = "clan_name";
	private const string KEY_ID = "id";
	private const string KEY_OPPONENT_CARDS = "opponent_cards";
	private const string KEY_OPPONENT_CLAN_ICON_ID = "opponent_clan_icon_id";
	private const string KEY_OPPONENT_CLAN_NAME = "opponent_clan_name";
	private const string KEY_OPPONENT_NAME = "opponent_name";
	private const string KEY_OPPONENT_TOWER = "opponent_tower";
	private const string KEY_OPPONENT_TROPHIES = "opponent_trophies";
	private const string KEY_PLAYER_NAME = "player_name";
	private const string KEY_RESULT = "result";
	private const string KEY_TOWER = "tower";
	private const string KEY_TROPHIES = "trophies";

	public static BattleInfo create(IDictionary data)
	{
		if (data == null || !data.contains_all_keys())
		{
			return null;
		}

		int id;
		if (!data.try_get_int(KEY_ID, out id))
		{
			return null;
		}

		double battle_ended;
		if (!data.try_get_double(KEY_BATTLE_ENDED, out battle_ended))
		{
			return null;
		}

		int battle_trophies;
		if (!data.try_get_int(KEY_BATTLE_TROPHIES, out battle_trophies))
		{
			return null;
		}

		BattleType battle_type;
		if (!data.try_get_enum(KEY_BATTLE_TYPE, BATTLE_TYPES, out battle_type))
		{
			return null;
		}

		BattleResult result;
		// Unlike battle_type, the result is converted without a lookup table.
		if (!data.try_get_enum(KEY_RESULT, out result))
		{
			return null;
		}

		// Player1 comes from the player keys and Player2 from the opponent keys of the same
		// dictionary; if either fails, the whole battle is rejected.
		PlayerInfo player_1 = create_player_info(data, true);
		if (player_1 == null)
		{
			return null;
		}

		PlayerInfo player_2 = create_player_info(data, false);
		if (player_2 == null)
		{
			return null;
		}

		return new BattleInfo()
		{
			BattleType = battle_type,
			EndTime = battle_ended,
			ID = id,
			Player1 = player_1,
			Player2 = player_2,
			Result = result,
			TrophyDelta = battle_trophies
		};
	}

	private static PlayerInfo create_player_info(IDictionary data, bool player_1)
	{
		string player_name_str;
		string key_player_name = player_1 ? KEY_PLAYER_NAME : KEY_OPPONENT_NAME;
		if (!data.try_get_object<string>(key_player_name, out player_name_str))
		{
			return null;
		}

		// Splits at the first '#': "Foo#12AB" gives name "Foo" and tag "12AB", "a#b#c" gives "a"
		// and "b#c", and a string without '#' rejects the player.
		int pound_index = player_name_str.IndexOf("#");
		if (pound_index == -1)
		{
			return null;
		}
		string player_name = player_name_str.Substring(0, pound_index);
		string player_tag = player_name_str.Substring(pound_index + 1);

		int tower_hp;
		string key_tower_hp = player_1 ? KEY_TOWER : KEY_OPPONENT_TOWER;
		if (!data.try_get_int(key_tower_hp, out tower_hp))
		{
			return null;
		}

		int trophies;
		string key_trophies = player_1 ? KEY_TROPHIES : KEY_OPPONENT_TROPHIES;
		if (!data.try_get_int(key_trophies, out trophies))
		{
			return null;
		}

		object json;
		string key_deck = player_1 ? KEY_CARDS : KEY_OPPONENT_CARDS;
		// The deck arrives as JSON text inside the dictionary and is decoded separately; a value
		// that does not decode to a list rejects the player.
		if (!data.try_get_object<object>(key_deck, out json))
		{
			return null;
		}

		IList deck_data = JSONUtility.decode_json(json as string, false) as IList;
		if (deck_data == null)
		{
			return null;
		}

		Deck deck = new Deck();
		deck.apply_data(deck_data);

		string clan_name;
		string key_clan_name = player_1 ? KEY_CLAN_NAME : KEY_OPPONENT_CLAN_NAME;
		// Clan name is optional: the lookup's result is ignored and clan_name keeps whatever the
		// call leaves in it.
		data.try_get_object<string>(key_clan_name, out clan_name, false);

		int clan_icon_id;
		string key_clan_icon_id = player_1 ? KEY_CLAN_ICON_ID : KEY_OPPONENT_CLAN_ICON_ID;
		// Clan icon is optional as well; a missing one does not reject the player.
		data.try_get_int(key_clan_icon_id, out clan_icon_id);

		return new PlayerInfo()
		{
			ClanIconID = new ResourceID(clan_icon_id),
			ClanName = clan_name,
			Deck = deck,
			Name = player_name,
			Tag = player_tag,
			TowerHP = tower_hp,
			Trophies = trophies
		};
	}

	/// <summary>
	/// Per-player data whose internal setters let create_player_info fill it in.
	/// </summary>
	public class PlayerInfo
	{
		public ResourceID ClanIconID { get; internal set; }
		public string ClanName { get; internal set; }
		public Deck Deck { get; internal set; }
		public string Name { get; internal set; }
		public string Tag { get; internal set; }
		public int TowerHP { get; internal set; }
		public int Trophies { get; internal set; }
	}
}
