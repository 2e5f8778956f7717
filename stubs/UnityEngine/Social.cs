// Stands in for the Unity engine: Social, UnityEngine.SocialPlatforms(.GameCenter) and UnityEngine.iOS (no platform service: sign-in fails).
using System;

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
		public string id { get { return "0"; } }
		public string userName { get { return ""; } }
		public bool authenticated { get { return false; } }
		public void Authenticate(Action<bool> callback) { EngineLoop.post(() => callback(false)); }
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
