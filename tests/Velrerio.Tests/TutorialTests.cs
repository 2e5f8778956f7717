using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>
	/// The training screen's tutorials and practice battle. The game's start skipped the tutorial battles, so a tutorial
	/// is replayed from the training list and played through the start's battle input as its forced moves ask.
	/// </summary>
	[Collection(GameCollection.NAME)]
	public class TutorialTests
	{
		/// <summary>The forced move the tutorial's script shows next, done through the start's drags, tile taps and end-turn button.</summary>
		static void play_forced_move(BattleTutorial tutorial)
		{
			Assert.True(GameFixture.run_until(() => tutorial.BattleState >= BattleState.BattleOver || (tutorial.ForcedMove != null && tutorial.ForcedMove.MoveType != ForcedMoveType.NONE), 30f), "no forced move");
			ForcedMove move = tutorial.ForcedMove;
			switch (tutorial.BattleState >= BattleState.BattleOver ? ForcedMoveType.NONE : move.MoveType)
			{
				case ForcedMoveType.ManaCoin:
					Program.run("drag WidgetCardManaCoin 3 2");
					break;
				case ForcedMoveType.CardPlay:
					Program.run("drag " + (tutorial.get_player(BattlePlayerType.Local).Hand.IndexOf(move.Card) + 1) + " " + move.Target.Col + " " + move.Target.Row);
					break;
				case ForcedMoveType.UnitMove:
				case ForcedMoveType.UnitAttack:
					Program.run("tile " + move.Unit.BoardPosition.Col + " " + move.Unit.BoardPosition.Row);
					Program.run("tile " + move.Target.Col + " " + move.Target.Row);
					break;
				case ForcedMoveType.EndTurn:
					Program.run("click ScreenBattle.on_end_turn_click");
					break;
			}
			GameFixture.run_until(() => tutorial.ForcedMove == null || tutorial.ForcedMove.MoveType == ForcedMoveType.NONE || tutorial.BattleState >= BattleState.BattleOver, 10f);
		}

		/// <summary>
		/// The training list's second row replays tutorial 2: its character speaks (the OK bubble's tap goes on), its forced
		/// moves are played until the bot's tower falls; the win records the skipped tutorial as beaten on the server.
		/// </summary>
		[Fact]
		public void tutorial_replayed_from_training_is_won_and_recorded()
		{
			ListTests.home();
			ListTests.unlock_multiplayer();
			long trophies = (long)GameFixture.server_player()["Trophies"];
			Program.run("click ScreenHome.on_training_click");
			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectsOfType<WidgetScrollableTutorialGame>().Length == 3), "no tutorial rows");
			Program.run("tap WidgetScrollableTutorialGame#2");
			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<TutorialBattle02>() != null, 30f) && BattleTests.wait_for_my_turn(), "tutorial 2 not shown");
			BattleTutorial tutorial = (BattleTutorial)BattleTests.battle();
			Assert.Equal(BattleType.Training, tutorial.BattleType);

			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<WidgetTutorialCharacter>() != null, 10f), "no character");
			Assert.Contains("TUTORIAL_BATTLE_02_WELCOME", ListTests.labels(UnityEngine.Object.FindObjectOfType<WidgetTutorialCharacter>()));
			Program.run("tap WidgetTutorialCharacter.m_display_speech_bubble_ok");
			while (BattleTests.wait_for_my_turn())
			{
				play_forced_move(tutorial);
			}

			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<ScreenBattleOutro>() != null, 20f), "no battle outro");
			ScreenBattleOutro outro = UnityEngine.Object.FindObjectOfType<ScreenBattleOutro>();
			Assert.Contains("LABEL_WINNER", ListTests.labels(outro));
			GameFixture.click(outro.on_home_click);
			ListTests.home();
			Assert.True(GameFixture.run_until(() => GameFixture.server_player()["Ftue"]["TutorialManager::TutorialBattle02Skipped"]?.GetValue<bool>() == false), "not recorded as beaten");
			Assert.False(MonoBehaviourSingleton<TutorialManager>.Instance.has_skipped_tutorial<TutorialBattle02>());
			Assert.Equal(trophies, (long)GameFixture.server_player()["Trophies"]);
			Assert.DoesNotContain(GameFixture.server_player()["RankedChests"].AsArray(), x => x != null && (string)x["Type"] == "tutorial_2");
		}

		/// <summary>The training screen's practice battle against the bot, surrendered: the server records it as training, trophies stay.</summary>
		[Fact]
		public void practice_battle_ends_without_trophy_change()
		{
			ListTests.home();
			JsonNode before = GameFixture.server_player();
			Program.run("click ScreenHome.on_training_click");
			Program.run("click ScreenTrainingMatches.on_practice_battle_click");
			Assert.True(GameFixture.run_until(() => BattleTests.battle() != null, 30f) && BattleTests.wait_for_my_turn(), "no practice battle");
			Assert.Equal(BattleType.Training, BattleTests.battle().BattleType);
			Program.run("click ScreenBattle.on_surrender_click");
			Program.run("click PopupSurrender.on_surrender_click");
			Assert.True(GameFixture.run_until(() => !Main.BattleManager.IsInBattle, 20f), "battle not over");
			ListTests.home();

			JsonNode after = GameFixture.server_player();
			Assert.Equal((long)before["Trophies"], (long)after["Trophies"]);
			Assert.Equal((int)before["BattlesLost"], (int)after["BattlesLost"]);
			JsonNode last = after["History"].AsArray().Last();
			Assert.True((bool)last["Training"]);
			Assert.Equal(0, (int)last["TrophyDelta"]);
			Assert.Equal(before["History"].AsArray().Count + 1, after["History"].AsArray().Count);
		}
	}
}
