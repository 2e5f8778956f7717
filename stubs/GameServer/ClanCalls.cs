// Stand-in for the game's servers: the clan calls of the REST server stand-in (the player's clan,
// clan lookups and profiles, search and recommended clans, create, edit, join and leave), from the
// clans kept in the server's state.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
	internal static class ClanCalls
	{
		private const string TYPE_OPEN = "Open";
		private const string ROLE_LEADER = "Leader";
		private const string ROLE_MEMBER = "Member";
		/// <summary>The search's filter keys; a search without any of them asks for the recommended clans.</summary>
		private static readonly string[] SEARCH_KEYS = { "name", "required_trophies", "location", "members_minimum", "members_maximum", "clans_can_join" };

		public static void register(Action<string, bool, Func<Call, JsonObject>> add)
		{
			add("clans/get_player_clan", true, get_player_clan);
			add("clans/get_clan", true, call => clan_json(known_clan(call), null));
			add("clans/get_clan_profile", true, get_clan_profile);
			add("clans/search_clans", true, search);
			add("clans/management/create_clan", true, create);
			add("clans/management/edit_clan", true, edit);
			add("clans/membership/join_clan", true, join);
			add("clans/membership/leave_clan", true, leave);
		}

		public static long max_members()
		{
			return J.num(GameData.Defs, "max_clan_members", 50);
		}

		/// <summary>The clan's trophies: the sum of its members' trophies.</summary>
		public static long score(ClanState clan)
		{
			return members(clan).Sum(x => x.Player.Trophies);
		}

		public static string role(ClanState clan, Account account)
		{
			return clan.Members.IndexOf(account.GcId) == 0 ? ROLE_LEADER : ROLE_MEMBER;
		}

		private static IEnumerable<Account> members(ClanState clan)
		{
			return clan.Members.Select(GameData.find_by_gc_id).Where(x => x != null);
		}

		/// <summary>A clan as Clan.apply_data reads it; with a member, also that member's role.</summary>
		private static JsonObject clan_json(ClanState clan, Account member)
		{
			JsonObject json = new JsonObject()
			{
				["clan_id"] = clan.Id,
				["clan_tag"] = clan.Tag,
				["name"] = clan.Name,
				["description"] = clan.Description ?? string.Empty,
				["icon"] = clan.Icon,
				["type"] = clan.Type,
				["required_trophies"] = clan.RequiredTrophies,
				["location"] = clan.Location,
				["member_count"] = clan.Members.Count,
				["trophy_sum"] = score(clan),
			};
			if (member != null)
			{
				json["clan_role"] = role(clan, member);
			}
			return json;
		}

		private static ClanState known_clan(Call call)
		{
			ClanState clan = GameData.find_clan(call.str("clan_tag"));
			if (clan == null)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "no clan " + call.str("clan_tag"));
			}
			return clan;
		}

		private static ClanState own_clan(Call call)
		{
			ClanState clan = GameData.clan_of(call.Account);
			if (clan == null)
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "not in a clan");
			}
			return clan;
		}

		private static bool can_join(ClanState clan, Account account)
		{
			return clan.Type == TYPE_OPEN && clan.Members.Count < max_members() && account.Player.Trophies >= clan.RequiredTrophies && GameData.clan_of(account) == null;
		}

		private static JsonObject get_player_clan(Call call)
		{
			ClanState clan = GameData.clan_of(call.Account);
			return new JsonObject() { ["clan"] = clan == null ? null : clan_json(clan, call.Account), ["max_member_count"] = max_members() };
		}

		private static JsonObject get_clan_profile(Call call)
		{
			ClanState clan = known_clan(call);
			JsonArray list = new JsonArray(members(clan).Select(x => (JsonNode)new JsonObject()
			{
				["clan_tag"] = clan.Tag,
				["clan_role"] = role(clan, x),
				["display_name"] = x.PlayerName,
				["player_tag"] = x.PlayerTag,
				["trophies"] = x.Player.Trophies,
				["cards_gifted_this_week"] = 0,
			}).ToArray());
			JsonObject stats = new JsonObject() { ["clan_score"] = score(clan), ["cards_donated"] = 0, ["member_count"] = clan.Members.Count };
			return new JsonObject() { ["profile"] = new JsonObject() { ["clan"] = clan_json(clan, null), ["stats"] = stats, ["members"] = list } };
		}

		/// <summary>
		/// Clans whose name holds the phrase (or whose tag it is), that ask at least the given
		/// trophies, of the given region (the default region, International, is any: the client
		/// sends its region setting with every search), with members between the bounds, and (clans_can_join
		/// "true") that the caller can join. Without any filter: the clans the caller can join.
		/// Highest trophies first.
		/// </summary>
		private static JsonObject search(Call call)
		{
			IEnumerable<ClanState> clans = GameData.State.Clans;
			if (!SEARCH_KEYS.Any(x => call.Data.ContainsKey(x)))
			{
				clans = clans.Where(x => can_join(x, call.Account));
			}
			else
			{
				string phrase = (call.str("name", false) ?? string.Empty).Trim();
				long trophies = J.num(call.Data, "required_trophies", 0);
				string location = call.str("location", false);
				long members_min = J.num(call.Data, "members_minimum", 0);
				long members_max = J.num(call.Data, "members_maximum", max_members());
				bool joinable = J.flag(call.Data, "clans_can_join") == true;
				clans = clans.Where(x => (phrase.Length == 0 || x.Name.IndexOf(phrase, StringComparison.OrdinalIgnoreCase) >= 0 || x.Tag == phrase.TrimStart('#'))
					&& x.RequiredTrophies >= trophies
					&& (string.IsNullOrEmpty(location) || location == J.str(GameData.Defs, "default_country") || x.Location == location)
					&& x.Members.Count >= members_min && x.Members.Count <= members_max
					&& (!joinable || can_join(x, call.Account)));
			}
			return new JsonObject() { ["clans"] = new JsonArray(clans.OrderByDescending(score).Select(x => (JsonNode)clan_json(x, null)).ToArray()) };
		}

		/// <summary>A player outside any clan makes one and leads it; the name must not be empty.</summary>
		private static JsonObject create(Call call)
		{
			string name = (call.str("name", false) ?? string.Empty).Trim();
			if (name.Length == 0)
			{
				throw new CallError(GameServerHost.CODE_INVALID_DATA, "clan name is empty");
			}
			if (GameData.clan_of(call.Account) != null)
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "already in a clan");
			}
			int number = GameData.State.NextClanNumber++;
			ClanState clan = new ClanState()
			{
				Id = number,
				Tag = "C" + (number * 7919 + 100000).ToString("X"),
				Name = name,
				Description = call.str("description", false),
				Icon = call.str("icon"),
				Type = call.str("type"),
				RequiredTrophies = J.num(call.Data, "required_trophies", 0),
				Location = call.str("location"),
			};
			clan.Members.Add(call.Account.GcId);
			GameData.State.Clans.Add(clan);
			return new JsonObject() { ["clan"] = clan_json(clan, call.Account) };
		}

		/// <summary>The leader changes what the request carries: description, emblem, type, required trophies, region.</summary>
		private static JsonObject edit(Call call)
		{
			ClanState clan = own_clan(call);
			if (role(clan, call.Account) != ROLE_LEADER)
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, "only the leader edits the clan");
			}
			clan.Description = call.str("description", false) ?? clan.Description;
			clan.Icon = call.str("icon", false) ?? clan.Icon;
			clan.Type = call.str("type", false) ?? clan.Type;
			clan.RequiredTrophies = J.num(call.Data, "required_trophies", clan.RequiredTrophies);
			clan.Location = call.str("location", false) ?? clan.Location;
			return new JsonObject() { ["clan"] = clan_json(clan, call.Account) };
		}

		/// <summary>Joins an open clan that has room and whose required trophies the player has.</summary>
		private static JsonObject join(Call call)
		{
			ClanState clan = known_clan(call);
			if (!can_join(clan, call.Account))
			{
				throw new CallError(GameServerHost.CODE_NOT_ALLOWED, string.Format("cannot join clan {0} ({1}, {2}/{3} members, {4} trophies required)", clan.Tag, clan.Type, clan.Members.Count, max_members(), clan.RequiredTrophies));
			}
			clan.Members.Add(call.Account.GcId);
			return new JsonObject() { ["clan"] = clan_json(clan, call.Account) };
		}

		/// <summary>Leaves the clan; the next member leads when the leader leaves, and an empty clan is gone.</summary>
		private static JsonObject leave(Call call)
		{
			ClanState clan = own_clan(call);
			clan.Members.Remove(call.Account.GcId);
			if (clan.Members.Count == 0)
			{
				GameData.State.Clans.Remove(clan);
			}
			return new JsonObject() { ["clan"] = null };
		}

		/// <summary>Clans by trophies as LeaderboardClan reads them; local ones of the given region only.</summary>
		public static JsonArray leaderboard(string location)
		{
			List<ClanState> ranked = GameData.State.Clans.Where(x => location == null || x.Location == location).OrderByDescending(score).ThenBy(x => x.Tag).Take(100).ToList();
			JsonArray clans = new JsonArray();
			for (int i = 0; i < ranked.Count; ++i)
			{
				clans.Add(new JsonObject() { ["rank"] = i + 1, ["clan_name"] = ranked[i].Name, ["clan_icon"] = ranked[i].Icon, ["member_count"] = ranked[i].Members.Count, ["clan_score"] = score(ranked[i]), ["clan_tag"] = ranked[i].Tag });
			}
			return clans;
		}
	}
}
