using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Velrerio.Tests
{
	/// <summary>
	/// Chests from home's slots: the free slot's tap opens its chest and the chest screen's taps step through it; a won
	/// ranked battle puts a chest in a ranked slot, whose popup starts its timer and unlocks it for gems (not for too few).
	/// </summary>
	[Collection(GameCollection.NAME)]
	public class ChestTests
	{
		static ScreenBase top_screen()
		{
			return MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen();
		}

		static int card_count()
		{
			return Main.CardManager.Inventory.Values.Sum(x => x.Count);
		}

		/// <summary>The chest screen's taps until it closes.</summary>
		static void tap_through_chest_screen()
		{
			Assert.True(GameFixture.run_until(() => top_screen() is ScreenChestOpen), "chest screen not shown");
			for (int taps = 0; top_screen() is ScreenChestOpen; taps++)
			{
				Assert.True(taps < 20, "chest screen not closed");
				VelrerioHost.Program.run("tap ScreenChestOpen");
				EngineLoop.RunFor(2f);
			}
			Assert.True(GameFixture.run_until(() => top_screen() is ScreenHome), "not home");
		}

		/// <summary>
		/// Home's battle button, the mulligan's button keeping the hand, then the player's turns through the start's drags and
		/// taps (BattleTests') until the rewards arrive. Once the multiplayer unlock is done, the battle button asks for ten
		/// cards first: the missing ones are awarded as the debug menu does.
		/// </summary>
		static BattleRewards play_ranked_battle()
		{
			StartTests.skip_tutorial();
			CardTests.award_cards_for_battle();
			BattleRewards rewards = null;
			Action<BattleRewards> on_rewards = x => rewards = x;
			BattleManager.on_battle_rewards_available_event += on_rewards;
			try
			{
				BattlePlayer me = BattleTests.start_ranked_battle();
				while (BattleTests.wait_for_my_turn())
				{
					BattleTests.play_turn(me);
				}
				Assert.True(GameFixture.run_until(() => rewards != null, 30f), "no rewards");
				return rewards;
			}
			finally
			{
				BattleManager.on_battle_rewards_available_event -= on_rewards;
			}
		}

		static void assert_inventory_as_on_server()
		{
			JsonNode player = GameFixture.server_player();
			foreach (CardInventory card in Main.CardManager.Inventory.Values)
			{
				Assert.Equal((int)player["Cards"][card.ID]["Amount"], card.Count);
			}
			Assert.Equal((int)player["Soft"], GameFixture.soft());
			Assert.Equal((int)player["Gems"], GameFixture.gems());
		}

		[Fact]
		public void free_slot_opens_its_chests_through_the_chest_screen_then_waits_for_the_timer()
		{
			Assert.True(GameFixture.run_until(() => top_screen() is ScreenHome), "not home");
			ChestManager chests = MonoBehaviourSingleton<ChestManager>.Instance;
			Assert.NotNull(UnityEngine.Object.FindObjectOfType<WidgetChestSlotFree>());
			while (chests.NumFreeChests > 0)
			{
				ChestFree chest = chests.FreeChests.First(x => !x.IsLocked);
				int cards = card_count();
				int soft = GameFixture.soft();

				VelrerioHost.Program.run("tap WidgetChestSlotFree");
				tap_through_chest_screen();

				Assert.True(card_count() > cards, "no cards arrived");
				Assert.True(GameFixture.soft() > soft, "no gold arrived");
				Assert.True(GameFixture.run_until(() => GameFixture.top_bar_shows(PlayerResourceType.CurrencySoft)), "top bar gold not counted up");
				assert_inventory_as_on_server();
				Assert.DoesNotContain(GameFixture.server_player()["FreeChests"].AsArray(), x => (string)x["ChestId"] == chest.ChestID);
			}

			// The next free chest waits for its timer: the slot's tap says so and opens nothing.
			int opened = 0;
			Action<ChestBase, ChestRewardData> on_open = (x, y) => opened++;
			ChestBase.on_chest_open_event += on_open;
			try
			{
				VelrerioHost.Program.run("tap WidgetChestSlotFree");
				Assert.Contains(UnityEngine.Object.FindObjectOfType<FlyoffScreenTextUpLarge>().GetComponentsInChildren<UILabel>(), x => x.text.StartsWith("DESCRIPTION_CHEST_FREE_UNAVAILABLE"));
				EngineLoop.RunFor(2f);
			}
			finally
			{
				ChestBase.on_chest_open_event -= on_open;
			}
			Assert.Equal(0, opened);
			Assert.True(top_screen() is ScreenHome, "left home");
			Assert.True(chests.NextFreeChestSecondsRemaining > 0f);
		}

		/// <summary>
		/// A won ranked battle (the bot plays at random: a lost one is played again, three at most): its chest shows in the
		/// outro's reward slot, the outro's home button goes home, where the chest lands in a ranked slot.
		/// </summary>
		static ChestRanked win_ranked_chest()
		{
			BattleRewards rewards = play_ranked_battle();
			for (int i = 1; i < 3 && rewards.Result != BattleResult.Win; i++)
			{
				BattleTests.outro_outcome();
				rewards = play_ranked_battle();
			}
			Assert.Equal(BattleResult.Win, rewards.Result);
			Assert.NotNull(rewards.Chest);
			Assert.True(GameFixture.run_until(() => top_screen() is ScreenBattleOutro), "no battle outro");
			Assert.NotNull(top_screen().GetComponentInChildren<WidgetChest>());
			VelrerioHost.Program.run("click ScreenBattleOutro.on_home_click");
			Assert.True(GameFixture.run_until(() => top_screen() is ScreenHome), "not home");
			ScreenHome home = (ScreenHome)top_screen();
			Assert.True(GameFixture.run_until(() => home.RankedChestSlots.Any(x => x.Chest == rewards.Chest)), "chest not in a slot");
			JsonNode slot = GameFixture.server_player()["RankedChests"].AsArray()[rewards.Chest.SlotNumber];
			Assert.Equal(rewards.Chest.ChestID, (string)slot["ChestId"]);
			return (ChestRanked)rewards.Chest;
		}

		/// <summary>The ranked slot holding the chest, tapped: its popup shows.</summary>
		static PopupChestRanked tap_slot(ChestRanked chest)
		{
			WidgetChestSlotRanked slot = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().RankedChestSlots.First(x => x.Chest == chest);
			GameFixture.click(slot.on_click);
			Assert.True(GameFixture.run_until(() => MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupChestRanked>()), "no chest popup");
			EngineLoop.RunFor(0.5f);
			return MonoBehaviourSingleton<PopupManager>.Instance.get_active<PopupChestRanked>();
		}

		[Fact]
		public void won_ranked_battle_puts_a_chest_in_a_slot_whose_timer_starts_and_gems_unlock_it()
		{
			int gems_before = GameFixture.gems();
			ChestRanked chest = win_ranked_chest();
			Assert.True(GameFixture.run_until(() => GameFixture.top_bar_shows(PlayerResourceType.Trophy)), "top bar trophies not counted up");
			Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<TutorialUnlockChest>() != null), "no unlock tutorial");

			// The slot's popup starts the unlock timer, on the server too.
			tap_slot(chest);
			VelrerioHost.Program.run("click PopupChestRanked.on_start_unlock_click");
			Assert.True(GameFixture.run_until(() => chest.IsUnlocking), "timer not started");
			// Its slot shows the unlock's timer, not the locked chest's.
			WidgetChestSlotRanked slot = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().RankedChestSlots.First(x => x.Chest == chest);
			Assert.True(GameFixture.run_until(() => slot.GetComponentsInChildren<UILabel>().Any(x => x.name == "m_label_timer_unlocking")), "no unlock timer");
			Assert.DoesNotContain(slot.GetComponentsInChildren<UILabel>(), x => x.name == "m_label_timer_locked");
			Assert.True((long)GameFixture.server_player()["RankedChests"].AsArray()[chest.SlotNumber]["DisplayAt"] > DateTimeOffset.UtcNow.ToUnixTimeSeconds());

			// One ranked chest unlocks at a time: the popup shows no unlock while this one runs.
			PopupChestRanked popup = tap_slot(chest);
			Assert.False(popup.DisplayUnlockAvailable.activeInHierarchy, "unlock offered while a chest unlocks");

			// While the unlock tutorial leads, the popup refuses gems: closing it ends the tutorial.
			if (popup.TutorialLocked)
			{
				VelrerioHost.Program.run("click PopupChestRanked.dismiss");
				Assert.True(GameFixture.run_until(() => UnityEngine.Object.FindObjectOfType<TutorialUnlockChest>() == null), "tutorial not dismissed");
				tap_slot(chest);
			}

			// A gem short of the price: the popup refuses and offers gems instead; nothing changes.
			int cost = chest.UnlockCost;
			GameFixture.award(PlayerResourceType.CurrencyPremium, cost - 1 - GameFixture.gems());
			VelrerioHost.Program.run("click PopupChestRanked.on_unlock_premium_click");
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupNotEnoughCurrency>()), "no not-enough-gems popup");
			EngineLoop.RunFor(1f);
			Assert.True(chest.IsUnlocking);
			Assert.Equal(cost - 1, GameFixture.gems());
			Assert.Equal(cost - 1, (int)GameFixture.server_player()["Gems"]);
			Assert.Equal(chest.ChestID, (string)GameFixture.server_player()["RankedChests"].AsArray()[chest.SlotNumber]["ChestId"]);
			VelrerioHost.Program.run("click PopupNotEnoughCurrency.on_dismiss_click");

			// With the price, the popup unlocks it for gems and it opens into the inventory.
			GameFixture.award(PlayerResourceType.CurrencyPremium, 1);
			int cards = card_count();
			VelrerioHost.Program.run("click PopupChestRanked.on_unlock_premium_click");
			tap_through_chest_screen();
			Assert.True(GameFixture.gems() <= 1, "gems " + GameFixture.gems() + " left of " + cost);
			Assert.True(card_count() > cards, "no cards arrived");
			assert_inventory_as_on_server();
			Assert.DoesNotContain(chest, MonoBehaviourSingleton<ChestManager>.Instance.RankedChests);
			Assert.DoesNotContain(GameFixture.server_player()["RankedChests"].AsArray(), x => x != null && (string)x["ChestId"] == chest.ChestID);
			// An emptied slot shows no timer or cost of its last chest.
			WidgetChestSlotRanked[] slots = MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().RankedChestSlots;
			Assert.True(GameFixture.run_until(() => !slots.Where(x => x.Chest == null).SelectMany(x => x.GetComponentsInChildren<UILabel>()).Any(x => !string.IsNullOrEmpty(x.text))), "an empty slot shows its last chest's labels");
			GameFixture.award(PlayerResourceType.CurrencyPremium, gems_before - GameFixture.gems());
			Assert.False(popups.is_any_active(), "popups left open");
		}
	}
}
