using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Velrerio.Tests
{
	/// <summary>
	/// Ranked battles against the server stand-in's bot, after the new account's tutorial battle is skipped. Its own
	/// collection runs before the job tests' (StartLastOrderer), on the same started game.
	/// </summary>
	[Collection("Battle")]
	public class BattleTests
	{
		public BattleTests()
		{
			GameFixture.start();
		}

		static Battle battle()
		{
			return Main.BattleManager.Battle;
		}

		static bool my_turn()
		{
			return battle() != null && battle().BattleState == BattleState.TurnIdle && battle().IsLocalPlayerTurn;
		}

		/// <summary>
		/// Home's battle button (find_battle); the mulligan it opens with is confirmed keeping the whole hand; then
		/// frames until the battle waits for the player's first move.
		/// </summary>
		static BattlePlayer start_ranked_battle()
		{
			StartTests.skip_tutorial();
			bool mulligan = false;
			Action<double> on_mulligan = x => mulligan = true;
			Battle.on_battle_mulligan_phase_begin_event += on_mulligan;
			try
			{
				GameFixture.click(() => UnityEngine.Object.FindObjectOfType<ScreenHome>().on_find_match_click());
				Assert.True(GameFixture.run_until(() => mulligan, 30f), "no mulligan: " + battle()?.BattleState);
			}
			finally
			{
				Battle.on_battle_mulligan_phase_begin_event -= on_mulligan;
			}
			GameFixture.click(() => battle().mulligan(new List<CardReferenceBase>()));
			Assert.True(GameFixture.run_until(my_turn, 30f), "no battle turn: " + battle()?.BattleState);
			Assert.Equal(BattleType.Ranked, battle().BattleType);
			return battle().get_player(BattlePlayerType.Local);
		}

		/// <summary>The battle screen's surrender button and the popup's confirmation; runs until the rewards arrive, then the outro's home button back to home.</summary>
		static BattleRewards surrender()
		{
			BattleRewards rewards = null;
			Action<BattleRewards> on_rewards = x => rewards = x;
			BattleManager.on_battle_rewards_available_event += on_rewards;
			try
			{
				GameFixture.click(() => UnityEngine.Object.FindObjectOfType<ScreenBattle>().on_surrender_click());
				GameFixture.click(() => UnityEngine.Object.FindObjectOfType<PopupSurrender>().on_surrender_click());
				Assert.True(GameFixture.run_until(() => rewards != null, 20f), "no rewards");
				Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<ScreenBattleOutro>() != null), "no battle outro");
				GameFixture.click(() => UnityEngine.Object.FindObjectOfType<ScreenBattleOutro>().on_home_click());
				Assert.True(GameFixture.run_until(() => MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen() is ScreenHome), "not home");
				return rewards;
			}
			finally
			{
				BattleManager.on_battle_rewards_available_event -= on_rewards;
			}
		}

		/// <summary>A card played spawns its unit for its mana; the turn goes to the bot and back; surrender loses the battle.</summary>
		[Fact]
		public void ranked_battle_with_a_card_and_a_turn_then_resigned_is_lost_on_server_and_client()
		{
			JsonNode before = GameFixture.server_player();
			BattlePlayer me = start_ranked_battle();
			CardReferenceBase card = me.Hand.First(x => x != null && me.can_cast_card(x) == PlayerActionError.None && x.HasValidCardPlayLocations);
			int mana = me.ManaCurrent;
			int units = battle().UnitManager.SpawnedUnits.Count;

			GameFixture.click(() => battle().play_card(card, card.ValidCardPlayLocations.First()));
			Assert.True(GameFixture.run_until(() => my_turn() && !me.Hand.Contains(card)), "card not played: " + battle().BattleState);
			Assert.Equal(mana - card.ManaCost, me.ManaCurrent);
			Assert.Equal(units + 1, battle().UnitManager.SpawnedUnits.Count);

			int round = battle().Round;
			GameFixture.click(() => battle().end_turn());
			Assert.True(GameFixture.run_until(() => my_turn() && battle().Round == round + 1, 20f), "turn did not come back: " + battle().BattleState);

			BattleRewards rewards = surrender();

			JsonNode after = GameFixture.server_player();
			Assert.Equal(BattleResult.Lose, rewards.Result);
			Assert.Equal((int)before["BattlesLost"] + 1, (int)after["BattlesLost"]);
			Assert.Equal((int)before["BattlesWon"], (int)after["BattlesWon"]);
			Assert.Equal(Math.Max(0, (int)before["Trophies"] - 20), (int)after["Trophies"]);
			Assert.Equal((int)after["Trophies"] - (int)before["Trophies"], rewards.Trophies);
			Assert.Equal((int)after["Trophies"], Main.PlayerProfileManager.LocalProfile.Trophies);
		}

		/// <summary>The client checks the mana before it sends a card: a card dearer than the mana is refused and nothing changes.</summary>
		[Fact]
		public void card_dearer_than_the_mana_is_refused_and_the_turn_stays()
		{
			BattlePlayer me = start_ranked_battle();
			CardReferenceBase card = me.Hand.First(x => x != null && x.ManaCost > me.ManaCurrent);
			CardReferenceBase[] hand = me.Hand.ToArray();
			int mana = me.ManaCurrent;
			PlayerActionError error = PlayerActionError.None;

			GameFixture.click(() => error = battle().play_card(card, card.ValidCardPlayLocations.FirstOrDefault() ?? new IntVector2(0, 0)));
			EngineLoop.RunFor(1f);

			Assert.Equal(PlayerActionError.NotEnoughMana, error);
			Assert.Equal(hand, me.Hand.ToArray());
			Assert.Equal(mana, me.ManaCurrent);
			Assert.True(my_turn(), "turn left: " + battle().BattleState);
			surrender();
		}
	}
}
