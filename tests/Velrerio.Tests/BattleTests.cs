using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>
	/// Ranked battles against the server stand-in's bot, after the new account's tutorial battle is skipped. Its own
	/// collection runs after the job tests' (StartLastOrderer), on the same started game; its tests in name order, the
	/// won battle last (its chest starts the chest tutorial).
	/// </summary>
	[Collection(COLLECTION)]
	[TestCaseOrderer("Velrerio.Tests.NameOrderer", "Velrerio.Tests")]
	public class BattleTests
	{
		public const string COLLECTION = "Battle";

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

		/// <summary>The battle screen's surrender button and the popup's confirmation; runs until the rewards arrive, then the outro (which names the bot the winner) and its home button back to home.</summary>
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
				Assert.Equal(new[] { "m_label_outcome_enemy: LABEL_WINNER" }, outro_outcome());
				return rewards;
			}
			finally
			{
				BattleManager.on_battle_rewards_available_event -= on_rewards;
			}
		}

		/// <summary>Runs until the battle outro shows; its shown outcome labels, after its home button went back to home.</summary>
		static string[] outro_outcome()
		{
			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<ScreenBattleOutro>() != null, 20f), "no battle outro");
			ScreenBattleOutro outro = UnityEngine.Object.FindObjectOfType<ScreenBattleOutro>();
			string[] outcome = outro.GetComponentsInChildren<UILabel>().Where(x => x.name.StartsWith("m_label_outcome_")).Select(x => x.name + ": " + x.text).ToArray();
			GameFixture.click(() => outro.on_home_click());
			Assert.True(GameFixture.run_until(() => MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen() is ScreenHome), "not home");
			return outcome;
		}

		/// <summary>Frames until the local player's turn is idle with no action playing; false once the battle is over.</summary>
		static bool wait_for_my_turn()
		{
			GameFixture.run_until(() => battle() == null || battle().BattleState == BattleState.BattleOver || (my_turn() && battle().ActionManager.NumActionsRemaining == 0), 30f);
			return my_turn();
		}

		/// <summary>
		/// One turn through the start's commands: the mana coin from the third round on, each castable unit card dragged to
		/// its play tile nearest the bot's tower (mana drops by its cost, its unit stands there), then each unit tapped and
		/// sent at the tower where it reaches it (its HP drops by the unit's damage), else moved towards it; then end turn.
		/// </summary>
		static void play_turn(BattlePlayer me, UnitBase tower)
		{
			if (me.HasManaCoin && battle().Round >= 2)
			{
				int coin_mana = me.ManaCurrent;
				Program.run("drag WidgetCardManaCoin 1 2");
				Assert.True(GameFixture.run_until(() => !me.HasManaCoin && me.ManaCurrent == coin_mana + 1), "mana coin not used");
				wait_for_my_turn();
			}
			for (int i = 0; i < me.Hand.Count && my_turn(); i++)
			{
				CardReferenceBase card = me.Hand[i];
				if (card == null || card.CardType != CardType.Unit || me.can_cast_card(card) != PlayerActionError.None || !card.HasValidCardPlayLocations)
				{
					continue;
				}
				IntVector2 tile = card.ValidCardPlayLocations.OrderBy(x => IntVector2.distance(x, tower.BoardPosition)).First();
				int mana = me.ManaCurrent;
				Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectsOfType<WidgetCardExternalBase>().Any(x => x.CardReference == card && x.IsDragEnabled)), "card not in hand: " + card.BaseID);
				Program.run("drag " + (i + 1) + " " + tile.Col + " " + tile.Row);
				Assert.True(GameFixture.run_until(() => me.ManaCurrent == mana - card.ManaCost && battle().UnitManager.get_unit(tile)?.CardID == card.BaseID), "card not played: " + card.BaseID);
				wait_for_my_turn();
			}
			ScreenBattle screen = UnityEngine.Object.FindObjectOfType<ScreenBattle>();
			foreach (UnitBase unit in battle().UnitManager.SpawnedUnits.Values.Where(x => x.Owner == me && x.UnitType != UnitType.Tower).ToList())
			{
				if (!my_turn() || unit.IsDead)
				{
					continue;
				}
				if (screen.SelectedUnit == null || screen.SelectedUnit.Unit != unit)
				{
					Program.run("tile " + unit.BoardPosition.Col + " " + unit.BoardPosition.Row);
				}
				if (unit.ValidAttackPositions.Contains(tower.BoardPosition) || unit.ValidMoveAttackPositions.Any(x => x.AttackPosition == tower.BoardPosition))
				{
					int hp = tower.CurrentHP;
					Program.run("tile " + tower.BoardPosition.Col + " " + tower.BoardPosition.Row);
					Assert.True(GameFixture.run_until(() => tower.CurrentHP == Math.Max(0, hp - unit.AttackDamageTotal)), "tower not hit by " + unit.CardID);
					wait_for_my_turn();
				}
				else if (unit.ValidMovePositions.Any())
				{
					IntVector2 to = unit.ValidMovePositions.OrderBy(x => IntVector2.distance(x, tower.BoardPosition)).First();
					Program.run("tile " + to.Col + " " + to.Row);
					Assert.True(GameFixture.run_until(() => unit.BoardPosition == to), unit.CardID + " not moved");
					wait_for_my_turn();
				}
			}
			if (my_turn())
			{
				Program.run("click ScreenBattle.on_end_turn_click");
				Program.run("click PopupConfirmation.on_confirm_click");
			}
		}

		/// <summary>
		/// A ranked battle played through the start's drags and taps until the bot's tower falls: the outro names the
		/// player the winner, and the server has the trophies and the win.
		/// </summary>
		[Fact]
		public void ranked_battle_played_through_drags_and_taps_is_won_on_server_and_client()
		{
			JsonNode before = GameFixture.server_player();
			BattlePlayer me = start_ranked_battle();
			UnitBase tower = battle().UnitManager.get_tower(BattlePlayerType.Enemy);
			BattleRewards rewards = null;
			Action<BattleRewards> on_rewards = x => rewards = x;
			BattleManager.on_battle_rewards_available_event += on_rewards;
			try
			{
				while (wait_for_my_turn())
				{
					play_turn(me, tower);
				}
				Assert.True(GameFixture.run_until(() => rewards != null, 20f), "no rewards");
			}
			finally
			{
				BattleManager.on_battle_rewards_available_event -= on_rewards;
			}

			Assert.Equal(0, tower.CurrentHP);
			Assert.Equal(new[] { "m_label_outcome_local: LABEL_WINNER" }, outro_outcome());
			JsonNode after = GameFixture.server_player();
			Assert.Equal(BattleResult.Win, rewards.Result);
			Assert.Equal((int)before["BattlesWon"] + 1, (int)after["BattlesWon"]);
			Assert.Equal((int)before["Trophies"] + 30, (int)after["Trophies"]);
			Assert.Equal((int)after["Trophies"], Main.PlayerProfileManager.LocalProfile.Trophies);
		}

		/// <summary>The client checks the mana before it sends a card: a card dearer than the mana is refused and nothing changes; a surrender then loses.</summary>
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
			Assert.Equal(BattleResult.Lose, surrender().Result);
		}
	}
}
