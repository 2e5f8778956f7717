// Stand-in for the game's servers: the server stand-in's game definitions (Data/definitions.json)
// and its kept state (accounts and players), with lookups and saving.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal static class GameData
	{
		private const string STATE_FILE = "gameserver-state.json";
		private static readonly JsonSerializerOptions STATE_JSON = new JsonSerializerOptions() { IncludeFields = true, WriteIndented = true };

		public static JsonObject Defs { get; private set; }
		public static ServerState State { get; private set; }
		private static string s_state_path;

		public static void load_definitions(string path)
		{
			Defs = JsonNode.Parse(File.ReadAllText(path)) as JsonObject;
			if (Defs == null)
			{
				throw new InvalidDataException("definitions file is not a JSON object: " + path);
			}
		}

		public static void load_state(string data_folder)
		{
			State = new ServerState();
			s_state_path = null;
			if (string.IsNullOrEmpty(data_folder))
			{
				return;
			}
			Directory.CreateDirectory(data_folder);
			s_state_path = Path.Combine(data_folder, STATE_FILE);
			if (File.Exists(s_state_path))
			{
				State = JsonSerializer.Deserialize<ServerState>(File.ReadAllText(s_state_path), STATE_JSON) ?? new ServerState();
			}
			// States saved before tags lost their '#' and before accounts had a country.
			foreach (Account account in State.Accounts)
			{
				account.PlayerTag = account.PlayerTag == null ? null : account.PlayerTag.TrimStart('#');
				account.Country = account.Country ?? J.str(Defs, "default_country");
			}
		}

		public static void save_state()
		{
			if (s_state_path == null)
			{
				return;
			}
			string temp = s_state_path + ".tmp";
			File.WriteAllText(temp, JsonSerializer.Serialize(State, STATE_JSON));
			File.Move(temp, s_state_path, true);
		}

		public static JsonObject def_obj(string key)
		{
			return Defs[key] as JsonObject ?? new JsonObject();
		}

		public static JsonArray def_arr(string key)
		{
			return Defs[key] as JsonArray ?? new JsonArray();
		}

		public static JsonObject card_def(string card_id)
		{
			return string.IsNullOrEmpty(card_id) ? null : def_obj("cards")[card_id] as JsonObject;
		}

		public static Account find_by_token(string session_token)
		{
			return string.IsNullOrEmpty(session_token) ? null : State.Accounts.Find(x => x.SessionToken == session_token);
		}

		public static Account find_by_gc_id(string gc_id)
		{
			return string.IsNullOrEmpty(gc_id) ? null : State.Accounts.Find(x => x.GcId == gc_id);
		}

		public static Account find_by_username(string username)
		{
			return string.IsNullOrEmpty(username) ? null : State.Accounts.Find(x => x.Username == username);
		}

		/// <summary>Tags are kept without '#'; a tag asked for with one (as the client shows it) finds the same player.</summary>
		public static Account find_by_tag(string tag)
		{
			return string.IsNullOrEmpty(tag) ? null : State.Accounts.Find(x => x.PlayerTag == tag.TrimStart('#'));
		}

		public static ClanState find_clan(string tag)
		{
			return string.IsNullOrEmpty(tag) ? null : State.Clans.Find(x => x.Tag == tag.TrimStart('#'));
		}

		public static ClanState clan_of(Account account)
		{
			return State.Clans.Find(x => x.Members.Contains(account.GcId));
		}

		public static Account find_by_service(string id_key, string user_id)
		{
			string value;
			return State.Accounts.Find(x => x.ServiceIds.TryGetValue(id_key, out value) && value == user_id);
		}

		public static string new_token()
		{
			return Guid.NewGuid().ToString("N");
		}

		/// <summary>A new account with a new player built from the definitions' new_player entry.</summary>
		public static Account create_account(string username, string password_hash, long now)
		{
			int number = State.NextAccountNumber++;
			Account account = new Account()
			{
				GcId = Guid.NewGuid().ToString("N"),
				Username = username,
				PasswordHash = password_hash,
				PlayerName = "Player" + number,
				PlayerTag = (number * 7919 + 100000).ToString("X"),
				Country = J.str(Defs, "default_country"),
				SessionToken = new_token(),
				Player = new_player(now),
			};
			State.Accounts.Add(account);
			return account;
		}

		private static PlayerState new_player(long now)
		{
			JsonObject start = def_obj("new_player");
			PlayerState player = new PlayerState()
			{
				Soft = J.num(start, "soft", 0),
				Gems = J.num(start, "gems", 0),
				Trophies = J.num(start, "trophies", 0),
			};
			foreach (KeyValuePair<string, JsonNode> card in start["cards"] as JsonObject ?? new JsonObject())
			{
				player.Cards[card.Key] = new OwnedCard() { Level = 1, Amount = (long)card.Value };
			}
			List<string> deck = (start["deck"] as JsonArray ?? new JsonArray()).Select(x => (string)x).ToList();
			for (int i = 0; i < Rules.DECK_COUNT; ++i)
			{
				player.Decks.Add(new List<string>(deck));
			}
			player.MaxArena = Rules.arena_id(player);
			int slots = (int)J.num(def_obj("free_chests"), "slots", 2);
			for (int i = 0; i < slots; ++i)
			{
				player.FreeChests.Add(Rules.new_chest("free", "free", player.MaxArena, now));
			}
			player.Quest = Rules.new_quest(player.MaxArena);
			return player;
		}
	}
}
