using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>
	/// Ranked battles against the server stand-in's bot, after the new account's tutorial battle is skipped. Its own
	/// collection runs before the job tests' (StartLastOrderer), on the same started game; the won battle plays the
	/// start as its own process.
	/// </summary>
	[Collection("Battle")]
	public class BattleTests
	{
		public BattleTests()
		{
			GameFixture.start();
		}

		internal static Battle battle()
		{
			return Main.BattleManager.Battle;
		}

		internal static bool my_turn()
		{
			return battle() != null && battle().BattleState == BattleState.TurnIdle && battle().IsLocalPlayerTurn;
		}

		/// <summary>
		/// Home's battle button (find_battle); the mulligan it opens with is confirmed keeping the whole hand; then
		/// frames until the battle waits for the player's first move.
		/// </summary>
		internal static BattlePlayer start_ranked_battle()
		{
			StartTests.skip_tutorial();
			bool mulligan = false;
			Action<double> on_mulligan = x => mulligan = true;
			Battle.on_battle_mulligan_phase_begin_event += on_mulligan;
			try
			{
				GameFixture.click(() => UnityEngine.Object.FindObjectOfType<ScreenHome>().on_find_match_click());
				Assert.True(GameFixture.run_until(() => mulligan, 30f), "no mulligan: " + battle()?.BattleState + " " + GameFixture.open_ui());
			}
			finally
			{
				Battle.on_battle_mulligan_phase_begin_event -= on_mulligan;
			}
			Program.run("click WidgetMulligan.on_confirm_clicked");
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
		internal static string[] outro_outcome()
		{
			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<ScreenBattleOutro>() != null, 20f), "no battle outro");
			ScreenBattleOutro outro = UnityEngine.Object.FindObjectOfType<ScreenBattleOutro>();
			string[] outcome = outro.GetComponentsInChildren<UILabel>().Where(x => x.name.StartsWith("m_label_outcome_")).Select(x => x.name + ": " + x.text).ToArray();
			GameFixture.click(() => outro.on_home_click());
			Assert.True(GameFixture.run_until(() => MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen() is ScreenHome), "not home");
			return outcome;
		}

		/// <summary>Frames until the local player's turn is idle with no action playing; false once the battle is over.</summary>
		internal static bool wait_for_my_turn()
		{
			GameFixture.run_until(() => battle() == null || battle().BattleState == BattleState.BattleOver || (my_turn() && battle().ActionManager.NumActionsRemaining == 0), 30f);
			return my_turn();
		}

		/// <summary>
		/// One turn through the start's commands: the mana coin from the third round on, each castable unit card dragged to
		/// its play tile nearest the bot's tower (mana drops by its cost, its unit stands there), then each unit tapped and
		/// sent at the tower where it reaches it (its HP drops by the unit's damage), else moved towards it; then end turn.
		/// </summary>
		internal static void play_turn(BattlePlayer me)
		{
			UnitBase tower = battle().UnitManager.get_tower(BattlePlayerType.Enemy);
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
		/// A new account's ranked battle won through the start's commands, as the README runs the start: its own process on
		/// a new data folder with the tutorial skip override (so that its chest and tutorials stay out of the shared game),
		/// home's battle button, the mulligan kept; then each turn the mana coin from the third round, every unit card the
		/// mana pays dragged to a front tile (mana drops by its cost, the unit stands there), each unit tapped and sent at
		/// the bot's tower (its HP drops by the unit's attack) or else moved towards it, the end turn; until the tower falls:
		/// the outro names the player the winner, and the server has the trophies, the win and the quest's progress.
		/// </summary>
		[Fact]
		public void ranked_battle_played_through_the_starts_drags_and_taps_is_won()
		{
			// The bot plays at random and may win a battle: a lost one is played again on a new account, three times at most.
			string data = null;
			List<string> shown = new List<string>();
			for (int attempt = 0; attempt < 3 && !shown.Contains(">   m_label_outcome_local: LABEL_WINNER"); attempt++)
			{
				data = Path.Combine(Path.GetTempPath(), "Velrerio.Tests", "battle-" + Guid.NewGuid().ToString("N"));
				shown = play_ranked_battle(data);
			}

			Assert.Contains(">   m_label_outcome_local: LABEL_WINNER", shown);
			Assert.DoesNotContain(shown, x => x.StartsWith(">   m_label_outcome_enemy"));
			JsonNode player = JsonNode.Parse(File.ReadAllText(Path.Combine(data, "GameServer", "gameserver-state.json")))["Accounts"][0]["Player"];
			Assert.Equal(30, (int)player["Trophies"]);
			Assert.Equal(1, (int)player["BattlesWon"]);
			Assert.Equal(1, (int)player["Quest"]["Objectives"].AsArray().First(x => (string)x["Type"] == "battlesWon")["Current"]);
		}

		/// <summary>
		/// A new account's ranked battle in the start as its own process, each step once show prints what it needs, played
		/// until the outro shows or the ranked battle is gone (at most half an hour); what show printed last.
		/// </summary>
		static List<string> play_ranked_battle(string data)
		{
			Directory.CreateDirectory(data);
			File.WriteAllText(Path.Combine(data, "ab_variable_overrides.json"), "{\"Tutorials.SkipButtons.Game1Active\": true}");
			List<string> shown;
			using (HostProcess host = new HostProcess(data))
			{
				host.show_until(x => x.Contains("> screen: ScreenBattle") && x.Any(y => y.StartsWith("> battle: Tutorial")), "tutorial battle");
				host.send("click ScreenBattle.on_skip_click");
				host.show_until(x => x.Contains("> popup: PopupSkipTutorial"), "skip popup");
				host.send("click PopupSkipTutorial.on_confirm_click");
				host.show_until(x => x.Contains("> screen: ScreenHome"), "home");
				host.send("click ScreenHome.on_find_match_click");
				host.show_until(x => x.Any(y => y.StartsWith(">   m_label_mulligan:")), "mulligan");
				host.send("click WidgetMulligan.on_confirm_clicked");
				host.show_until(x => my_turn(x), "first turn");
				// The kept cards move into the hand (tweens on the game's clock) before they can be dragged.
				shown = host.send("wait 3", "show");
				Stopwatch watch = Stopwatch.StartNew();
				for (; !shown.Contains("> screen: ScreenBattleOutro") && shown.Any(x => x.StartsWith("> battle: Ranked,")); shown = host.send("wait 1", "show"))
				{
					Assert.True(watch.Elapsed.TotalMinutes < 30, "battle not over in 30 minutes");
					if (my_turn(shown))
					{
						// A second for the bot's last actions, which play on the game's clock.
						play_turn(host, host.send("wait 1", "show"));
					}
				}
				host.send("wait 5");
				host.quit();
			}
			return shown;
		}

		/// <summary>Whether show printed the ranked battle in the player's turn, waiting for a move (TurnIdle) or for the server's answer to one (TurnBusy).</summary>
		static bool my_turn(List<string> shown, string state = "TurnIdle")
		{
			return shown.Any(x => x.StartsWith("> battle: Ranked, round ") && x.EndsWith(", " + state + ", turn: Local"));
		}

		/// <summary>
		/// After a move: what show prints a second after the move is done and its actions have played on the game's clock,
		/// or once the player's turn is over (its timer too).
		/// </summary>
		static List<string> after_move(HostProcess host, Func<List<string>, bool> done)
		{
			List<string> shown = host.show_until(x => done(x) && !x.Any(y => y.StartsWith(">   actions playing")) || !my_turn(x) && !my_turn(x, "TurnBusy"), "end of the move");
			return my_turn(shown) ? host.send("wait 1", "show") : shown;
		}

		/// <summary>One turn as the test plays it (see above), each step checked on what show prints next.</summary>
		static void play_turn(HostProcess host, List<string> shown)
		{
			if (!my_turn(shown))
			{
				return;
			}
			int[] tower = tile(shown, @"^>   tower \S+ Enemy at (\d+) (\d+)");
			if (int.Parse(value(shown, @"round (\d+)")) >= 2 && shown.Any(x => x.StartsWith(">   Local") && x.EndsWith("mana coin")))
			{
				host.send("drag WidgetCardManaCoin 1 2");
				shown = after_move(host, x => !x.Any(y => y.StartsWith(">   Local") && y.EndsWith("mana coin")));
				// The coin's flyoff lands and ends (its +1 follows).
				shown = host.show_until(x => !x.Contains("> flyoff: FlyoffScreenManaBonus"), "end of the mana coin's flyoff");
			}
			foreach (Match card in Regex.Matches(shown.First(x => x.StartsWith(">     hand:")), @"(\d+) (U\d+) \((\d+)\)").Cast<Match>().ToList())
			{
				if (!my_turn(shown))
				{
					return;
				}
				int mana = int.Parse(value(shown, @"Local .*: mana (\d+)/"));
				int[] free = new[] { 2, 1, 0 }.SelectMany(col => new[] { 2, 1, 3, 0, 4 }.Select(row => new[] { col, row })).FirstOrDefault(x => !occupied(shown, x));
				if (int.Parse(card.Groups[3].Value) > mana || free == null)
				{
					continue;
				}
				string unit = ">   unit " + card.Groups[2].Value + " Local at " + free[0] + " " + free[1] + ":";
				host.send("drag " + card.Groups[1].Value + " " + free[0] + " " + free[1]);
				shown = after_move(host, x => x.Any(y => y.StartsWith(unit)));
				if (!my_turn(shown))
				{
					return;
				}
				Assert.Equal(mana - int.Parse(card.Groups[3].Value), int.Parse(value(shown, @"Local .*: mana (\d+)/")));
				Assert.Contains(shown, x => x.StartsWith(unit));
			}
			foreach (int[] unit in shown.Select(x => Regex.Match(x, @"^>   unit \S+ Local at (\d+) (\d+):")).Where(x => x.Success).Select(x => new[] { int.Parse(x.Groups[1].Value), int.Parse(x.Groups[2].Value) }).OrderBy(x => distance(x, tower)).ToList())
			{
				if (!my_turn(shown))
				{
					return;
				}
				string line = shown.First(x => x.StartsWith(">   unit ") && x.Contains(" Local at " + unit[0] + " " + unit[1] + ":"));
				string select = line.EndsWith("(selected)") ? "wait 0" : "tile " + unit[0] + " " + unit[1];
				int range = int.Parse(Regex.Match(line, @"range (\d+)").Groups[1].Value);
				int move = int.Parse(Regex.Match(line, @"move (\d+)").Groups[1].Value);
				if (distance(unit, tower) <= range + move)
				{
					int hp = int.Parse(value(shown, @"tower \S+ Enemy at \d+ \d+: HP (\d+)/"));
					host.send(select, "tile " + tower[0] + " " + tower[1]);
					shown = after_move(host, x => my_turn(x));
					if (!shown.Any(x => x.StartsWith(">   tower") && x.Contains(" Enemy ")))
					{
						return;
					}
					int left = int.Parse(value(shown, @"tower \S+ Enemy at \d+ \d+: HP (\d+)/"));
					Assert.True(left == hp || left == Math.Max(0, hp - int.Parse(Regex.Match(line, @"attack (\d+)").Groups[1].Value)), line + ": tower HP " + hp + " -> " + left);
				}
				else
				{
					int[] to = Enumerable.Range(0, 7).SelectMany(col => Enumerable.Range(0, 5).Select(row => new[] { col, row })).Where(x => distance(x, unit) <= move && !occupied(shown, x)).OrderBy(x => distance(x, tower)).FirstOrDefault();
					if (to != null)
					{
						host.send(select, "tile " + to[0] + " " + to[1]);
						shown = after_move(host, x => my_turn(x));
					}
				}
			}
			if (my_turn(shown))
			{
				host.send("click ScreenBattle.on_end_turn_click", "click PopupConfirmation.on_confirm_click", "wait 1");
			}
		}

		static bool occupied(List<string> shown, int[] at)
		{
			return shown.Any(x => x.StartsWith(">   ") && x.Contains(" at " + at[0] + " " + at[1] + ":"));
		}

		static int distance(int[] a, int[] b)
		{
			return Math.Abs(a[0] - b[0]) + Math.Abs(a[1] - b[1]);
		}

		/// <summary>The first group of the pattern in the first printed line that has it.</summary>
		static string value(List<string> shown, string pattern)
		{
			return shown.Select(x => Regex.Match(x, pattern)).First(x => x.Success).Groups[1].Value;
		}

		static int[] tile(List<string> shown, string pattern)
		{
			Match match = shown.Select(x => Regex.Match(x, pattern)).First(x => x.Success);
			return new[] { int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value) };
		}

		/// <summary>
		/// The client checks the mana before it sends a card: a card dearer than the mana, dragged to the board, is refused
		/// (the server never answers it) and nothing changes; a surrender then loses.
		/// </summary>
		[Fact]
		public void card_dearer_than_the_mana_is_refused_and_the_turn_stays()
		{
			BattlePlayer me = start_ranked_battle();
			CardReferenceBase card = me.Hand.First(x => x != null && x.ManaCost > me.ManaCurrent);
			IntVector2 tile = card.ValidCardPlayLocations.FirstOrDefault() ?? new IntVector2(0, 0);
			CardReferenceBase[] hand = me.Hand.ToArray();
			int mana = me.ManaCurrent;
			List<PlayerActionError> errors = new List<PlayerActionError>();
			Action<CardReferenceBase, IntVector2, PlayerActionError> on_error = (x, y, z) => errors.Add(z);
			// The kept cards are in the hand once its mana coin takes drags.
			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectsOfType<WidgetCardManaCoin>().Any(x => x.IsDragEnabled)), "hand not ready");
			Battle.on_battle_card_play_error_event += on_error;
			try
			{
				Program.run("drag " + (Array.IndexOf(hand, card) + 1) + " " + tile.Col + " " + tile.Row);
				EngineLoop.RunFor(1f);
			}
			finally
			{
				Battle.on_battle_card_play_error_event -= on_error;
			}

			Assert.All(errors, x => Assert.Equal(PlayerActionError.NotEnoughMana, x));
			Assert.Equal(hand, me.Hand.ToArray());
			Assert.Equal(mana, me.ManaCurrent);
			Assert.True(my_turn(), "turn left: " + battle().BattleState);
			Assert.Equal(BattleResult.Lose, surrender().Result);
		}
	}
}
