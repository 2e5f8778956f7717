/*
 * Drives the display-name popup and the bottom bar through the start's text commands, checking the
 * popups and screens that show and, for the name, the server's account.
 */
using System;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>The start's input as a user types it: names into fields, taps on the bars.</summary>
	[Collection(GameCollection.NAME)]
	public class InputTests
	{
		[Fact]
		public void typed_name_is_sent_and_an_empty_one_refused()
		{
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			// The popup is shown only if it is not already up, so the test runs whether or not an
			// earlier step left it open.
			if (!popups.is_active<PopupDisplayName>())
			{
				GameFixture.click(() => popups.get<PopupDisplayName>().show());
			}

			Program.run("type PopupDisplayName");
			Program.run("click PopupDisplayName.on_ok_click");
			// The condition never holds, so this just lets the game run for one second, giving a
			// refused empty name time to close the popup if it were going to.
			GameFixture.run_until(() => false, 1f);
			Assert.True(popups.is_active<PopupDisplayName>(), "an empty name closed the popup");

			// A four-hex-digit suffix, such as "Velrerio 3fa9", makes the name differ from earlier
			// runs, so the server check cannot pass on an old name.
			string name = "Velrerio " + Guid.NewGuid().ToString("N").Substring(0, 4);
			Program.run("type PopupDisplayName " + name);
			Program.run("click PopupDisplayName.on_ok_click");
			Assert.True(GameFixture.run_until(() => !popups.is_active<PopupDisplayName>()), "name popup still open");
			Assert.True(GameFixture.run_until(() => (string)GameFixture.server_account()["PlayerName"] == name), "server has no new name");
		}

		[Fact]
		public void bottom_bar_walks_the_main_screens()
		{
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			UIManager ui = MonoBehaviourSingleton<UIManager>.Instance;
			Assert.True(GameFixture.run_until(() => ui.is_active<HUDTop>() && ui.is_active<HUDBottom>()), "no bars shown: " + GameFixture.open_ui());

			Type[] order = { typeof(ScreenShop), typeof(ScreenCardCollection), typeof(ScreenAchievements), typeof(ScreenLeaderboards), typeof(ScreenHome) };
			// Each WidgetNavigation#N pairs with the same place in order: 1 is the shop, 2 cards,
			// 4 achievements, 5 leaderboards and 3 home, so the walk ends on home.
			int[] buttons = { 1, 2, 4, 5, 3 };
			for (int i = 0; i < order.Length; i++)
			{
				Program.run("tap WidgetNavigation#" + buttons[i]);
				// Waiting for the transition to end keeps the next tap from landing
				// mid-transition; the lambda runs inside this iteration, so i is still this step's
				// index.
				Assert.True(GameFixture.run_until(() => order[i].IsInstanceOfType(screens.debug_get_top_screen()) && !screens.IsTransitioning), order[i].Name + " not shown");
			}
		}
	}
}
