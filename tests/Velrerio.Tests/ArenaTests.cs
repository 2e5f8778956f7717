using System;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>
	/// The arena jobs from home's arena button: the arenas with their trophy starts and cards, a card's info, back; and
	/// moving up an arena by one won ranked battle. In its own collection, after the job tests, as a won battle's chest
	/// starts the chest tutorial.
	/// </summary>
	[Collection(COLLECTION)]
	public class ArenaTests
	{
		public const string COLLECTION = "Arena";

		const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		public ArenaTests()
		{
			GameFixture.start();
		}

		[Fact]
		public void arena_list_shows_starts_and_cards_a_card_opens_its_info_and_back_goes_home()
		{
			finish_home_tutorials();
			Program.run("click ScreenHome.on_arena_click");
			Assert.True(GameFixture.run_until(() => top() is ScreenArenas), "no arena screen: " + GameFixture.open_ui());
			ScreenArenas screen = (ScreenArenas)top();
			foreach (Arena arena in MonoBehaviourSingleton<ArenaManager>.Instance.Arenas)
			{
				WidgetArena row = row_of(screen, arena.ID);
				Assert.Equal(arena.TrophyRangeStart.ToString(), ((UILabel)field(row, "m_label_trophies")).text);
				Assert.Equal(arena.ArenaCards.Keys, row.GetComponentsInChildren<WidgetCardSlotArena>().Where(x => x.CardReference != null).Select(x => x.CardReference.BaseID));
				Assert.DoesNotContain(row.GetComponentsInChildren<WidgetCardSlotArena>(), x => x.CardReference == null);
			}
			WidgetCardSlotArena[] slots = screen.GetComponentsInChildren<WidgetCardSlotArena>();
			int index = Array.FindIndex(slots, x => x.CardReference != null && x.GetComponentInParent<WidgetArena>().ArenaID == Main.PlayerProfileManager.LocalProfile.ArenaID);
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;

			Program.run("tap WidgetCardSlotArena#" + (index + 1));
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupCardInfo>()), "no card info: " + GameFixture.open_ui());
			Assert.Equal(slots[index].CardReference.BaseID, popups.get<PopupCardInfo>().CardReference.BaseID);
			Program.run("key escape");
			Assert.True(GameFixture.run_until(() => !popups.is_active<PopupCardInfo>()), "card info still open");
			Program.run("key escape");
			Assert.True(GameFixture.run_until(() => top() is ScreenHome), "not home: " + GameFixture.open_ui());
		}

		/// <summary>
		/// Trophies set just under the next arena's start (the debug build's way); a ranked battle won through the start's
		/// drags and taps moves the player up on server and client, and the arena screen shows scrolling from the old arena
		/// to the new one; back leaves it once the tutorials the win starts are skipped.
		/// </summary>
		[Fact]
		public void one_won_ranked_battle_past_the_next_arenas_start_moves_up_and_shows_the_change()
		{
			finish_home_tutorials();
			int old_arena = Main.PlayerProfileManager.LocalProfile.ArenaID;
			Arena next = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.First(x => x.ID == old_arena + 1);
			int trophies = next.TrophyRangeStart - 10;
			PlayerResourceManager resources = MonoBehaviourSingleton<PlayerResourceManager>.Instance;
			// The bot plays at random: a lost battle is played again, three battles at most.
			string[] outcome = null;
			for (int i = 0; i < 3 && (outcome == null || !outcome.Contains("m_label_outcome_local: LABEL_WINNER")); i++)
			{
				skip_tutorial_shown();
				GameFixture.click(() => resources.add_amount(PlayerResourceType.Trophy, trophies - resources.get_amount(PlayerResourceType.Trophy), PlayerResourceSource.DebugMenu));
				Assert.True(GameFixture.run_until(() => (int)GameFixture.server_player()["Trophies"] == trophies), "trophies not set");

				BattlePlayer me = BattleTests.start_ranked_battle();
				while (BattleTests.wait_for_my_turn())
				{
					BattleTests.play_turn(me);
				}
				outcome = BattleTests.outro_outcome();
			}
			Assert.Equal(new[] { "m_label_outcome_local: LABEL_WINNER" }, outcome);

			Assert.True(GameFixture.run_until(() => top() is ScreenArenas, 20f), "no arena screen: " + GameFixture.open_ui());
			ScreenArenas screen = (ScreenArenas)top();
			Assert.True(GameFixture.run_until(() => (WidgetArena)field(screen, "m_scroll_target") == row_of(screen, next.ID)), "no scroll to the new arena");
			Assert.True(((GameObject)field(row_of(screen, next.ID), "m_display_active")).activeSelf, "new arena not marked");
			Assert.False(((GameObject)field(row_of(screen, old_arena), "m_display_active")).activeSelf, "old arena still marked");
			Assert.Equal(next.ID, Main.PlayerProfileManager.LocalProfile.ArenaID);
			JsonNode player = GameFixture.server_player();
			Assert.Equal(next.ID, (int)player["MaxArena"]);
			Assert.True((int)player["Trophies"] >= next.TrophyRangeStart, "trophies " + player["Trophies"]);

			skip_tutorial_shown();
			Program.run("key escape");
			Assert.True(GameFixture.run_until(() => top() is ScreenHome), "not home: " + GameFixture.open_ui());
		}

		/// <summary>
		/// The home tutorials after the tutorial battles, as a player does them: the display name given, the permissions and
		/// the unlocked battles confirmed; then the ten cards home's battle button asks for, awarded the debug build's way.
		/// </summary>
		static void finish_home_tutorials()
		{
			StartTests.skip_tutorial();
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			TutorialManager tutorials = MonoBehaviourSingleton<TutorialManager>.Instance;
			while (!tutorials.has_completed_tutorial<TutorialUnlockedMultiplayer>())
			{
				Assert.True(GameFixture.run_until(() => popups.is_active<PopupDisplayName>() || showing<TutorialPermissions>() || showing<TutorialUnlockedMultiplayer>()), "no home tutorial: " + GameFixture.open_ui());
				if (popups.is_active<PopupDisplayName>())
				{
					Program.run("type PopupDisplayName Arena Player");
					Program.run("click PopupDisplayName.on_ok_click");
					Assert.True(GameFixture.run_until(() => !popups.is_active<PopupDisplayName>()), "name popup still open");
				}
				else if (showing<TutorialPermissions>())
				{
					Program.run("click TutorialPermissions.on_confirm_click");
					Assert.True(GameFixture.run_until(() => !showing<TutorialPermissions>()), "permissions still shown");
				}
				else
				{
					Program.run("click TutorialUnlockedMultiplayer.on_confirm_click");
					Assert.True(GameFixture.run_until(() => !showing<TutorialUnlockedMultiplayer>()), "unlocked battles still shown");
				}
			}
			skip_tutorial_shown();
			CardTests.award_cards_for_battle();
		}

		/// <summary>Tutorials of other jobs that show (a won battle's chest starts the chest tutorial), skipped with the debug widget's skip button.</summary>
		static void skip_tutorial_shown()
		{
			TutorialManager tutorials = MonoBehaviourSingleton<TutorialManager>.Instance;
			while (GameFixture.run_until(() => tutorials.is_any_active(), 1f))
			{
				Program.run("click WidgetDebug.on_skip_click");
				Assert.True(GameFixture.run_until(() => !tutorials.is_any_active()), "tutorial not skipped: " + GameFixture.open_ui());
			}
		}

		static bool showing<T>() where T : UIBase
		{
			return UnityEngine.Object.FindObjectsOfType<T>().Any(x => x.IsShowing);
		}

		static ScreenBase top()
		{
			return MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen();
		}

		static WidgetArena row_of(ScreenArenas screen, int arena_id)
		{
			return screen.GetComponentsInChildren<WidgetArena>().Single(x => x.ArenaID == arena_id);
		}

		static object field(object target, string name)
		{
			return target.GetType().GetField(name, FIELDS).GetValue(target);
		}
	}
}
