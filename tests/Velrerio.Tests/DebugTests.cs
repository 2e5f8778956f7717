using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>The debug build's menu as a user reaches it: settings, restore the widget, tap its items.</summary>
	[Collection(GameCollection.NAME)]
	public class DebugTests
	{
		[Fact]
		public void automate_item_starts_the_automation_which_dismisses_popups()
		{
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			GameplayAutomation automation = MonoBehaviourSingleton<GameplayAutomation>.Instance;
			Program.run("click HUDBottom.on_settings_click");
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupSettings>()), "settings not open: " + GameFixture.open_ui());
			if (!UIManager.WidgetDebug.IsShowing)
			{
				Program.run("click PopupSettings.on_restore_debug_widget");
			}
			GameFixture.click(() => popups.get<PopupSettings>().dismiss());
			Program.run("click WidgetDebug.on_debug_click");
			// The menu reopens on its last page.
			for (int i = 0; i < 3 && !label_shown("Automation..."); i++)
			{
				Program.run("tap \"...Go Back\"");
			}
			Program.run("tap \"Automation...\"");
			Program.run("tap \"Automate\"");
			try
			{
				Assert.True(automation.Active, "automation not started");
				GameFixture.click(() => popups.get<PopupSettings>().show());
				Assert.True(GameFixture.run_until(() => !popups.is_active<PopupSettings>()), "automation left the popup open");
			}
			finally
			{
				GameFixture.click(() => automation.stop());
			}
		}

		static bool label_shown(string text)
		{
			foreach (UILabel label in GameObject.FindObjectsOfType<UILabel>())
			{
				if (label.text == text)
				{
					return true;
				}
			}
			return false;
		}
	}
}
