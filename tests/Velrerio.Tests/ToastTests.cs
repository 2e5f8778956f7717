using System.Linq;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>The toaster beside the top bar: an achievement tier completed on a screen with the bars raises its toast.</summary>
	[Collection(COLLECTION)]
	public class ToastTests
	{
		/// <summary>After the battles' collection, while the account still owns its first cards.</summary>
		public const string COLLECTION = "Toast";

		public ToastTests()
		{
			GameFixture.start();
		}

		/// <summary>
		/// A card the new account does not own, bought in the shop, completes the collector tier of one card more; the
		/// toast waits for the card popup to close, shows beside the bars and leaves after its time.
		/// </summary>
		[Fact]
		public void new_card_bought_in_the_shop_completes_a_collector_tier_and_its_toast_shows()
		{
			StartTests.skip_tutorial();
			ScreenShop shop = ListTests.open<ScreenShop>(1);
			Toaster toaster = UIManager.Toaster;
			Assert.True(GameFixture.run_until(() => shop.GetComponentsInChildren<WidgetProductCard>().Length > 0), "no card row");
			WidgetProductCard row = shop.GetComponentsInChildren<WidgetProductCard>().First(x => !Main.CardManager.Inventory.ContainsKey(x.Product.CardDefinition.BaseID));
			AchievementGroup collector = Main.AchievementManager.AchievementGroups.First(x => x.GroupName == "collector");
			int owned = Main.CardManager.Inventory.Count;
			Assert.Contains(collector.Tiers, x => !x.IsComplete && x.TargetAmount == owned + 1);
			Assert.False(toaster.is_active<ToastAchievement>());

			Program.run("tap WidgetProductCard#" + ListTests.index_of(row) + ".m_button_purchase");
			Program.run("tap PopupProductCard.m_button_purchase_single");
			Assert.True(GameFixture.run_until(() => collector.Tiers.Count(x => x.IsComplete) == collector.Tiers.Count(x => x.TargetAmount <= owned + 1), 10f), "tier not completed");
			Assert.False(toaster.is_active<ToastAchievement>());
			Program.run("key escape");

			Assert.True(GameFixture.run_until(() => toaster.is_active<ToastAchievement>(), 5f), "no achievement toast");
			Assert.True(GameFixture.run_until(() => !toaster.get<ToastAchievement>().gameObject.activeSelf, 10f), "toast still shown");
			ListTests.home();
		}
	}
}
