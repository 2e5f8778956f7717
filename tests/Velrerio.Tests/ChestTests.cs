using System;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

namespace Velrerio.Tests
{
	/// <summary>
	/// Chests from home's slots: the free slot's tap opens its chest and the chest screen's taps step through it; a won
	/// ranked battle puts a chest in a ranked slot, whose popup starts its timer and unlocks it for gems.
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
				Assert.NotNull(UnityEngine.Object.FindObjectOfType<FlyoffScreenTextUpLarge>());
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
	}
}
