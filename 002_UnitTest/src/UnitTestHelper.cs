using System.Collections;

/// <summary>
/// Shared fixtures for the in-game unit tests.
/// </summary>
public static class UnitTestHelper
{
	private const string KEY_INVENTORY = "inventory";

	/// <summary>
	/// The card definitions as the server answers them: the cards of the test battles, with the
	/// stats and mana costs that the cases expect.
	/// </summary>
	private const string CARD_DEFINITIONS_JSON = @"{
    ""version"": ""0.055"",
    ""card_list"": {
      ""U1001"": {
        ""card_type"": ""unit"",
        ""name"": ""U1001"",
        ""description_primary"": """",
        ""flavor_text"": """",
        ""rarity"": ""common"",
        ""mana_cost"": 1,
        ""max_card_levels"": 13,
        ""show_card"": true,
        ""hp_base"": [ 4 ],
        ""attack_damage"": { ""all"": [ 1 ] },
        ""attack_range"": [ 1 ],
        ""move_range"": [ 4 ],
        ""deploy_location"": ""FrontField"",
        ""deploy_range"": [ 1 ]
      },
      ""U1002"": {
        ""card_type"": ""unit"",
        ""name"": ""Deadeye"",
        ""description_primary"": """",
        ""flavor_text"": """",
        ""rarity"": ""common"",
        ""mana_cost"": 2,
        ""max_card_levels"": 13,
        ""show_card"": true,
        ""hp_base"": [ 3 ],
        ""attack_damage"": { ""all"": [ 2 ] },
        ""attack_range"": [ 2 ],
        ""move_range"": [ 3 ],
        ""deploy_location"": ""FrontField"",
        ""deploy_range"": [ 1 ],
        ""unit_resource_name"": ""UnitGoblinShortbow00""
      },
      ""U1003"": {
        ""card_type"": ""unit"",
        ""name"": ""Knight"",
        ""description_primary"": """",
        ""flavor_text"": """",
        ""rarity"": ""common"",
        ""mana_cost"": 3,
        ""max_card_levels"": 13,
        ""show_card"": true,
        ""hp_base"": [ 6 ],
        ""attack_damage"": { ""all"": [ 2 ] },
        ""attack_range"": [ 1 ],
        ""move_range"": [ 2 ],
        ""deploy_location"": ""FrontField"",
        ""deploy_range"": [ 1 ]
      },
      ""U9999"": {
        ""card_type"": ""unit"",
        ""name"": ""Tower"",
        ""description_primary"": """",
        ""flavor_text"": """",
        ""rarity"": ""common"",
        ""mana_cost"": 0,
        ""max_card_levels"": 1,
        ""show_card"": false,
        ""hp_base"": [ 28 ],
        ""attack_damage"": { ""all"": [ 0 ] },
        ""attack_range"": [ -1 ],
        ""move_range"": [ 0 ],
        ""deploy_location"": ""Tower"",
        ""deploy_range"": [ 0 ],
        ""unit_resource_name"": ""TowerSteadyShot00""
      },
      ""S1002"": {
        ""card_type"": ""spell"",
        ""name"": ""S1002"",
        ""description_primary"": """",
        ""flavor_text"": """",
        ""rarity"": ""common"",
        ""mana_cost"": 3,
        ""max_card_levels"": 13,
        ""show_card"": true,
        ""target_type"": ""opponentAny"",
        ""target_count"": [ 1 ]
      },
      ""T1001"": {
        ""card_type"": ""tower"",
        ""name"": ""Inner Fire"",
        ""description_primary"": """",
        ""flavor_text"": """",
        ""rarity"": ""common"",
        ""mana_cost"": 1,
        ""max_card_levels"": 13,
        ""show_card"": true,
        ""target_type"": ""opponentAny"",
        ""target_count"": [ 1 ],
        ""target_range"": [ 5 ],
        ""tower_health"": [ 0 ]
      }
    }
  }";

	/// <summary>
	/// The card inventory as the server answers it: U1001 at level 1 with two copies owned.
	/// </summary>
	private const string CARD_INVENTORY_JSON = @"{
    ""inventory"": {
      ""U1001"": {
        ""level"": 1,
        ""amount"": 2,
        ""next_card_level_info"": {
          ""amount"": 2,
          ""currencies"": [
            { ""type"": ""soft"", ""amount"": 5 }
          ],
          ""currentCardLevel"": 1,
          ""card_level_rewards"": { ""xp"": 4 }
        }
      }
    }
  }";

	/// <summary>
	/// A card manager loaded from the fixed definitions and inventory, skipping the card assets.
	/// Server calls go to the fake call list, which the cases shut down after each test.
	/// </summary>
	public static CardManager setup_card_manager()
	{
		RESTfulServerCallManager.setup(true);

		CardManager card_manager = new CardManager();
		card_manager.setup();
		card_manager.setup_card_definitions(CARD_DEFINITIONS_JSON.dictionary_from_json(), true);
		card_manager.apply_inventory_data(CARD_INVENTORY_JSON.dictionary_from_json()[KEY_INVENTORY] as IDictionary);
		return card_manager;
	}
}
