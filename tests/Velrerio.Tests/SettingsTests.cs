using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using MailServer;
using MimeKit;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>The settings popup from the bottom bar and the feedback form, as the player uses them.</summary>
	[Collection(GameCollection.NAME)]
	public class SettingsTests
	{
		/// <summary>Music off and a language chosen from the list are in the save file that the next start reads.</summary>
		[Fact]
		public void music_and_language_are_saved()
		{
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			SoundManager sound = MonoBehaviourSingleton<SoundManager>.Instance;
			give_display_name();
			bool muted = sound.MuteMusic;
			string language = UIManager.Language;

			Program.run("click HUDBottom.on_settings_click");
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupSettings>()), "settings not shown");
			Program.run("click PopupSettings.on_music_click");
			Program.run("tap PopupSettings.m_popup_list_language");
			Program.run("tap \"LANGUAGE_FRENCH\"");
			Assert.Equal("French", UIManager.Language);
			Assert.Equal(!muted, sound.MuteMusic);
			// Music off stops the clip that home plays; on takes it up again.
			Assert.Equal(!muted, typeof(SoundManager).GetField("m_music_clip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sound) == null);

			// The quit question saves the game as it shows.
			Program.run("click PopupSettings.on_quit_click");
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupQuitGame>()), "quit question not shown");
			Dictionary<string, int> ints = new Dictionary<string, int>();
			Dictionary<string, float> floats = new Dictionary<string, float>();
			Dictionary<string, double> doubles = new Dictionary<string, double>();
			Dictionary<string, string> strings = new Dictionary<string, string>();
			Assert.True(SaveStateExporter.load_game_state_from_file("VelrerioSave", ref ints, ref floats, ref doubles, ref strings), "no save file");
			Assert.Equal(!muted ? 1 : 0, ints["SoundManager::MuteMusic"]);
			Assert.Equal("French", strings["UIManager::Language02"]);

			Program.run("click PopupQuitGame.dismiss");
			Program.run("click HUDBottom.on_settings_click");
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupSettings>()), "settings not shown again");
			Program.run("click PopupSettings.on_music_click");
			Program.run("tap PopupSettings.m_popup_list_language");
			Program.run("tap \"LANGUAGE_" + language.ToUpperInvariant() + "\"");
			Program.run("click PopupSettings.dismiss");
			Assert.Equal(language, UIManager.Language);
			Assert.True(GameFixture.run_until(() => !popups.is_active<PopupSettings>() && !popups.is_active<PopupQuitGame>()), "popups still open");
		}

		/// <summary>
		/// With the sender's login set (as ab_variable_overrides.json would), an empty subject gets the code's error and a
		/// filled form arrives at the mail stand-in over STARTTLS, with the diagnostic files attached.
		/// </summary>
		[Fact]
		public void feedback_is_mailed()
		{
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			give_display_name();
			int received = MailServerHost.Received.Count;
			ABVariables.FEEDBACK_SENDER_USER_NAME.set_override_value("velrerio");
			ABVariables.FEEDBACK_SENDER_PASSWORD.set_override_value("feedback");
			try
			{
				Program.run("click ScreenHome.on_feedback_click");
				Assert.True(GameFixture.run_until(() => popups.is_active<PopupSendFeedback>()), "feedback form not shown");
				bool failed_calls = RESTfulServerCallManager.FailedCallList.Count > 0;
				Program.run("type PopupSendFeedback.m_input_body The cards are great");
				Program.run("type PopupSendFeedback.m_input_subject");
				Program.run("click PopupSendFeedback.on_send_click");
				Assert.True(GameFixture.run_until(() => popups.is_active<PopupGenericMessage>()), "no error shown");
				Assert.Contains(popups.get<PopupGenericMessage>().GetComponentsInChildren<UILabel>(), x => x.text == "ERROR_INVALID_FEEDBACK_SUBJECT");
				Program.run("click PopupGenericMessage.dismiss");

				Program.run("type PopupSendFeedback.m_input_subject Hello there");
				Program.run("type PopupSendFeedback.m_input_email player@example.com");
				Program.run("click PopupSendFeedback.on_send_click");
				Assert.True(GameFixture.run_until(() => MailServerHost.Received.Count > received), "no mail received");
				MimeMessage mail = MailServerHost.Received.Last();
				Assert.EndsWith("Hello there", mail.Subject);
				Assert.StartsWith("The cards are great", mail.TextBody);
				string[] names = mail.Attachments.OfType<MimePart>().Select(x => x.FileName).ToArray();
				Assert.Equal(new[] { "VelrerioShare.sav", "VelrerioABV.json", "VelrerioABV.Cached.json", "VelrerioFailedCalls.json" }.Take(failed_calls ? 4 : 3), names);
				Assert.True(GameFixture.run_until(() => !popups.is_active<PopupSendFeedback>()), "feedback form still open");
			}
			finally
			{
				ABVariables.FEEDBACK_SENDER_USER_NAME.set_override_value(string.Empty);
				ABVariables.FEEDBACK_SENDER_PASSWORD.set_override_value(string.Empty);
			}
		}

		/// <summary>
		/// Notifications switched on in settings are handed to the device when the game goes to the background and taken
		/// back when it returns; switched off, none are.
		/// </summary>
		[Fact]
		public void notifications_switched_on_in_settings_are_scheduled_in_the_background()
		{
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			give_display_name();
			Program.run("click HUDBottom.on_settings_click");
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupSettings>()), "settings not shown");
			if (!Main.NotificationsOn)
			{
				// Off as saved (a new account's default), from the start on.
				Program.run("pause");
				Assert.Empty(AndroidNotificationManager.ScheduledNotifications);
				Program.run("resume");
				Program.run("click PopupSettings.on_notifications_click");
			}
			Program.run("pause");
			Assert.NotEmpty(AndroidNotificationManager.ScheduledNotifications);
			Program.run("resume");
			Assert.Empty(AndroidNotificationManager.ScheduledNotifications);

			Program.run("click PopupSettings.on_notifications_click");
			Program.run("pause");
			Assert.Empty(AndroidNotificationManager.ScheduledNotifications);
			Program.run("resume");
			Program.run("click PopupSettings.dismiss");
			Assert.True(GameFixture.run_until(() => !popups.is_active<PopupSettings>()), "settings still open");
		}

		/// <summary>The name that the display name tutorial asks for once the tutorial battles are done, given first as a player would.</summary>
		internal static void give_display_name()
		{
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			if (MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialDisplayName>() || !GameFixture.run_until(() => popups.is_active<PopupDisplayName>(), 5f))
			{
				return;
			}
			Program.run("type PopupDisplayName Velrerio Settings");
			Program.run("click PopupDisplayName.on_ok_click");
			Assert.True(GameFixture.run_until(() => !popups.is_active<PopupDisplayName>()), "name popup still open");
		}
	}
}
