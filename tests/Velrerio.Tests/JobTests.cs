using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Velrerio.Tests
{
	/// <summary>
	/// One test a meta-game job: what the player's button handler calls, run until the server's answer is
	/// processed, then the game's state against the server stand-in's.
	/// </summary>
	[Collection(GameCollection.NAME)]
	public class JobTests
	{
		[Fact]
		public void completed_achievement_is_claimed_for_its_reward()
		{
			AchievementGroup group = Main.AchievementManager.AchievementGroups.First(x => x.IsTierClaimable);
			int tier = group.TierCurrent;
			int gems = GameFixture.gems();

			GameFixture.click(group.claim);

			Assert.True(GameFixture.run_until(() => group.TierCurrent == tier + 1), "achievement not claimed");
			JsonNode player = GameFixture.server_player();
			Assert.True((bool)player["Achievements"][group.Tiers[tier].Identifier]["Claimed"]);
			Assert.True(GameFixture.gems() > gems, "no reward");
			Assert.Equal((int)player["Gems"], GameFixture.gems());
		}

		[Fact]
		public void display_name_change_reaches_the_profile()
		{
			bool? success = null;
			System.Action<bool> on_set = x => success = x;
			Main.PlayerProfileManager.on_display_name_set_event += on_set;
			try
			{
				GameFixture.click(() => Main.PlayerProfileManager.set_display_name("Velrerio Tester"));
				Assert.True(GameFixture.run_until(() => success.HasValue), "no answer");
			}
			finally
			{
				Main.PlayerProfileManager.on_display_name_set_event -= on_set;
			}

			Assert.True(success.Value);
			Assert.Equal("Velrerio Tester", Main.PlayerProfileManager.LocalProfile.PlayerName);
			Assert.Equal("Velrerio Tester", (string)GameFixture.server_account()["PlayerName"]);
		}

		[Fact]
		public void leaderboards_list_the_player_and_clan_search_answers()
		{
			LeaderboardManager leaderboards = MonoBehaviourSingleton<LeaderboardManager>.Instance;
			ClanManager clans = MonoBehaviourSingleton<ClanManager>.Instance;

			GameFixture.click(() =>
			{
				leaderboards.refresh_data();
				clans.load_clan_locations();
				clans.search_clan("Velrerio");
			});

			Assert.True(GameFixture.run_until(() => leaderboards.GlobalPlayers != null && clans.ClansSearched != null && clans.IsClanRegionDataLoaded), "no answer");
			JsonNode account = GameFixture.server_account();
			LeaderboardPlayer me = leaderboards.GlobalPlayers.Single(x => x.PlayerTag == (string)account["PlayerTag"]);
			Assert.Equal((int)account["Player"]["Trophies"], me.TrophyCount);
			Assert.Equal(MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.Trophy), me.TrophyCount);
			Assert.Empty(clans.ClansSearched);
			Assert.NotEmpty(clans.ClanRegions);
		}
	
		[Fact]
		public void video_ad_without_fill_shows_not_ready_and_pays_nothing()
		{
			TapjoyUnity.TJPlacement.StandInFill = false;
			PopupVideoIncent popup = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupVideoIncent>();
			int gems = GameFixture.gems();
			PopupBase shown = null;
			System.Action<PopupBase> on_show = x => shown = x is PopupVideoNotReady ? x : shown;
			PopupBase.on_popup_show_event += on_show;
			try
			{
				GameFixture.click(popup.on_watch_click);
				Assert.True(GameFixture.run_until(() => shown != null), "no not-ready popup");
			}
			finally
			{
				PopupBase.on_popup_show_event -= on_show;
				TapjoyUnity.TJPlacement.StandInFill = true;
			}

			Assert.False(PopupVideoIncent.Pending, "video paid");
			Assert.False(AdSystem.IsBusy);
			Assert.Equal(gems, GameFixture.gems());
		}
	}
}
