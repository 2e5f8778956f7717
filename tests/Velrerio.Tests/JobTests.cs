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
	
		[Fact]
		public void shop_card_is_bought_with_soft_currency()
		{
			ProductCard offer = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_card().FirstOrDefault(x => x.Price.Amount <= GameFixture.soft());
			Assert.True(offer != null, "the shop offers no affordable card (ProductManager lists no card products)");
			string card_id = offer.CardDefinition.BaseID;
			int count = Main.CardManager.Inventory.ContainsKey(card_id) ? Main.CardManager.Inventory[card_id].Count : 0;
			int soft = GameFixture.soft();

			GameFixture.click(() => offer.purchase(ProductSource.Shop));

			Assert.True(GameFixture.run_until(() => Main.CardManager.Inventory.ContainsKey(card_id) && Main.CardManager.Inventory[card_id].Count > count), "card not bought");
			JsonNode player = GameFixture.server_player();
			Assert.Equal(soft - offer.Price.Amount, GameFixture.soft());
			Assert.Equal((int)player["Soft"], GameFixture.soft());
			Assert.Equal((int)player["Cards"][card_id]["Amount"], Main.CardManager.Inventory[card_id].Count);
		}

		[Fact]
		public void unpaid_in_app_purchase_fails_and_grants_nothing()
		{
			ProductIAPCurrencyPremium offer = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_iap_currency_premium().FirstOrDefault();
			Assert.True(offer != null, "the shop offers no in-app purchase (ProductManager lists no IAP products)");
			string failure = null;
			System.Action<string> on_failed = x => failure = x;
			IAPHelper.on_purchase_failed_event += on_failed;
			int gems = GameFixture.gems();
			try
			{
				GameFixture.click(() => offer.purchase(ProductSource.Shop));
				Assert.True(GameFixture.run_until(() => failure != null), "purchase did not fail");
			}
			finally
			{
				IAPHelper.on_purchase_failed_event -= on_failed;
			}

			GameFixture.run_until(() => false, 1f);
			Assert.False(IAPHelper.PurchaseInProgress);
			Assert.Equal(gems, GameFixture.gems());
			Assert.Equal(gems, (int)GameFixture.server_player()["Gems"]);
		}

		/// <summary>NotificationsManager hands its Notification children to the device when the game goes to the background.</summary>
		[Fact]
		public void pause_schedules_the_local_notifications()
		{
			EngineLoop.SetApplicationPaused(true);
			try
			{
				Assert.NotEmpty(AndroidNotificationManager.ScheduledNotifications);
			}
			finally
			{
				EngineLoop.SetApplicationPaused(false);
			}
			Assert.Empty(AndroidNotificationManager.ScheduledNotifications);
		}
	}
}
