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
			// The upgrade screen it opened steps through its art's animator states: close it as its last tap does.
			GameFixture.click(MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenCardUpgrading>().dismiss);
		}
	}
}
