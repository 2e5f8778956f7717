using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using GameServer;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>Clans as a player reaches them from the debug menu: search, join, leave, create, the clan board.</summary>
	[Collection(GameCollection.NAME)]
	public class ClanTests
	{
		[Fact]
		public void clan_is_found_joined_left_and_created()
		{
			ClanManager clans = MonoBehaviourSingleton<ClanManager>.Instance;
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			string suffix = Guid.NewGuid().ToString("N").Substring(0, 6);

			// A new player names itself first (home asks a moment after it shows), then reaches the clans'
			// unlock level through the debug menu's XP (100 lands on level 3 from below).
			GameFixture.run_until(() => false, 2f);
			if (popups.is_active<PopupDisplayName>())
			{
				Program.run("type PopupDisplayName Clan Tester");
				Program.run("click PopupDisplayName.on_ok_click");
				Assert.True(GameFixture.run_until(() => !popups.is_active<PopupDisplayName>()), "name popup still open");
				GameFixture.run_until(() => false, 3f);
			}
			if (clans.IsLocked)
			{
				debug_menu("Resources...", "XP...", "Add...", "+100");
				Assert.True(GameFixture.run_until(() => !clans.IsLocked), "clans still locked");
				// The level-up screen shows unless another screen lies over home.
				if (GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenPlayerUpgrading && !screens.IsTransitioning, 3f))
				{
					Program.run("click ScreenPlayerUpgrading.on_close_button_click");
					Assert.True(GameFixture.run_until(() => !(screens.debug_get_top_screen() is ScreenPlayerUpgrading) && !screens.IsTransitioning), "level-up screen still open");
				}
			}

			// A second player, made through the server's own account calls, founds an open clan.
			string token = (string)server("account/create", new JsonObject() { ["username"] = "founder" + suffix })["session_token"];
			string founded = "Founders " + suffix;
			string tag = (string)server("clans/management/create_clan", new JsonObject() { ["session_token"] = token, ["name"] = founded, ["description"] = "", ["icon"] = "IconClan02", ["type"] = "Open", ["required_trophies"] = "0", ["location"] = "FR" })["clan"]["clan_tag"];

			// The player searches by a phrase, opens the clan's info and joins.
			debug_menu("Clans...", "Show Screen");
			Assert.True(GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenClans && clans.IsClanRegionDataLoaded && !screens.IsTransitioning), "no clans screen");
			Program.run("type ScreenClans.m_input_clan_search_phrase founders " + suffix);
			Program.run("click ScreenClans.on_search_click");
			Assert.True(GameFixture.run_until(() => clans.ClansSearched != null && clans.ClansSearched.Length == 1 && UnityEngine.Object.FindObjectOfType<WidgetScrollableClan>() != null), "clan not found");
			Program.run("tap WidgetScrollableClan");
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupClanInfo>()), "no clan info");
			Program.run("tap PopupClanInfo.m_button_join");
			Assert.True(GameFixture.run_until(() => members(tag).Count == 2), "not joined");
			Clan joined = clans.ClansSearched[0];
			GameFixture.click(() => joined.get_profile_data());
			Assert.True(GameFixture.run_until(() => joined.ClanMembers != null && joined.ClanMembers.Length == 2), "no member list");
			Assert.Contains(GameFixture.server_account()["PlayerName"].ToString(), joined.ClanMembers.Select(x => x.PlayerDisplayName));

			// It leaves through the debug menu.
			debug_menu("Clans...", "Leave Clan");
			Assert.True(GameFixture.run_until(() => members(tag).Count == 1), "not left");

			// It creates its own clan: an empty name is refused, then a typed name with a picked emblem and region.
			Program.run("click ScreenClans.on_create_click");
			Assert.True(GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenClansCreate && !screens.IsTransitioning), "no create screen");
			Program.run("click ScreenClansCreate.on_create_click");
			Assert.True(GameFixture.run_until_failed(RESTfulActionType.ClansManagementCreateClan), "empty name not refused");
			Assert.Equal(RESTfulServerCallBase.ErrorCode.INVALID_DATA, RESTfulServerCallManager.FailedCallList.Last(x => x.ActionType == RESTfulActionType.ClansManagementCreateClan).ResponseErrorCode);
			string name = "My Clan " + suffix;
			Program.run("type ScreenClansCreate.m_input_clan_name " + name);
			Program.run("click ScreenClansCreate.on_clan_emblem_browse_click");
			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectsOfType<WidgetScrollableClanEmblem>().Length == 3), "no emblems");
			Program.run("tap WidgetScrollableClanEmblem#2");
			Program.run("click WidgetClanSettingRegion.on_clan_region_browse_click");
			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<WidgetScrollableClanRegion>() != null), "no regions");
			Program.run("tap \"United Kingdom\"");
			Program.run("click ScreenClansCreate.on_create_click");
			Assert.True(GameFixture.run_until(() => clans.HasClan && clans.CurrentClan.ClanName == name), "clan not created");
			JsonNode created = state()["Clans"].AsArray().Single(x => (string)x["Name"] == name);
			Assert.Equal("IconClan01", (string)created["Icon"]);
			Assert.Equal("GB", (string)created["Location"]);
			Program.run("click ScreenClansCreate.on_clans_click");
			Assert.True(GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenClans && !screens.IsTransitioning), "no clans screen");
			Assert.True(((GameObject)typeof(ScreenClans).GetField("m_parent_clans_unlocked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(screens.debug_get_top_screen())).activeSelf, "clan panel not shown");

			// The global clan board lists it (the screen keeps the board it showed last); back to the clans screen.
			ListTests.open<ScreenLeaderboards>(5);
			Program.run("click ScreenLeaderboards.on_global_click");
			Program.run("click ScreenLeaderboards.on_clans_click");
			Assert.True(GameFixture.run_until(() => Program.active(typeof(WidgetScrollableLeaderboardClan)).Any(x => ListTests.labels(x).Contains(name))), "clan not on the board");
			debug_menu("Clans...", "Show Screen");
			Assert.True(GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenClans && !screens.IsTransitioning), "no clans screen");

			// Leaves again; a phrase no clan holds lists none; back home.
			debug_menu("Clans...", "Leave Clan");
			Assert.True(GameFixture.run_until(() => !state()["Clans"].AsArray().Any(x => (string)x["Name"] == name)), "not left");
			Program.run("type ScreenClans.m_input_clan_search_phrase no such clan " + suffix);
			Program.run("click ScreenClans.on_search_click");
			Assert.True(GameFixture.run_until(() => clans.ClansSearched.Length == 0), "search not emptied");
			GameFixture.click(() =>
			{
				screens.debug_get_top_screen().dismiss();
				screens.get<ScreenHome>().show();
			});
			// The level-up screen, if it waited for home, is closed too.
			if (GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenPlayerUpgrading && !screens.IsTransitioning, 2f))
			{
				Program.run("click ScreenPlayerUpgrading.on_close_button_click");
			}
			Assert.True(GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenHome && !screens.IsTransitioning), "not home: " + screens.debug_get_top_screen());
		}

		/// <summary>Opens the debug menu (it reopens on its last page) and taps the items.</summary>
		static void debug_menu(params string[] items)
		{
			Program.run("click WidgetDebug.on_debug_click");
			GameFixture.run_until(() => false, 1f);
			for (int i = 0; i < 5 && !shown(items[0]) && shown("...Go Back"); i++)
			{
				Program.run("tap \"...Go Back\"");
				GameFixture.run_until(() => false, 1f);
			}
			foreach (string item in items)
			{
				Program.run("tap \"" + item + "\"");
				GameFixture.run_until(() => false, 1f);
			}
		}

		static bool shown(string label)
		{
			return UnityEngine.Object.FindObjectsOfType<UILabel>().Any(x => x.text == label);
		}

		/// <summary>The server stand-in's saved state (after every call).</summary>
		static JsonNode state()
		{
			return JsonNode.Parse(File.ReadAllText(Path.Combine(GameFixture.start(), "GameServer", "gameserver-state.json")));
		}

		static JsonNode server(string action, JsonObject data)
		{
			data["action"] = action;
			JsonNode answer = JsonNode.Parse(GameServerHost.Handle("/1/pvp.php", new JsonObject() { ["data"] = data }.ToJsonString()));
			Assert.True(answer["success"] != null, action + ": " + answer["errorstr"]);
			return answer["data"];
		}

		static JsonArray members(string tag)
		{
			return state()["Clans"].AsArray().Single(x => (string)x["Tag"] == tag)["Members"].AsArray();
		}
	}
}
