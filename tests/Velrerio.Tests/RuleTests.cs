using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>The rules and error paths the jobs rest on.</summary>
	[Collection(GameCollection.NAME)]
	public class RuleTests
	{
		/// <summary>
		/// The client checks the copies before it sends an upgrade: card info's upgrade button of a card short of copies
		/// sends nothing (no upgrading screen, no refused call) and nothing changes, on the server neither.
		/// </summary>
		[Fact]
		public void upgrade_without_the_copies_is_refused_and_the_card_stays()
		{
			CardInventory card = Main.CardManager.Inventory.Values.First(x => !x.CanUpgrade && x.UpgradeRequirement > 0);
			int level = card.Level;
			int count = card.Count;
			int soft = GameFixture.soft();
			ScreenCardCollection screen = CardTests.open_collection();
			CardTests.tap_card_info(screen, card);
			int failed = RESTfulServerCallManager.FailedCallList.Count(x => x.ActionType == RESTfulActionType.CardsUpgrade);

			Program.run("tap PopupCardInfo.m_upgrade_button");
			EngineLoop.RunFor(1f);

			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			Assert.IsType<ScreenCardCollection>(screens.debug_get_top_screen());
			Assert.Equal(failed, RESTfulServerCallManager.FailedCallList.Count(x => x.ActionType == RESTfulActionType.CardsUpgrade));
			JsonNode player = GameFixture.server_player();
			Assert.Equal(level, card.Level);
			Assert.Equal(count, card.Count);
			Assert.Equal(soft, GameFixture.soft());
			Assert.Equal(level, (int)player["Cards"][card.ID]["Level"]);
			Assert.Equal(soft, (int)player["Soft"]);
			GameFixture.click(MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>().on_close_click);
			CardTests.go_home();
		}
	}
}
