/*
 * Unit tests for a card manager built by UnitTestHelper. They check its version, the cards it
 * resolves and their fields, and an upgrade round trip through the fake server call list. Each
 * test gets a new manager from setup, and shutdown clears both the server call manager and the
 * card manager.
 */
using UnityEngine;

using UnitTest;

public class UnitTestCardManager : TestCase
{
	/// <summary>
	/// Canned upgrade reply for U1001. Its card_info level of 2 and amount of 0 are the values
	/// test_upgrade_card expects after the reply is applied.
	/// </summary>
	private const string UPGRADE_RESPONSE_JSON = "{\n    \"success\": true,\n    \"data\": {\n      \"card_id\": \"U1001\",\n      \"card_info\": {\n        \"level\": 2,\n        \"amount\": 0,\n        \"next_card_level_info\": {\n          \"amount\": \"4\",\n          \"currencies\": [\n            { \"type\": \"soft\", \"amount\": \"20\" }\n          ],\n          \"currentCardLevel\": 2,\n          \"card_level_rewards\": { \"xp\": \"5\" }\n        }\n      },\n      \"currencies\": {\n        \"soft\": 135,\n        \"gems\": 20\n      },\n      \"leveling\": {\n          \"level\": 1,\n          \"xp\": 8,\n          \"next_level_xp\": 20,\n          \"incremental_xp\": 8,\n          \"for_next_level_xp\": 20,\n          \"tower_hp\": 15,\n          \"level_up_data\": []\n      },\n      \"rewards_awarded\": { \"xp\": 4 }\n    }\n  }";

	private CardManager m_card_manager;

	public override void setup()
	{
		m_card_manager = UnitTestHelper.setup_card_manager();
	}

	public override void shutdown()
	{
		RESTfulServerCallManager.shutdown();
		m_card_manager.shutdown();
		m_card_manager = null;
	}

	[UnitTestMethod]
	public void test_version()
	{
		Assert.isEqual(m_card_manager.Version, "0.055");
	}

	[UnitTestMethod]
	public void test_contains_cards()
	{
		Assert.isEqual(6, m_card_manager.DefinitionsExternal.Count);
		Assert.isTrue(m_card_manager.get_card_reference("U1001", 1) != null);
		Assert.isTrue(m_card_manager.get_card_reference("U1002", 1) != null);
		Assert.isTrue(m_card_manager.get_card_reference("S1002", 1) != null);
		Assert.isTrue(m_card_manager.get_card_reference("T1001", 1) != null);

		var card_1 = m_card_manager.get_card_reference("U1001", 1) as CardReferenceUnit;
		var card_2 = m_card_manager.get_card_reference("U1002", 1) as CardReferenceUnit;
		var spell = m_card_manager.get_card_reference("S1002", 1) as CardReferenceSpell;
		var tower = m_card_manager.get_card_reference("T1001", 1) as CardReferenceTower;

		Assert.isNotNull(card_1);
		Assert.isNotNull(card_2);
		Assert.isNotNull(spell);
		Assert.isNotNull(tower);

		// Casting the enum to int pins the numeric values of the card types, so a reordered enum
		// fails here.
		Assert.isEqual(1, (int)card_1.CardType);
		Assert.isEqual(2, (int)spell.CardType);
		Assert.isEqual(3, (int)tower.CardType);

		Assert.isEqual("U1001", card_1.BaseID);
		Assert.isEqual(1, card_1.AttackRange);
		Assert.isEqual(4, card_1.MoveRange);

		Assert.isEqual("U1001_L1", card_1.ToString());
		Assert.isEqual(2, card_2.AttackRange);
	}

	[UnitTestMethod]
	public void test_upgrade_card()
	{
		string card_id = "U1001";

		// Relies on the fixture inventory holding U1001 at level 1 with two copies. The
		// TryGetValue return keeps the test from using a null entry if the assert above does not
		// end it.
		Assert.isTrue(m_card_manager.Inventory.ContainsKey(card_id));

		CardInventory card_inventory = null;
		if (!m_card_manager.Inventory.TryGetValue(card_id, out card_inventory))
		{
			return;
		}

		Assert.isEqual(1, card_inventory.Level);
		Assert.isEqual(2, card_inventory.Count);

		m_card_manager.upgrade(card_inventory);

		// upgrade is expected to queue a CardsUpgrade request in the fake call list. Replying with
		// the canned response should move the inventory from level 1 with 2 copies to level 2 with
		// 0.
		var call = RESTfulServerCallManager.FakeCallList.first();
		Assert.isNotNull(call);
		if (call == null)
		{
			return;
		}

		Assert.isEqual((int)RESTfulActionType.CardsUpgrade, (int)call.ActionType);

		var response = UPGRADE_RESPONSE_JSON.dictionary_from_json();
		call.reply(response);

		Assert.isEqual(2, card_inventory.Level);
		Assert.isEqual(0, card_inventory.Count);
	}
}
