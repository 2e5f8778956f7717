/*
 * Buys from each kind of shop row and compares the client's currencies and cards with the server's
 * player after each purchase. It covers a gem pack through the store, one card and a card's whole
 * stock for gold, a chest for gems, and gold for gems. Expected amounts are worked out before each
 * tap from the current balance and the product's price. ListTests.open and index_of supply the
 * screen and the `Class#N` targets, and ListTests.home ends the test on home.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Prime31;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>The shop from the bottom bar, bought from through its rows' buttons (the start's commands).</summary>
	[Collection(GameCollection.NAME)]
	public class ShopTests
	{
		[Fact]
		public void shop_rows_sell_cards_chests_gold_and_gem_packs()
		{
			ProductManager products = MonoBehaviourSingleton<ProductManager>.Instance;
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			ScreenShop shop = ListTests.open<ScreenShop>(1);
			// Each widget type's row count must match ProductManager's available products of that
			// kind.
			Assert.True(GameFixture.run_until(() => rows<WidgetProductCard>(shop).Count == products.get_available_products_card().Count), "no card row");
			Assert.Equal(products.get_available_products_chest().Count, rows<WidgetProductChest>(shop).Count);
			Assert.Equal(products.get_available_products(PlayerResourceType.CurrencySoft).Count, rows<WidgetProductPlayerResource>(shop).Count);
			Assert.Equal(products.get_available_products_iap_currency_premium().Count, rows<WidgetProductIAP>(shop).Count);

			// A gem pack the store pays (only a test's call makes it pay) ends in the purchase popup with its gems.
			WidgetProductIAP pack = rows<WidgetProductIAP>(shop)[0];
			// Expected gems are the current balance plus the pack's amount.
			int gems = GameFixture.gems() + pack.Product.get_amount();
			// Only this first purchase is paid. The later tap has no such call, so that purchase
			// goes unpaid.
			GoogleIAB.TestPayNextPurchase();
			Program.run("tap WidgetProductIAP#" + ListTests.index_of(pack) + ".m_button_purchase");
			Assert.True(GameFixture.run_until(() => popups.is_active<PopupPurchaseSuccessful>(), 20f), "no purchase popup");
			// The server already holds the gems while the popup is up, but the client balance is
			// checked only after the popup closes.
			Assert.Equal(gems, (int)GameFixture.server_player()["Gems"]);
			// Its OK hands over the pending gems (the popup's show tweens would do it sooner).
			close<PopupPurchaseSuccessful>();
			Assert.Equal(gems, GameFixture.gems());

			// One the store leaves unpaid grants nothing.
			string failure = null;
			System.Action<string> on_failed = x => failure = x;
			IAPHelper.on_purchase_failed_event += on_failed;
			try
			{
				Program.run("tap WidgetProductIAP#" + ListTests.index_of(rows<WidgetProductIAP>(shop)[0]) + ".m_button_purchase");
				Assert.True(GameFixture.run_until(() => failure != null), "unpaid purchase did not fail");
			}
			finally
			{
				IAPHelper.on_purchase_failed_event -= on_failed;
			}
			// One more second lets any late grant show before the balances are compared.
			GameFixture.run_until(() => false, 1f);
			Assert.False(IAPHelper.PurchaseInProgress);
			Assert.False(popups.is_active<PopupPurchaseSuccessful>());
			Assert.Equal(gems, GameFixture.gems());
			Assert.Equal(gems, (int)GameFixture.server_player()["Gems"]);

			// A card for soft currency, from its card popup.
			ProductCard product = rows<WidgetProductCard>(shop).Select(x => x.Product).First(x => x.Inventory > 1);
			string card_id = product.CardDefinition.BaseID;
			int count = card_count(card_id);
			// Expected gold is the balance minus the single price.
			int paid = GameFixture.soft() - product.Price.Amount;
			Program.run("tap WidgetProductCard#" + ListTests.index_of(rows<WidgetProductCard>(shop).First(x => x.Product == product)) + ".m_button_purchase");
			Program.run("tap PopupProductCard.m_button_purchase_single");
			Assert.True(GameFixture.run_until(() => card_count(card_id) == count + 1 && GameFixture.soft() == paid), "card not bought");
			Assert.Equal(count + 1, (int)GameFixture.server_player()["Cards"][card_id]["Amount"]);
			Assert.Equal(paid, (int)GameFixture.server_player()["Soft"]);
			close<PopupProductCard>();

			// All the stock of a card costs more than the soft currency: only the shortfall is bought with gems (10 gold a gem).
			WidgetProductCard dear = rows<WidgetProductCard>(shop).First(x => x.Product.Inventory > 0 && x.Product.PriceBulk.Amount > GameFixture.soft());
			string dear_id = dear.Product.CardDefinition.BaseID;
			int dear_count = card_count(dear_id) + dear.Product.Inventory;
			// The shortfall is paid in whole gems, rounded up: (x + 9) / 10. For example, a bulk
			// price of 250 against 133 gold leaves 117 short, and (117 + 9) / 10 = 12 gems.
			int left = GameFixture.gems() - (dear.Product.PriceBulk.Amount - GameFixture.soft() + 9) / 10;
			Program.run("tap WidgetProductCard#" + ListTests.index_of(dear) + ".m_button_purchase");
			Program.run("tap PopupProductCard.m_button_purchase_bulk");
			PopupNotEnoughCurrency short_popup = popups.get<PopupNotEnoughCurrency>();
			// Waits until the exchange offer is showing and marked affordable before tapping it.
			Assert.True(GameFixture.run_until(() => short_popup.IsShowing && short_popup.PriceStatus == PriceStatus.Affordable), "no gems-for-gold offer");
			Program.run("tap PopupNotEnoughCurrency.m_button_soft_for_premium");
			Assert.True(GameFixture.run_until(() => card_count(dear_id) == dear_count), "stock not bought after the exchange");
			Assert.Equal(left, GameFixture.gems());
			Assert.Equal(left, (int)GameFixture.server_player()["Gems"]);
			Assert.Equal(0, GameFixture.soft());
			Assert.Equal(0, (int)GameFixture.server_player()["Soft"]);
			close<PopupProductCard>();
			// Gems are re-read after the exchange to give the starting point for the chest.
			gems = GameFixture.gems();

			// A chest for gems opens.
			WidgetProductChest chest = rows<WidgetProductChest>(shop)[0];
			gems -= chest.Product.Price.Amount;
			// The server's opened-chest count from before, which must rise by one.
			int opened = (int)GameFixture.server_player()["ChestsOpened"];
			Program.run("tap WidgetProductChest#" + ListTests.index_of(chest) + ".m_button_purchase");
			Program.run("tap PopupProductChest.m_button_purchase");
			// The premium confirmation is answered only if it shows; otherwise confirm does
			// nothing.
			confirm();
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			Assert.True(GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenChestOpen && GameFixture.gems() == gems), "chest not opened");
			Assert.Equal(opened + 1, (int)GameFixture.server_player()["ChestsOpened"]);
			// The chest screen's taps step through its art's animator states: close it as its last tap does.
			GameFixture.click(screens.get<ScreenChestOpen>().dismiss);
			Assert.True(GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenShop && !screens.IsTransitioning), "not back in the shop");

			// Gold for gems.
			WidgetProductPlayerResource gold = rows<WidgetProductPlayerResource>(shop)[0];
			gems -= gold.Product.Price.Amount;
			// Expected gold is the balance plus the pack's gold amount.
			int soft = GameFixture.soft() + gold.Product.Amount.Amount;
			Program.run("tap WidgetProductPlayerResource#" + ListTests.index_of(gold) + ".m_button_purchase");
			confirm();
			Assert.True(GameFixture.run_until(() => GameFixture.soft() == soft && GameFixture.gems() == gems), "gold not bought");
			// The top bar's counters are checked as well as the balances.
			Assert.True(GameFixture.run_until(() => GameFixture.top_bar_shows(PlayerResourceType.CurrencySoft) && GameFixture.top_bar_shows(PlayerResourceType.CurrencyPremium)), "top bar not counted");
			Assert.Equal(soft, (int)GameFixture.server_player()["Soft"]);
			Assert.Equal(gems, (int)GameFixture.server_player()["Gems"]);

			// A chest dearer than the gems: the shortfall popup leads back to the shop.
			WidgetProductChest dear_chest = rows<WidgetProductChest>(shop).First(x => x.Product.Price.Amount > GameFixture.gems());
			Program.run("tap WidgetProductChest#" + ListTests.index_of(dear_chest) + ".m_button_purchase");
			Program.run("tap PopupProductChest.m_button_purchase");
			// Checked at once, with no wait: the shortfall popup must be up right after the tap.
			Assert.True(popups.is_active<PopupNotEnoughCurrency>(), "no shortfall popup");
			Program.run("click PopupNotEnoughCurrency.on_get_premium_click");
			Assert.True(GameFixture.run_until(() => !popups.is_active<PopupNotEnoughCurrency>() && screens.debug_get_top_screen() is ScreenShop), "not taken to the shop");
			// No purchase was made, so gems are unchanged.
			Assert.Equal(gems, GameFixture.gems());
			ListTests.home();
		}

		static void close<T>() where T : PopupBase
		{
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			GameFixture.click(popups.get<T>().dismiss);
			// Waits for the popup's GameObject to go inactive.
			Assert.True(GameFixture.run_until(() => !popups.get<T>().gameObject.activeSelf), typeof(T).Name + " still open");
		}

		/// <summary>The premium confirmation that purchases of considerable value ask for, answered yes.</summary>
		static void confirm()
		{
			if (MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupConfirmationPremium>())
			{
				Program.run("click PopupConfirmationPremium.on_confirm_click");
			}
		}

		static List<T> rows<T>(ScreenShop shop) where T : WidgetProductBase
		{
			// Only active rows are returned, since GetComponentsInChildren skips inactive ones by
			// default.
			return shop.GetComponentsInChildren<T>().ToList();
		}

		static int card_count(string card_id)
		{
			CardInventory card;
			// A card missing from the inventory counts as 0, so a card never owned can still be
			// bought and counted.
			return Main.CardManager.Inventory.TryGetValue(card_id, out card) ? card.Count : 0;
		}
	}
}
