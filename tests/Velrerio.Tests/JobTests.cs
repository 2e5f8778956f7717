using UnityEngine;
using Xunit;

namespace Velrerio.Tests
{
	/// <summary>
	/// One test a meta-game job: what the player's button handler calls, run until the server's answer is
	/// processed, then the game's state against the server stand-in's.
	/// </summary>
	[Collection(GameCollection.NAME)]
	public class JobTests
	{
		[Fact]
		public void video_ad_without_fill_shows_not_ready_and_pays_nothing()
		{
			TapjoyUnity.TJPlacement.StandInFill = false;
			PopupVideoIncent popup = MonoBehaviourSingleton<PopupManager>.Instance.get<PopupVideoIncent>();
			int gems = GameFixture.gems();
			PopupBase shown = null;
			System.Action<PopupBase> on_show = x => shown = x is PopupVideoNotReady ? x : shown;
			PopupBase.on_popup_show_event += on_show;
			try
			{
				GameFixture.click(popup.on_watch_click);
				Assert.True(GameFixture.run_until(() => shown != null), "no not-ready popup");
			}
			finally
			{
				PopupBase.on_popup_show_event -= on_show;
				TapjoyUnity.TJPlacement.StandInFill = true;
			}

			Assert.False(PopupVideoIncent.Pending, "video paid");
			Assert.False(AdSystem.IsBusy);
			Assert.Equal(gems, GameFixture.gems());
			// The not-ready popup dismisses itself; a second one pending shows once no popup is up: both gone, none shows over a later test.
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			Assert.True(GameFixture.run_until(() => !PopupVideoNotReady.Pending && !popups.is_active<PopupVideoNotReady>()), "not-ready popup left");
		}
	}
}
