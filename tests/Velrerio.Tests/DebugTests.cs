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
			open_menu();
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

		/// <summary>A Leanplum variable's page shows the value that the variable has.</summary>
		[Fact]
		public void leanplum_variable_page_shows_the_variables_value()
		{
			open_menu();
			Program.run("tap \"Leanplum...\"");
			Program.run("tap \"Variables...\"");
			Program.run("tap \"Clans\"");
			Assert.True(label_shown("DashboardValue: " + ABVariables.CLANS_UNLOCK_LEVEL.Value), "variable page not shown");
		}

		/// <summary>Settings, the widget restored, its menu opened on its first page (it reopens on its last).</summary>
		static void open_menu()
		{
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			SettingsTests.give_display_name();
			Program.run("click HUDBottom.on_settings_click");
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupSettings>()), "settings not open: " + GameFixture.open_ui());
			if (!UIManager.WidgetDebug.IsShowing)
			{
				Program.run("click PopupSettings.on_restore_debug_widget");
			}
			GameFixture.click(() => popups.get<PopupSettings>().dismiss());
			Program.run("click WidgetDebug.on_debug_click");
			for (int i = 0; i < 4 && !label_shown("Automation..."); i++)
			{
				Program.run("tap \"...Go Back\"");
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
