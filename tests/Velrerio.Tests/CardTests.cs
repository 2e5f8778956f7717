/*
 * Drives the card collection through the host Program's tap commands and checks each result twice:
 * against the client managers (Main.CardManager, Main.DeckManager, Main.MetaGamePlayer) and
 * against the server's player JSON read through GameFixture.server_player(). Each test opens the
 * collection through the bottom bar, acts through slots and the card info popup, and ends with
 * go_home so the next test starts from home. ready_to_upgrade and award_new_card top up copies,
 * gold and missing cards before a step needs them. private fields such as buttons and labels are
 * read by reflection through field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;
using Program = VelrerioHost.Program;

namespace Velrerio.Tests
{
	/// <summary>
	/// The card jobs from the bottom bar's card collection: its deck buttons, card taps, card info's buttons and the
	/// screens they open, then the game's state against the server stand-in's. Copies and gold a job needs come the
	/// debug build's way (its award calls to the server).
	/// </summary>
	[Collection(GameCollection.NAME)]
	public class CardTests
	{
		/// <summary>
		/// Instance fields of any visibility, so field() reaches the screens' private m_ members.
		/// </summary>
		const BindingFlags FIELDS = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

		[Fact]
		public void deck_button_activates_its_deck()
		{
			ScreenCardCollection screen = open_collection();
			// Any deck but the active one, so the tap has a visible effect; First throws when the
			// player has a single deck.
			Deck deck = Main.DeckManager.Decks.First(x => x != Main.DeckManager.ActiveDeck);
			// The group array is indexed by deck ID: a deck with ID 2 reads element 2.
			object group = ((System.Array)field(screen, "m_show_deck_button_groups")).GetValue(deck.ID);

			tap(((GameObject)field(group, "m_button")).GetComponent<UIButton>());

			// The client switches first and the server follows, so both are polled until they
			// agree.
			Assert.True(GameFixture.run_until(() => Main.DeckManager.ActiveDeck == deck && (int)GameFixture.server_player()["ActiveDeck"] == deck.ID), "deck not activated");
			go_home();
		}

		[Fact]
		public void collection_card_swaps_into_the_deck()
		{
			// Prefers an owned non-tower card outside the active deck; only when every such card
			// is already in it is an unowned one awarded.
			CardInventory card = Main.CardManager.Inventory.Values.FirstOrDefault(x => x.Card.CardType != CardType.Tower && !Main.DeckManager.ActiveDeck.Cards.Any(c => c.BaseID == x.ID));
			if (card == null)
			{
				string id = Main.CardManager.DefinitionsExternal.Values.First(x => x.ShowInInventory && x.CardType != CardType.Tower && !Main.CardManager.Inventory.ContainsKey(x.BaseID)).BaseID;
				award_new_card(id);
				card = Main.CardManager.Inventory[id];
			}
			ScreenCardCollection screen = open_collection();
			Deck deck = Main.DeckManager.ActiveDeck;
			// The deck's first non-tower card is the one given up for the new card.
			CardReferenceBase replaced = deck.Cards.First(x => x.CardType != CardType.Tower);

			tap_card_info(screen, card);
			// The use button puts the screen in swap mode; tapping the replaced card's slot
			// completes the swap.
			Program.run("tap PopupCardInfo.m_parent_use");
			tap(slot(screen, replaced).GetComponentInChildren<WidgetCardExternalBase>());

			Assert.True(GameFixture.run_until(() => deck.Cards.Any(x => x.BaseID == card.ID) && !deck.Cards.Any(x => x.BaseID == replaced.BaseID)), "card not swapped in");
			// The server's copy of the deck is saved after the client changes, so it is polled
			// before the removal is checked.
			Assert.True(GameFixture.run_until(() => server_deck(deck).Contains(card.ID)), "deck not saved");
			Assert.DoesNotContain(replaced.BaseID, server_deck(deck));
			go_home();
		}

		[Fact]
		public void card_info_upgrades_a_card_for_the_servers_cost_and_not_without_gold()
		{
			ScreenCardCollection screen = open_collection();
			// Lowest level among cards that can still level up.
			CardInventory card = Main.CardManager.Inventory.Values.Where(x => !x.Card.IsMaxLevel).OrderBy(x => x.Level).First();
			ready_to_upgrade(card);
			int level = card.Level;
			int soft = GameFixture.soft();
			// The price is read before the tap, so the check below uses the price of the level
			// being bought.
			int cost = card.Cost.Amount;

			tap_card_info(screen, card);
			Assert.Equal(card.ID, MonoBehaviourSingleton<PopupManager>.Instance.get<PopupCardInfo>().CardReference.BaseID);
			Program.run("tap PopupCardInfo.m_upgrade_button");

			Assert.True(GameFixture.run_until(() => card.Level == level + 1), "card not upgraded");
			JsonNode player = GameFixture.server_player();
			Assert.Equal(level + 1, (int)player["Cards"][card.ID]["Level"]);
			// With 500 gold and a cost of 100, the client must show 400 and match the server's
			// Soft.
			Assert.Equal(soft - cost, GameFixture.soft());
			Assert.Equal((int)player["Soft"], GameFixture.soft());
			// A back while the card still glows skips the sequence to its end, the new level included.
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			// The upgrading screen refuses a back until it takes input and its transition is done.
			Assert.True(GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenCardUpgrading && !screens.debug_get_top_screen().InputDisabled && !screens.IsTransitioning, 5f), "no upgrading screen");
			GameFixture.click(() => screens.navigate_backwards());
			// After the skip, the screen's labels already read "Level N+1".
			Assert.Contains("Level " + (level + 1), ListTests.labels(screens.debug_get_top_screen()));
			close_upgrading();
			// XP from other jobs may make this upgrade a level-up: its screen follows, closed as the player closes it.
			if (GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenPlayerUpgrading, 1f))
			{
				GameFixture.click(((ScreenPlayerUpgrading)screens.debug_get_top_screen()).on_close_button_click);
				Assert.True(GameFixture.run_until(() => !(screens.debug_get_top_screen() is ScreenPlayerUpgrading) && !screens.IsTransitioning), "level-up screen not closed");
			}
			Assert.IsType<ScreenCardCollection>(MonoBehaviourSingleton<ScreenManager>.Instance.debug_get_top_screen());
			Assert.True(GameFixture.run_until(() => GameFixture.top_bar_shows(PlayerResourceType.XP) && GameFixture.top_bar_shows(PlayerResourceType.CurrencySoft)), "top bar not counted");

			CardInventory poor = Main.CardManager.Inventory.Values.First(x => !x.Card.IsMaxLevel);
			ready_to_upgrade(poor);
			int soft_before = GameFixture.soft();
			// The award is signed: with a cost of 100 and 250 gold it awards -151, leaving 99, one
			// short.
			GameFixture.award(PlayerResourceType.CurrencySoft, poor.Cost.Amount - 1 - soft_before);
			int level_before = poor.Level;
			PopupManager popups = MonoBehaviourSingleton<PopupManager>.Instance;
			tap_card_info(screen, poor);
			Program.run("tap PopupCardInfo.m_upgrade_button");

			Assert.True(GameFixture.run_until(() => popups.is_active<PopupNotEnoughCurrency>()), "no not-enough-currency popup");
			// Only runs frames for a second, so a late server answer would show up in the checks
			// below.
			GameFixture.run_until(() => false, 1f);
			Assert.Equal(level_before, poor.Level);
			Assert.Equal(level_before, (int)GameFixture.server_player()["Cards"][poor.ID]["Level"]);
			// Still one short on the server: nothing was charged.
			Assert.Equal(poor.Cost.Amount - 1, (int)GameFixture.server_player()["Soft"]);
			GameFixture.click(popups.get<PopupNotEnoughCurrency>().on_dismiss_click);
			GameFixture.click(popups.get<PopupCardInfo>().on_close_click);
			// Puts gold back to its amount before this second part.
			GameFixture.award(PlayerResourceType.CurrencySoft, soft_before - GameFixture.soft());
			go_home();
		}

		[Fact]
		public void upgrades_level_the_player_up()
		{
			int level = Main.MetaGamePlayer.Level;
			ScreenCardCollection screen = open_collection();
			// Up to 40 upgrades, each on the lowest-level card, until the server's player level
			// moves.
			for (int i = 0; i < 40 && (int)GameFixture.server_player()["Level"] == level; i++)
			{
				CardInventory card = Main.CardManager.Inventory.Values.Where(x => !x.Card.IsMaxLevel).OrderBy(x => x.Level).First();
				ready_to_upgrade(card);
				int card_level = card.Level;
				tap_card_info(screen, card);
				Program.run("tap PopupCardInfo.m_upgrade_button");
				Assert.True(GameFixture.run_until(() => card.Level == card_level + 1), "card not upgraded");
				close_upgrading();
			}
			// Exactly one level gained, not more.
			Assert.Equal(level + 1, (int)GameFixture.server_player()["Level"]);

			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			Assert.True(GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenPlayerUpgrading), "no level-up screen");
			ScreenPlayerUpgrading upgrading = (ScreenPlayerUpgrading)screens.debug_get_top_screen();
			// The level label animates, so it is polled until it reads the new level.
			UILabel label = (UILabel)field(upgrading, "m_label_player_level");
			Assert.True(GameFixture.run_until(() => label.text == (level + 1).ToString()), "level-up screen shows " + label.text);

			Program.run("tap ScreenPlayerUpgrading.m_button_close");
			Assert.True(GameFixture.run_until(() => !(screens.debug_get_top_screen() is ScreenPlayerUpgrading) && !screens.IsTransitioning), "level-up screen not closed");
			Assert.Equal(level + 1, Main.MetaGamePlayer.Level);
			go_home();
		}

		/// <summary>The bottom bar's cards button.</summary>
		internal static ScreenCardCollection open_collection()
		{
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			// The bottom bar's button 2 is the collection; go_home uses button 3.
			Assert.True(tap_navigation<ScreenCardCollection>(2), "card collection not shown");
			return (ScreenCardCollection)screens.debug_get_top_screen();
		}

		/// <summary>The bottom bar's home button.</summary>
		internal static void go_home()
		{
			Assert.True(tap_navigation<ScreenHome>(3), "home not shown");
		}

		/// <summary>The bottom bar's N-th button once the bar shows, until its screen has shown.</summary>
		static bool tap_navigation<T>(int button) where T : ScreenBase
		{
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			// The bar only takes taps once it is active and no screen transition is running.
			Assert.True(GameFixture.run_until(() => MonoBehaviourSingleton<UIManager>.Instance.is_active<HUDBottom>() && !screens.IsTransitioning), "no bottom bar on " + screens.debug_get_top_screen());
			bool shown = false;
			// The flag is ORed so that it stays set once T has shown, even if another screen shows
			// after it.
			System.Action<ScreenBase> on_show = x => shown |= x is T;
			ScreenBase.on_screen_show_event += on_show;
			try
			{
				Program.run("tap WidgetNavigation#" + button);
				return GameFixture.run_until(() => shown && screens.debug_get_top_screen() is T && !screens.IsTransitioning);
			}
			finally
			{
				// Unsubscribed in finally so the handler does not outlive the call when a wait or
				// an assert throws.
				ScreenBase.on_screen_show_event -= on_show;
			}
		}

		/// <summary>The start's tap on the component's object, or on the object in its field (`Class#N.m_field`).</summary>
		static void tap(Component target, string field = "")
		{
			// Builds e.g. "tap WidgetCardSlotInventoryController#3.m_button_upgrade", the index
			// coming from ListTests.index_of.
			Program.run("tap " + target.GetType().Name + "#" + ListTests.index_of(target) + field);
		}

		/// <summary>The card's slot in the collection's deck or inventory groups.</summary>
		static WidgetCardSlotInventory slot(ScreenCardCollection screen, CardReferenceBase card)
		{
			// The first slot by child order whose card has the same base ID, in the deck or the
			// inventory groups.
			return screen.GetComponentsInChildren<WidgetCardSlotInventory>().First(x => x.CardReference != null && x.CardReference.BaseID == card.BaseID);
		}

		/// <summary>The slot's info button, or its upgrade button where the card can be upgraded (both open card info).</summary>
		internal static void tap_card_info(ScreenCardCollection screen, CardInventory card)
		{
			WidgetCardSlotInventoryController controller = slot(screen, card.Card).Controller;
			// The upgrade button shows only when the card can be upgraded; either one opens card
			// info.
			tap(controller, controller.ButtonUpgrade.activeSelf ? ".m_button_upgrade" : ".m_button_info");
			Assert.True(GameFixture.run_until(() => MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupCardInfo>()), "card info not shown");
		}

		/// <summary>The upgrading screen's back once it takes input (a back before its sequence has shown skips to it).</summary>
		static void close_upgrading()
		{
			ScreenManager screens = MonoBehaviourSingleton<ScreenManager>.Instance;
			// Each pass waits up to five seconds for the screen to take input; the loop stops once
			// the top screen is no longer the upgrading one, after ten backs at most.
			for (int i = 0; i < 10 && GameFixture.run_until(() => screens.debug_get_top_screen() is ScreenCardUpgrading && !screens.debug_get_top_screen().InputDisabled && !screens.IsTransitioning, 5f); i++)
			{
				GameFixture.click(() => screens.navigate_backwards());
			}
			Assert.True(GameFixture.run_until(() => !(screens.debug_get_top_screen() is ScreenCardUpgrading) && !screens.IsTransitioning), "upgrading screen not closed");
		}

		/// <summary>Enough copies and gold for the card's next level.</summary>
		static void ready_to_upgrade(CardInventory card)
		{
			if (card.Count < card.UpgradeRequirement)
			{
				int count = card.UpgradeRequirement;
				// Awards the difference: 3 copies against a requirement of 10 awards 7.
				GameFixture.click(() => card.debug_award_card(count - card.Count));
				Assert.True(GameFixture.run_until(() => card.Count >= count), "no copies awarded");
			}
			if (GameFixture.soft() < card.Cost.Amount)
			{
				// Tops gold up to the exact price, so a later test can compute precise shortfalls.
				GameFixture.award(PlayerResourceType.CurrencySoft, card.Cost.Amount - GameFixture.soft());
			}
		}

		/// <summary>A card the player lacks, awarded by the server's debug call and added as the game adds cards it receives.</summary>
		internal static void award_new_card(string id)
		{
			Dictionary<string, object> query = new Dictionary<string, object>() { { "card_id", id }, { "amount", 1 } };
			GameFixture.click(() => RESTfulServerCallManager.send(RESTfulActionType.DebugCardsAwardCards, query, x =>
			{
				RESTfulServerCallBase call = x as RESTfulServerCallBase;
				// The response's card_info goes in under the card ID, as the game applies received
				// cards, so the client inventory shows it without a reload.
				Main.CardManager.apply_inventory_data(new Dictionary<string, object>() { { id, call.ResponseData["card_info"] } });
			}));
			Assert.True(GameFixture.run_until(() => Main.CardManager.Inventory.ContainsKey(id)), "card not awarded");
		}

		/// <summary>Once multiplayer is unlocked, home's battle button asks for 10 cards: those missing, awarded as award_new_card does.</summary>
		internal static void award_cards_for_battle()
		{
			// Before the multiplayer unlock, the battle button asks for no cards.
			if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>())
			{
				return;
			}
			// Awards only the shortfall: 7 owned non-tower cards award 3, and 12 owned award none.
			foreach (CardDefinitionExteneralBase card in Main.CardManager.DefinitionsExternal.Values.Where(x => x.ShowInInventory && x.CardType != CardType.Tower && !Main.CardManager.Inventory.ContainsKey(x.BaseID)).Take(System.Math.Max(0, 10 - Main.CardManager.InventoryCountNonTower)).ToList())
			{
				award_new_card(card.BaseID);
			}
		}

		static List<string> server_deck(Deck deck)
		{
			// The server keeps each deck as a list of card ID strings under Decks[deck ID].
			return GameFixture.server_player()["Decks"][deck.ID].AsArray().Select(x => (string)x).ToList();
		}

		static object field(object target, string name)
		{
			// A misspelled field name yields a null FieldInfo and fails here with a
			// NullReferenceException.
			return target.GetType().GetField(name, FIELDS).GetValue(target);
		}
	}
}
