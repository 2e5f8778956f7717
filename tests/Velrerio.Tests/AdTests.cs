/*
 * Drives the running game as a player would. Each test opens a popup or screen, sends click
 * commands through Program.run and waits on GameFixture.run_until, then compares the client's gems
 * or VIP time with the server's player and account data. Video rewards are counted by a handler
 * added to the static AdSystem.OnRewardGrantedEvent for the length of one video. The sign-in test
 * steers the social stub's sign-in through environment variables and clears each one before it
 * ends. The class shares GameCollection.NAME with other tests, so these tests share one game and
 * most of them return home at the end.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>Parts that the network plugins start: video rewards, VIP, Google Play sign-in (the start's commands).</summary>
	[Collection(GameCollection.NAME)]
	public class AdTests
	{
		[Fact]
		public void video_incent_plays_the_blank_ad_and_pays_its_gems()
		{
			ListTests.home();
			ListTests.unlock_multiplayer();
			// Waits until the client's gems match the server's, so that the baseline read on the
			// next line is not taken in the middle of a sync. The result of the wait is not
			// asserted.
			GameFixture.run_until(() => GameFixture.gems() == (int)GameFixture.server_player()["Gems"]);
			int gems = GameFixture.gems();
			PopupVideoIncent popup = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupVideoIncent>();
			// The offer is 3 premium currency, so the gem check below expects the baseline plus 3.
			GameFixture.click(() => popup.show(new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, 3)));
			Assert.True(GameFixture.run_until(() => popup.IsShowing), "incent not offered");

			int rewards = 0;
			// Counts grants so the next wait can tell when the video's reward has arrived. The
			// handler is removed again below, because the event is static and would otherwise
			// outlive this test.
			AdSystem.RewardEventHandler counter = (ref RewardInfo info) => rewards++;
			AdSystem.OnRewardGrantedEvent += counter;
			Program.run("click PopupVideoIncent.on_watch_click");
			// Needs both conditions: the reward was granted once, and the popup is still up to
			// show its success view, which is what the claim click acts on.
			Assert.True(GameFixture.run_until(() => rewards == 1 && popup.IsShowing), "no success view after the video");
			AdSystem.OnRewardGrantedEvent -= counter;
			Program.run("click PopupVideoIncent.on_claim_click");

			// For example, a baseline of 100 gems must reach 103, and the top bar must show
			// premium currency.
			Assert.True(GameFixture.run_until(() => GameFixture.gems() == gems + 3 && GameFixture.top_bar_shows(PlayerResourceType.CurrencyPremium)), "video reward not paid or not counted on the top bar");
			// No call in the client tells the server of a video's reward: the server keeps its gems.
			Assert.Equal(gems, (int)GameFixture.server_player()["Gems"]);
			ListTests.home();
		}

		[Fact]
		public void offer_wall_closed_without_a_reward_lets_the_pending_rewards_popup_show()
		{
			ListTests.open<ScreenShop>(1);
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			int gems = GameFixture.gems();
			Program.run("click ScreenShop.on_offer_wall_click");
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupCurrencyPremiumRewards>()), "no popup after the offer wall");
			Program.run("click PopupCurrencyPremiumRewards.on_collect_click");
			Assert.True(GameFixture.run_until(() => !popups.is_any_active(false)), "rewards popup not closed");
			// Closing the offer wall with no reward must leave gems unchanged on both the client
			// and the server.
			Assert.Equal(gems, GameFixture.gems());
			Assert.Equal(gems, (int)GameFixture.server_player()["Gems"]);
			ListTests.home();
		}

		[Fact]
		public void vip_screen_lists_the_data_levels_and_a_vip_video_grants_vip_time()
		{
			ListTests.home();
			VIPManager vip = MonoBehaviourSingleton<VIPManager>.Instance;
			Assert.Equal(6, vip.MaxLevel);
			PopupVideoVIP popup = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupVideoVIP>();
			// Offers 24 hours of VIP time as an ad-video reward.
			GameFixture.click(() => popup.show(new Reward(PlayerResourceType.VIPTime, 24, PlayerResourceSource.AdVideo)));
			Assert.True(GameFixture.run_until(() => popup.IsShowing), "VIP video not offered");

			int rewards = 0;
			AdSystem.RewardEventHandler counter = (ref RewardInfo info) => rewards++;
			AdSystem.OnRewardGrantedEvent += counter;
			Program.run("click PopupVideoVIP.on_watch_click");
			Assert.True(GameFixture.run_until(() => rewards == 1 && popup.IsShowing), "no success view after the video");
			AdSystem.OnRewardGrantedEvent -= counter;
			Program.run("click PopupVideoVIP.on_claim_click");

			// 23 * 3600 = 82800 seconds, which is under the 86400 granted. The lower bound leaves
			// room for time that runs out before the check.
			Assert.True(GameFixture.run_until(() => vip.SecondsRemaining > 23 * 3600), "no VIP time granted");
			ScreenVIP screen = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenVIP>();
			UIScrollableBase list = screen.GetComponent<UIScrollableBase>();
			// One row per level from the current one to MaxLevel, counting level 0 as 1. For
			// example, levels 0 or 1 give 6 + 1 - 1 = 6 rows, and level 3 gives 6 + 1 - 3 = 4.
			Assert.True(GameFixture.run_until(() => screen.IsShowing && list.Widgets.Length == vip.MaxLevel + 1 - Mathf.Max(1, vip.Level)), "no row per VIP level");
			Program.run("click ScreenVIP.on_dismiss_click");
			Assert.True(GameFixture.run_until(() => MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen() is ScreenHome && !screen.IsShowing), "VIP screen's close did not go back home");
		}

		[Fact]
		public void game_social_signs_in_links_the_player_and_signs_out()
		{
			ListTests.home();
			GCGooglePlayGamesManager gpgs = GCGooglePlayGamesManager.Instance;
			// The rest of the test needs a signed-out start, so a sign-in left over from earlier
			// play is undone through the social popup first.
			if (gpgs.IsLoggedIn)
			{
				Program.run("click ScreenHome.on_game_social_click");
				Program.run("click PopupGameSocial.on_sign_out_click");
				Assert.True(GameFixture.run_until(() => MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupGooglePlaySignOut>()), "no sign-out popup");
				Program.run("click PopupGooglePlaySignOut.on_sign_out_click");
			}
			Assert.False(gpgs.IsLoggedIn, "not signed out");
			GameFixture.run_until(() => !MonoBehaviourSingleton<PopupManager>.Instance.is_any_active(false));

			// The social stub reads this when Authenticate is called and answers on the next
			// frame, so the refusal reaches the game one frame later as a failed sign-in.
			Environment.SetEnvironmentVariable("VELRERIO_GPGS_REFUSE", "1");
			Program.run("click ScreenHome.on_game_social_click");
			PopupGenericMessage message = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>();
			Assert.True(GameFixture.run_until(() => message.IsShowing), "no error on a refused sign-in");
			Assert.Contains("ERROR_GOOGLE_PLAY_CANNOT_LOGIN", ListTests.labels(message));
			// Cleared so that the sign-in further down succeeds.
			Environment.SetEnvironmentVariable("VELRERIO_GPGS_REFUSE", null);
			GameFixture.click(() => MonoBehaviourSingleton<PopupManager>.Instance.dismiss_all());
			GameFixture.run_until(() => !MonoBehaviourSingleton<PopupManager>.Instance.is_any_active(false));

			// A new id on each run, which the signed-in local user reports in place of the
			// device-derived one. That lets the server link be matched exactly.
			string id = "g" + Guid.NewGuid().ToString("N");
			Environment.SetEnvironmentVariable("VELRERIO_GPGS_ID", id);
			Program.run("click ScreenHome.on_game_social_click");
			Assert.True(GameFixture.run_until(() => MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupGameSocial>()), "signed in without the social popup");
			Assert.True(GameFixture.run_until(() => (string)GameFixture.server_account()["ServiceIds"]["gpgs_id"] == id), "player not linked on the server");
			Environment.SetEnvironmentVariable("VELRERIO_GPGS_ID", null);
			ListTests.home();
		}
	}
}
