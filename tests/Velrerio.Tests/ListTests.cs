/*
 * Works the achievements, leaderboards and activity log screens through the start's text commands.
 * After each action it checks the client's state and the server's JSON for the player. open takes
 * a new player past the name, permissions and multiplayer-unlock overlays before it taps the
 * bottom bar. home returns to ScreenHome, and each test ends by calling it. index_of turns a
 * widget into the `Class#N` target that the commands use. labels reads the UILabel texts under a
 * component for the assertions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>The list screens as a user works them: the bottom bar, then taps on their rows (the start's commands).</summary>
	[Collection(GameCollection.NAME)]
	public class ListTests
	{
		[Fact]
		public void achievement_row_claims_a_completed_tier_for_its_gems_and_xp()
		{
			ScreenAchievements screen = open<ScreenAchievements>(4);
			UIScrollableBase list = screen.GetComponent<UIScrollableBase>();
			// The list fills in over frames, so rows are read only once there is one widget per
			// achievement group.
			Assert.True(GameFixture.run_until(() => list.Widgets.Length == Main.AchievementManager.AchievementGroups.Count), "no row per achievement group");

			// First throws when no group has a claimable tier, so the account must have at least
			// one tier ready.
			WidgetScrollableAchievement row = list.Widgets.Cast<WidgetScrollableAchievement>().First(x => ((WidgetScrollableAchievement.WidgetData)x.Data).AchievementGroup.IsTierClaimable);
			AchievementGroup group = ((WidgetScrollableAchievement.WidgetData)row.Data).AchievementGroup;
			int tier = group.TierCurrent;
			// Expected totals come from before the tap: the current amount plus the next tier's
			// rewards. For example, 100 gems and a tier paying 20 gives 120.
			int gems = GameFixture.gems() + GameHelperVelrerio.total_change_amount(group.NextRewards, PlayerResourceType.CurrencyPremium);
			int xp = xp_amount() + GameHelperVelrerio.total_change_amount(group.NextRewards, PlayerResourceType.XP);

			// index_of gives the row's 1-based place, forming a target such as
			// "WidgetScrollableAchievement#3.m_button_claim".
			Program.run("tap WidgetScrollableAchievement#" + index_of(row) + ".m_button_claim");

			Assert.True(GameFixture.run_until(() => group.TierCurrent == tier + 1 && GameFixture.gems() == gems), "tier not claimed for its gems");
			JsonNode player = GameFixture.server_player();
			// tier was read before the claim, so it indexes the tier just claimed; that tier's
			// Identifier keys the server's achievement entry.
			Assert.True((bool)player["Achievements"][group.Tiers[tier].Identifier]["Claimed"]);
			Assert.Equal(gems, (int)player["Gems"]);
			Assert.Equal(xp, (int)player["Xp"]);
			Assert.Equal(xp, xp_amount());
			home();
		}

		[Fact]
		public void leaderboard_rows_rank_both_players_and_open_the_others_profile_to_copy_its_deck()
		{
			// A second player, made by the server's own account call.
			JsonNode rival = JsonNode.Parse(GameServer.GameServerHost.Handle("/", "{\"data\": {\"action\": \"account/create\", \"username\": \"rival-" + Guid.NewGuid().ToString("N") + "\"}}"));
			string rival_name = (string)rival["data"]["player_name"];
			// Parent is the array of all accounts; the rival's entry is found by the gc_id in the
			// create response.
			JsonNode rival_account = GameFixture.server_account().Parent.AsArray().First(x => (string)x["GcId"] == (string)rival["data"]["gc_id"]);
			string rival_tag = (string)rival_account["PlayerTag"];
			LeaderboardManager boards = MonoBehaviourSingleton<LeaderboardManager>.Instance;

			ScreenLeaderboards screen = open<ScreenLeaderboards>(5);
			Assert.True(GameFixture.run_until(() => labels(screen).Contains(rival_name)), "the new player is not listed");
			Assert.Contains(Main.PlayerProfileManager.LocalProfile.PlayerName, labels(screen));
			// Sorting the global trophy counts in descending order must give the same sequence,
			// which means the board is already in that order.
			Assert.Equal(boards.GlobalPlayers.Select(x => x.TrophyCount).OrderByDescending(x => x), boards.GlobalPlayers.Select(x => x.TrophyCount));

			Program.run("tap ScreenLeaderboards.m_button_local");
			string country = (string)GameFixture.server_account()["Country"];
			// This covers every account in the local player's country, the player included. The
			// local board must hold exactly that many.
			IEnumerable<string> compatriots = GameFixture.server_account().Parent.AsArray().Where(x => (string)x["Country"] == country).Select(x => (string)x["PlayerName"]);
			Assert.True(GameFixture.run_until(() => boards.LocalPlayers.Length == compatriots.Count()), "the local board is not the player's country");
			Assert.Contains(rival_name, labels(screen));

			// Quoted text taps the label that shows it, here the rival's row.
			Program.run("tap \"" + rival_name + "\"");
			PopupPlayerProfile profile = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>();
			Assert.True(GameFixture.run_until(() => profile.IsShowing && labels(profile).Contains(rival_name)), "no profile of the other player");
			Assert.Contains("#" + rival_tag, labels(profile));

			// The player's second deck differs from the other's, then takes it through the second target button.
			Deck deck = Main.DeckManager.Decks[1];
			// Reverses the second deck's card order and saves it through the deck's own save
			// before it is overwritten.
			deck.Cards.Reverse();
			GameFixture.click(deck.save);
			Program.run("tap PopupPlayerProfile.m_button_copy_deck");
			// Target button [1] matches Decks[1], the deck compared below.
			Program.run("tap PopupPlayerProfile.m_buttons_copy_deck_target[1]");

			// The rival's active deck is read from the account snapshot taken at creation.
			JsonNode rival_deck = rival_account["Player"]["Decks"][(int)rival_account["Player"]["ActiveDeck"]];
			Assert.True(GameFixture.run_until(() => GameFixture.server_player()["Decks"][1].ToJsonString() == rival_deck.ToJsonString()), "deck not copied");
			// The server stores a deck as an array of card ids, which is compared in order with
			// the client deck's BaseIDs.
			Assert.Equal(rival_deck.AsArray().Select(x => (string)x), deck.Cards.Select(x => x.BaseID));
			home();
		}

		[Fact]
		public void activity_log_lists_a_finished_battle()
		{
			home();
			Program.run("click ScreenHome.on_training_click");
			Program.run("click ScreenTrainingMatches.on_practice_battle_click");
			// The surrender buttons are clicked only once the battle is idle on the local player's
			// turn and its screen exists, with up to 30 seconds allowed.
			Assert.True(GameFixture.run_until(() => Main.BattleManager.Battle != null && Main.BattleManager.Battle.BattleState == BattleState.TurnIdle && Main.BattleManager.Battle.IsLocalPlayerTurn && UnityEngine.Object.FindObjectOfType<ScreenBattle>() != null, 30f), "no battle");
			Program.run("click ScreenBattle.on_surrender_click");
			Program.run("click PopupSurrender.on_surrender_click");
			Assert.True(GameFixture.run_until(() => !Main.BattleManager.IsInBattle, 20f), "battle not over");
			home();
			// History is counted after the battle has ended, so it includes the battle just
			// surrendered, and the log must show that many rows.
			int battles = GameFixture.server_player()["History"].AsArray().Count;

			Program.run("click HUDBottom.on_activity_log_click");
			ScreenActivityLog log = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenActivityLog>();
			Assert.True(GameFixture.run_until(() => log.GetComponentsInChildren<WidgetScrollableBattle>().Length == battles), "no row per finished battle");
			// The first row is taken as the newest, so it is the surrendered battle and must read
			// as a defeat.
			WidgetScrollableBattle newest = log.GetComponentsInChildren<WidgetScrollableBattle>()[0];
			Assert.Contains("LABEL_DEFEAT", labels(newest));
			Assert.Contains(Main.PlayerProfileManager.LocalProfile.PlayerName, labels(newest));
			home();
		}

		/// <summary>
		/// The new player's overlays, confirmed as the player does: the display name, the permissions, then the
		/// multiplayer unlock that opens the shop, achievements and leaderboards.
		/// </summary>
		internal static void unlock_multiplayer()
		{
			// Each poll both acts and tests. It confirms whichever overlays are up, in any order,
			// until the condition below holds or 20 seconds pass.
			GameFixture.run_until(() =>
			{
				if (MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupDisplayName>())
				{
					Program.run("type PopupDisplayName Velrerio Lists");
					Program.run("click PopupDisplayName.on_ok_click");
				}
				if (UnityEngine.Object.FindObjectOfType<TutorialPermissions>() != null)
				{
					Program.run("click TutorialPermissions.on_confirm_click");
				}
				if (UnityEngine.Object.FindObjectOfType<TutorialUnlockedMultiplayer>() != null)
				{
					Program.run("click TutorialUnlockedMultiplayer.on_confirm_click");
				}
				return !ScreenShop.IsLocked && !MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active();
			}, 20f);
			// The result of run_until is not checked above; this assert reports the failure.
			Assert.False(ScreenShop.IsLocked, "multiplayer content still locked");
		}

		/// <summary>The bottom bar's button to the screen, from home, once the player has it unlocked.</summary>
		internal static T open<T>(int button) where T : ScreenBase
		{
			home();
			unlock_multiplayer();
			// Waits for at least `button` navigation widgets so that WidgetNavigation#button
			// exists when tapped.
			GameFixture.run_until(() => MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>() && UnityEngine.Object.FindObjectsOfType<WidgetNavigation>().Length >= button);
			Program.run("tap WidgetNavigation#" + button);
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			// state() appended to the message shows what was on top instead.
			Assert.True(GameFixture.run_until(() => screens.debug_get_top_screen() is T && !screens.IsTransitioning), typeof(T).Name + " not shown: " + state());
			return (T)screens.debug_get_top_screen();
		}

		/// <summary>Back to the home screen, popups closed: the bottom bar's home button where the bar shows, else the device's back key.</summary>
		internal static void home()
		{
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			// Every popup is closed before stepping back through the screens.
			GameFixture.click(() => MonoBehaviourSingleton<PopupManager>.Instance.dismiss_all());
			GameFixture.run_until(() =>
			{
				// During a transition, or once on home, nothing is tapped. The poll succeeds only
				// when home is reached and no transition is running.
				if (screens.IsTransitioning || screens.debug_get_top_screen() is ScreenHome)
				{
					return !screens.IsTransitioning;
				}
				ScreenBase top = screens.debug_get_top_screen();
				// WidgetNavigation#3 is the bar's home button, and escape is the back key for
				// screens without the bar.
				Program.run(MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>() ? "tap WidgetNavigation#3" : "key escape");
				// This catches the case where the back key left the same screen on top, with no
				// transition and no bar.
				if (top != null && top == screens.debug_get_top_screen() && !screens.IsTransitioning && !MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>())
				{
					// Screens whose back steps through their art's animator states (chest opening, card upgrading): closed as their last tap does.
					GameFixture.click(top.dismiss);
				}
				// Returning false keeps polling, so the next poll sees the result of this step;
				// the whole walk is limited to 15 seconds.
				return false;
			}, 15f);
			Assert.True(screens.debug_get_top_screen() is ScreenHome, "not home: " + state());
		}

		/// <summary>The N of a `Class#N` target: the place of the component among the active ones of its class, in hierarchy order.</summary>
		internal static int index_of(Component component)
		{
			// IndexOf is 0-based, so +1 gives the 1-based N; a component not among the active ones
			// gives -1 + 1 = 0.
			return Program.active(component.GetType()).ToList().IndexOf(component) + 1;
		}

		/// <summary>What shows: the top screen, the bottom bar, popups and tutorials.</summary>
		static string state()
		{
			return MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen() + ", bottom bar " + MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>()
				+ ", " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<UIBase>().Where(x => x is PopupBase || x is TutorialBase).Select(x => x.GetType().Name));
		}

		internal static List<string> labels(Component ui)
		{
			// GetComponentsInChildren without includeInactive reads only active labels.
			return ui.GetComponentsInChildren<UILabel>().Select(x => x.text).ToList();
		}

		static int xp_amount()
		{
			// This is the client's XP, compared with the server's Xp after a claim.
			return MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(PlayerResourceType.XP);
		}
	}
}
