// Stands in for the Unity engine: Social (the active social platform, here Google Play Games), UnityEngine.SocialPlatforms(.GameCenter)
// and UnityEngine.iOS. Sign-in signs in one local player: id and name from the settings VELRERIO_GPGS_ID / VELRERIO_GPGS_NAME, else
// derived from SystemInfo.deviceUniqueIdentifier; VELRERIO_GPGS_REFUSE=1 makes it refuse.
using System;
using System.Linq;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		string id { get; }
		string userName { get; }
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}

	sealed class LocalUser : ILocalUser
	{
		bool m_authenticated;

		public string id { get { return m_authenticated ? setting("VELRERIO_GPGS_ID", "g" + device_digits()) : "0"; } }
		public string userName { get { return m_authenticated ? setting("VELRERIO_GPGS_NAME", "Player" + device_digits().Substring(0, 4)) : ""; } }
		public bool authenticated { get { return m_authenticated; } }

		/// <summary>Answers on the next frame, as the platform's sign-in does.</summary>
		public void Authenticate(Action<bool> callback)
		{
			bool success = Environment.GetEnvironmentVariable("VELRERIO_GPGS_REFUSE") != "1";
			EngineLoop.post(() =>
			{
				m_authenticated = success;
				callback(success);
			});
		}

		static string setting(string name, string fallback)
		{
			string value = Environment.GetEnvironmentVariable(name);
			return string.IsNullOrEmpty(value) ? fallback : value;
		}

		/// <summary>Twenty digits from the device id, the same on every start of this device.</summary>
		static string device_digits()
		{
			byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
			return string.Concat(hash.Take(20).Select(b => (char)('0' + b % 10)));
		}
	}
}

namespace UnityEngine.SocialPlatforms.GameCenter
{
	public class GameCenterPlatform
	{
		public static void ShowDefaultAchievementCompletionBanner(bool value) { }
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.LocalUser();
		public static void ShowAchievementsUI() { }
	}
}

namespace UnityEngine.iOS
{
	public enum DeviceGeneration
	{
		Unknown = 0,
	}
}
