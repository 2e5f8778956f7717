using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Velrerio.Tests
{
	/// <summary>The rules and error paths the jobs rest on.</summary>
	[Collection(GameCollection.NAME)]
	public class RuleTests
	{
		/// <summary>The client sends an upgrade without checking copies; the server refuses and nothing changes.</summary>
		[Fact]
		public void upgrade_without_the_copies_is_refused_and_the_card_stays()
		{
			CardInventory card = Main.CardManager.Inventory.Values.First(x => !x.CanUpgrade && x.UpgradeRequirement > 0);
			int level = card.Level;
			int count = card.Count;
			int soft = GameFixture.soft();

			GameFixture.click(() => Main.CardManager.upgrade(card));

			Assert.True(GameFixture.run_until_failed(RESTfulActionType.CardsUpgrade), "no refusal");
			JsonNode player = GameFixture.server_player();
			Assert.Equal(level, card.Level);
			Assert.Equal(count, card.Count);
			Assert.Equal(soft, GameFixture.soft());
			Assert.Equal(level, (int)player["Cards"][card.ID]["Level"]);
			Assert.Equal(soft, (int)player["Soft"]);

			// The upgrade showed the upgrading screen, which waits for an answer the refusal never gives: close it.
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			GameFixture.click(() => screens.get<ScreenCardUpgrading>().dismiss());
			Assert.True(GameFixture.run_until(() => !(screens.debug_get_top_screen() is ScreenCardUpgrading) && !screens.IsTransitioning), "upgrading screen not closed");
		}
	}
}
