using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>A ranked battle's emotes, mulligan, turn timer and rejoin against the server stand-in's bot; each surrenders and ends on home.</summary>
	[Collection("Battle")]
	public class RankedTests
	{
		public RankedTests()
		{
			GameFixture.start();
		}

		/// <summary>Home's battle button; runs until the mulligan has shown its cards.</summary>
		static WidgetMulligan find_match()
		{
			StartTests.skip_tutorial();
			CardTests.award_cards_for_battle();
			Program.run("click ScreenHome.on_find_match_click");
			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<WidgetMulligan>() != null, 30f), "no mulligan: " + BattleTests.battle()?.BattleState + " " + GameFixture.open_ui() + " (ranked chest slots full " + MonoBehaviourSingleton<ChestManager>.Instance.IsRankedChestSlotsFull + ", matchmaking " + Main.BattleManager.IsMatchMaking + ")");
			// Its show tween ends in on_show_complete_receiver, from when the cards take taps.
			Program.run("wait 1");
			return UnityEngine.Object.FindObjectOfType<WidgetMulligan>();
		}

		/// <summary>The mulligan kept whole; runs until the player's first turn.</summary>
		static void start_ranked_battle()
		{
			find_match();
			Program.run("click WidgetMulligan.on_confirm_clicked");
			Assert.True(GameFixture.run_until(BattleTests.my_turn, 30f), "no battle turn: " + BattleTests.battle()?.BattleState);
		}

		/// <summary>The battle screen's surrender and its popup; runs until the outro, whose home button goes home.</summary>
		static void surrender()
		{
			Program.run("click ScreenBattle.on_surrender_click");
			Program.run("click PopupSurrender.on_surrender_click");
			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<ScreenBattleOutro>() != null, 20f), "no battle outro");
			Program.run("wait 2");
			Program.run("click ScreenBattleOutro.on_home_click");
			Assert.True(GameFixture.run_until(() => MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen() is ScreenHome), "not home: " + GameFixture.open_ui());
		}

		/// <summary>Two cards chosen by taps are sent with the confirm button; the server's hand_mulligan_complete names them.</summary>
		[Fact]
		public void mulligan_redraws_two_chosen_cards()
		{
			WidgetMulligan mulligan = find_match();
			List<string> redrawn = null;
			Action<List<string>> on_complete = x => redrawn = x;
			Battle.on_battle_mulligan_phase_complete_event += on_complete;
			try
			{
				Program.run("tap WidgetCardExternalBase#1");
				Program.run("tap WidgetCardExternalBase#2");
				Assert.Equal(2, mulligan.NumCardsSelected);
				Program.run("click WidgetMulligan.on_confirm_clicked");
				Assert.True(GameFixture.run_until(() => redrawn != null, 10f), "no mulligan answer");
			}
			finally
			{
				Battle.on_battle_mulligan_phase_complete_event -= on_complete;
			}
			Assert.Equal(2, redrawn.Count);
			Assert.True(GameFixture.run_until(BattleTests.my_turn, 30f), "no battle turn: " + BattleTests.battle()?.BattleState);
			Assert.Equal(4, BattleTests.battle().get_player(BattlePlayerType.Local).Hand.Count(x => x != null));
			surrender();
		}

		/// <summary>The emote popup's text emote goes to the bot, whose same emote shows in the battle screen's enemy slot.</summary>
		[Fact]
		public void emote_sent_is_answered_by_the_bot_on_screen()
		{
			start_ranked_battle();
			List<string> emotes = new List<string>();
			Action<BattlePlayer, string> on_emote = (player, id) => emotes.Add(player.BattlePlayerType + " " + id);
			Battle.on_battle_emote_event += on_emote;
			try
			{
				Program.run("click ScreenBattle.on_emote_click");
				Assert.True(MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupBattleEmotes>(), "no emote popup");
				Program.run("tap \"EMOTE_HELLO\"");
				Assert.True(GameFixture.run_until(() => emotes.Contains("Enemy t_hello"), 10f), "no answer: " + string.Join(",", emotes));
			}
			finally
			{
				Battle.on_battle_emote_event -= on_emote;
			}
			Assert.False(MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupBattleEmotes>());
			WidgetEmoteSlot enemy_slot = UnityEngine.Object.FindObjectsOfType<WidgetEmoteSlot>().First(x => x.name == "m_emote_slot_enemy");
			Assert.True(GameFixture.run_until(() => enemy_slot.gameObject.activeSelf && enemy_slot.GetComponentInChildren<UILabel>()?.text == "EMOTE_HELLO", 2f), "enemy emote not shown");
			surrender();
		}

		/// <summary>A turn left idle ends by the server's turn timer, as the client's timer showed it counting down.</summary>
		[Fact]
		public void idle_turn_ends_by_its_timer()
		{
			start_ranked_battle();
			int round = BattleTests.battle().Round;
			Func<string> timer = () => UnityEngine.Object.FindObjectsOfType<UILabel>().FirstOrDefault(x => x.name == "m_label_timer" && x.gameObject.activeInHierarchy && x.text.EndsWith("s"))?.text;
			bool timed_out = false;
			Action<Battle, bool, int> on_turn_end = (b, timeout, mana) => timed_out |= timeout;
			Battle.on_battle_turn_end_event += on_turn_end;
			try
			{
				Assert.True(GameFixture.run_until(() => timer() != null && int.Parse(timer().TrimEnd('s')) < 30, 5f), "no timer: " + timer());
				Assert.True(GameFixture.run_until(() => timed_out, 40f), "turn not timed out");
			}
			finally
			{
				Battle.on_battle_turn_end_event -= on_turn_end;
			}
			Assert.True(GameFixture.run_until(() => BattleTests.my_turn() && BattleTests.battle().Round > round, 30f), "no next turn: " + BattleTests.battle()?.BattleState);
			surrender();
		}

		/// <summary>
		/// The network off mid-battle offers rejoin, and the feedback form (it needs the server) shows no internet; once
		/// the network is back, rejoin continues the same battle with the same towers' HP.
		/// </summary>
		[Fact]
		public void rejoin_after_the_network_drops_continues_the_battle()
		{
			// A new player names itself first (home asks when it shows after the tutorial battles): the rejoin waits for no tutorial.
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			StartTests.skip_tutorial();
			if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialDisplayName>())
			{
				GameFixture.click(() => MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show());
				Assert.True(GameFixture.run_until(() => popups.is_active<PopupDisplayName>(), 5f), "no name popup: " + GameFixture.open_ui());
				Program.run("type PopupDisplayName Ranked Tester");
				Program.run("click PopupDisplayName.on_ok_click");
				Assert.True(GameFixture.run_until(() => !MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active()), "name popup still open");
			}
			start_ranked_battle();
			string id = BattleTests.battle().BattleToken;
			int[] hp = { BattleTests.battle().UnitManager.get_tower(BattlePlayerType.Local).CurrentHP, BattleTests.battle().UnitManager.get_tower(BattlePlayerType.Enemy).CurrentHP };
			try
			{
				Program.run("network off");
				Assert.True(GameFixture.run_until(() => popups.is_active<PopupRejoinGame>(), 10f), "no rejoin: " + GameFixture.open_ui());
				Program.run("click ScreenHome.on_feedback_click");
				Assert.True(popups.is_active<PopupNoInternet>(), "no no-internet popup: " + GameFixture.open_ui());
			}
			finally
			{
				Program.run("network on");
			}
			Program.run("click PopupNoInternet.dismiss");
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupRejoinGame>(), 10f), "no rejoin: " + GameFixture.open_ui());
			Program.run("click PopupRejoinGame.on_confirm_click");
			Assert.True(GameFixture.run_until(BattleTests.my_turn, 20f), "not back in battle: " + GameFixture.open_ui());
			Assert.Equal(id, BattleTests.battle().BattleToken);
			Assert.Equal(hp, new[] { BattleTests.battle().UnitManager.get_tower(BattlePlayerType.Local).CurrentHP, BattleTests.battle().UnitManager.get_tower(BattlePlayerType.Enemy).CurrentHP });
			surrender();
		}
	}
}
