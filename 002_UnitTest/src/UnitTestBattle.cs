/*
 * Drives the Battle class through its whole life without a real server. Each test builds a Battle
 * around a fake Socket.IO adapter. It then either calls the Battle's player actions or injects
 * server events through the fake, and checks the resulting BattleState, the requests sent out and
 * the events raised. setup subscribes recording listeners to static Battle and adapter events;
 * those listeners copy their arguments into fields that the assertions read back. shutdown quits
 * the battle and removes every subscription. The JSON constants are canned server payloads, and
 * within a test the order of injected events matters because each step is checked against the
 * state the previous one left.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnitTest;

/// <summary>
/// Every test works on the Battle that setup creates. A test therefore starts from a Battle that
/// test_battle expects to be Offline, with no players until a battle_initialized or
/// battle_reconnect payload is injected. The helpers near the end of the class bring that Battle to
/// Ready and apply a chosen game state. The listeners after them turn static event traffic into
/// plain fields that the assertions can inspect.
/// </summary>
public class UnitTestBattle : TestCase
{
	/// <summary>
	/// Must equal the opponent's key under data.players and the owner_id of the tower on tile 27 in
	/// every payload below. The tests compare get_player(Enemy).ID and PlayerActive.ID against this
	/// string, so renaming the player in the JSON without changing this constant breaks those
	/// checks.
	/// </summary>
	private const string ENEMY_BATTLE_ID = "player_2";
	/// <summary>
	/// Passed to the Battle constructor in setup, and the tests expect the player with this id to
	/// come back as BattlePlayerType.Local. It matches player_1, who owns unit 4 and the tower on
	/// tile 7 and is the triggered_by of EMOTE_LOCAL_JSON. Keep all of these in step when editing
	/// the payloads.
	/// </summary>
	private const string LOCAL_BATTLE_ID = "player_1";

	/// <summary>
	/// Payload for battle_initialized, and for battle_reconnect in test_battle_reconnect. It sets
	/// game version 1, round 0, player_1 active with mana 1 and board_side right, and two towers of
	/// max_hp 28 on tiles 7 (player_1) and 27 (player_2). Later checks lean on these numbers:
	/// GameStateVersion 1, local mana 1 before a turn ends, MaxHP 28 in test_damage_intensity, and
	/// IsBoardInverted true. Only player_1's entry carries active_cards.
	/// </summary>
	private const string BATTLE_INITIALIZED_JSON = @"{
    ""data"": {
      ""players"": {
        ""player_1"": {
          ""id"": ""player_1"",
          ""name"": ""Player 1"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": true,
          ""board_side"": ""right"",
          ""active_cards"": [],
        },
        ""player_2"": {
          ""id"": ""player_2"",
          ""name"": ""Player 2"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": false,
          ""board_side"": ""left"",
        }
      },
      ""game"": {
        ""version"": 1,
        ""active_player_id"": ""player_1"",
        ""round"" : 0,
        ""board"" : {
          ""arena_id"": 1,
          ""tiles"": [
            {
              ""position"": 7,
              ""effects"": [],
              ""unit"": {
                ""id"": 2,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_1"",
                ""position"": 7,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 27 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            },
            {
              ""position"": 27,
              ""effects"": [],
              ""unit"": {
                ""id"": 3,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_2"",
                ""position"": 27,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 7 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            }
          ]
        }
      }
    }
  }";

	/// <summary>
	/// Payload for battle_over that names player_1 as winner_id and player_2 as loser_id.
	/// test_battle_over expects the winner handed to on_battle_over_event to be the same object as
	/// the local BattlePlayer. winner_id therefore has to stay equal to LOCAL_BATTLE_ID for that
	/// test to pass.
	/// </summary>
	private const string BATTLE_OVER_JSON = @"{
    ""player_id"": ""player_1"",
    ""triggered_by"": """",
    ""socket_event_id"": """",
    ""request"": { },
    ""name"": ""battle_over"",
    ""message"": null,
    ""data"": {
        ""results"": {
            ""loser_id"": ""player_2"",
            ""winner_id"": ""player_1"",
            ""battle_duration"": 410,
            ""battle_last_round"": 3,
            ""matched_on_rule"": null
        }
    },
    ""err"": null,
    ""latency_ms"": 9,
    ""datetime"": ""2017-10-10T18:52:07.371Z""
  }";

	/// <summary>
	/// Payload for cancel_match. test_cancel_match only checks that a quit with CancelledSelf
	/// follows its arrival, so none of these fields is read by any assertion in this class.
	/// </summary>
	private const string CANCEL_MATCH_JSON = @"{
    ""_type"": 9999,
    ""_type_name"": ""INVALID"",
    ""request"": null,
    ""latency_ms"": 261,
    ""datetime"": ""2017-10-09T22:03:24.632Z""
  }";

	/// <summary>
	/// Reply to the cardPlay request, injected as card_play_complete. The request block repeats
	/// base_id U1002, card_level 1 and positions [2]. The game block is version 3 and puts a
	/// Deadeye with id 4 on tile 2. events holds two entries, card_play and unitSpawn.
	/// test_play_card feeds it in as a string. test_preview parses it, adds request.preview and
	/// overwrites socket_event_id with the id of its own request.
	/// </summary>
	private const string CARD_PLAY_JSON= @"{
    ""player_id"": ""player_1"",
    ""triggered_by"": ""player_1"",
    ""socket_event_id"": ""player_1_5"",
    ""request"": {
        ""base_id"": ""U1002"",
        ""card_level"": 1,
        ""positions"": [
            2
        ],
        ""socket_event_id"": ""player_1_5"",
        ""handler_name"": ""cardPlay"",
        ""complete_handler_name"": ""cardPlayComplete""
    },
    ""name"": ""card_play_complete"",
    ""message"": null,
    ""data"": {
        ""players"": {
            ""player_1"": {
                ""id"": ""player_1"",
                ""name"": ""Player 1"",
                ""mana"": 88,
                ""has_mana_coin"": false,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""left"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 27 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": true
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 100,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 0,
                ""opponent_trophies"": 61,
                ""active_cards"": [ {}, {}, {}, {} ],
                ""mulliganed"": true
            },
            ""player_2"": {
                ""id"": ""player_2"",
                ""name"": ""Player 2"",
                ""mana"": 0,
                ""has_mana_coin"": true,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""right"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 7 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 131.99844554891,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 61,
                ""opponent_trophies"": 0
            }
        },
        ""game"": {
            ""version"": 3,
            ""pause_game"": false,
            ""round"": 0,
            ""active_player_id"": ""player_1"",
            ""first_player_id"": ""player_1"",
            ""show_mulligan"": false,
            ""mulligan_number_of_cards"": 2,
            ""turn_timer_left"": 523922,
            ""board"": {
                ""arena_id"": null,
                ""board_layout"": { ""x"": 7, ""y"": 5 },
                ""board_name"": ""Area1"",
                ""tiles"": [
                    {
                        ""position"": 2,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 4,
                            ""name"": ""Deadeye"",
                            ""base_id"": ""U1002"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U1002_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_1"",
                            ""position"": 2,
                            ""hp"": 3,
                            ""max_hp"": 3,
                            ""attack_range"": 2,
                            ""orig_attack_range"": 2,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 3,
                            ""orig_move_range"": 3,
                            ""move_count"": 1,
                            ""orig_move_count"": 1,
                            ""unit_type"": 2,
                            ""valid_move_positions"": [ 0, 1, 3, 4, 5, 6, 8, 9, 11, 12, 13, 17 ],
                            ""valid_move_paths"": [
                                { ""0"": 1, ""1"": 0 },
                                { ""0"": 1 },
                                { ""0"": 3 },
                                { ""0"": 3, ""1"": 4 },
                                { ""0"": 7, ""1"": 6, ""2"": 5 },
                                { ""0"": 7, ""1"": 6 },
                                { ""0"": 7, ""1"": 8 },
                                { ""0"": 7, ""1"": 8, ""2"": 9 },
                                { ""0"": 7, ""1"": 12, ""2"": 11 },
                                { ""0"": 7, ""1"": 12 },
                                { ""0"": 7, ""1"": 12, ""2"": 13 },
                                { ""0"": 7, ""1"": 12, ""2"": 17 }
                            ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [
                                {
                                    ""attack_position"": ""27"",
                                    ""move_position"": 17
                                }
                            ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                            ""unit_resource_name"": ""UnitGoblinShortbow00"",
                            ""attack_damage"": {
                                ""values"": { ""all"": 2 },
                                ""value_bonus"": 0
                            },
                            ""goal_move_to_position"": -1
                        }
                    },
                    {
                        ""position"": 7,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 2,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_1"",
                            ""position"": 7,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 27 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    },
                    {
                        ""position"": 27,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 3,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_2"",
                            ""position"": 27,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 7 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    }
                ]
            }
        },
        ""events"": [
            {
                ""name"": ""card_play"",
                ""data"": {
                    ""id"": ""U1002_L1"",
                    ""card_id"": ""U1002"",
                    ""card_level"": 1,
                    ""positions"": [ 2 ]
                },
                ""event_id"": 6
            },
            {
                ""name"": ""unitSpawn"",
                ""parent_id"": 6,
                ""data"": {
                    ""unit_id"": 4,
                    ""lvl_id"": ""U1002_L1"",
                    ""base_id"": ""U1002"",
                    ""card_id"": ""U1002"",
                    ""level"": 1,
                    ""position"": 2,
                    ""name"": ""Deadeye"",
                    ""valid_move_positions"": [ 0, 1, 3, 4, 5, 6, 8, 9, 11, 12, 13, 17 ],
                    ""valid_attack_positions"": [ ],
                    ""valid_move_attack_positions"": [ ]
                },
                ""event_id"": 7
            }
        ]
    }
  }";

	/// <summary>
	/// Echo of an emote with triggered_by player_2 and the id TEST_emote_1, the same id test_emote
	/// sends. After it arrives, the emote listener should report the enemy BattlePlayer with that
	/// id.
	/// </summary>
	private const string EMOTE_ENEMY_JSON = @"{
    ""data"": { ""emote"": ""TEST_emote_1"" },
    ""triggered_by"": ""player_2"",
    ""request"":{}
  }";

	/// <summary>
	/// The same emote echoed back with triggered_by player_1. test_emote expects no emote event for
	/// it, because the local emote was already reported when send_emote ran.
	/// </summary>
	private const string EMOTE_LOCAL_JSON = @"{
    ""data"": { ""emote"": ""TEST_emote_1"" },
    ""triggered_by"": ""player_1"",
    ""request"":{}
  }";

	/// <summary>
	/// An empty data and request shell for events whose name is all that matters:
	/// player_ready_complete, turn_end_paused, opponent_disconnect and opponent_reconnect. It is
	/// parsed into a dictionary before use.
	/// </summary>
	private const string EMPTY_EVENT_JSON = @"{
    ""data"": {},
    ""request"": {}
  }";

	/// <summary>
	/// Game state at version 4, the board after the move. Unit 4 (player_1) stands on tile 17 with
	/// move_count 0, attack_count 1 and valid_attack_positions [27], and both towers have 28 hp. In
	/// test_attack this makes only the enemy tower on 27 attackable. test_check_game_state uses its
	/// version 4 as the newer state fetched after battleGet.
	/// </summary>
	private const string GAME_STATE_ATTACK_JSON = @"{
    ""data"": {
      ""players"": {
          ""player_1"": {
              ""id"": ""player_1"",
              ""name"": ""Player 1"",
              ""mana"": 88,
              ""has_mana_coin"": false,
              ""bonus_mana_applied"": 0,
              ""mana_hoard"": 0,
              ""board_side"": ""left"",
              ""tower_ability"": {
                  ""id"": ""T1001_L1"",
                  ""base_id"": ""T1001"",
                  ""card_name"": ""Inner Fire"",
                  ""card_level"": 1,
                  ""mana_cost"": 1,
                  ""valid_target_positions"": [ 27 ],
                  ""valid_deploy_positions"": [],
                  ""playable"": true
              },
              ""tower_attack_count"": 1,
              ""clan_name"": """",
              ""country"": ""US"",
              ""region"": ""NA"",
              ""language"": ""us-en"",
              ""true_skill"": 100,
              ""shop_booster"": 0,
              ""vip_level"": 0,
              ""daily_drop_count"": 0,
              ""game_drop_count"": 0,
              ""trophies"": 0,
              ""opponent_trophies"": 61,
              ""active_cards"": [ {}, {}, {}, {} ],
              ""mulliganed"": true
          },
          ""player_2"": {
              ""id"": ""player_2"",
              ""name"": ""Player 2"",
              ""mana"": 0,
              ""has_mana_coin"": true,
              ""bonus_mana_applied"": 0,
              ""mana_hoard"": 0,
              ""board_side"": ""right"",
              ""tower_ability"": {
                  ""id"": ""T1001_L1"",
                  ""base_id"": ""T1001"",
                  ""card_name"": ""Inner Fire"",
                  ""card_level"": 1,
                  ""mana_cost"": 1,
                  ""valid_target_positions"": [ 7 ],
                  ""valid_deploy_positions"": [],
                  ""playable"": false
              },
              ""tower_attack_count"": 1,
              ""clan_name"": """",
              ""country"": ""US"",
              ""region"": ""NA"",
              ""language"": ""us-en"",
              ""true_skill"": 131.99844554891,
              ""shop_booster"": 0,
              ""vip_level"": 0,
              ""daily_drop_count"": 0,
              ""game_drop_count"": 0,
              ""trophies"": 61,
              ""opponent_trophies"": 0
          }
      },
      ""game"": {
          ""version"": 4,
          ""pause_game"": false,
          ""round"": 0,
          ""active_player_id"": ""player_1"",
          ""first_player_id"": ""player_1"",
          ""show_mulligan"": false,
          ""mulligan_number_of_cards"": 2,
          ""turn_timer_left"": 504170,
          ""board"": {
              ""arena_id"": null,
              ""board_layout"": { ""x"": 7, ""y"": 5 },
              ""board_name"": ""Area1"",
              ""tiles"": [
                  {
                      ""position"": 7,
                      ""effects"": [],
                      ""unit"": {
                          ""id"": 2,
                          ""name"": ""Tower"",
                          ""base_id"": ""U9999"",
                          ""card_level"": 1,
                          ""lvl_id"": ""U9999_L1"",
                          ""effects"": [],
                          ""owner_id"": ""player_1"",
                          ""position"": 7,
                          ""hp"": 28,
                          ""max_hp"": 28,
                          ""attack_range"": -1,
                          ""orig_attack_range"": -1,
                          ""attack_count"": 1,
                          ""orig_attack_count"": 1,
                          ""move_range"": 0,
                          ""orig_move_range"": 0,
                          ""move_count"": 0,
                          ""orig_move_count"": 0,
                          ""unit_type"": 3,
                          ""valid_move_positions"": [],
                          ""valid_move_paths"": [],
                          ""valid_attack_positions"": [],
                          ""nearby_taunter_positions"": [],
                          ""attack_blocked_by_taunter_positions"": [],
                          ""valid_move_attack_positions"": [],
                          ""valid_deploy_positions"": [],
                          ""valid_target_positions"": [ 27 ],
                          ""is_move_enabled"": true,
                          ""is_attack_enabled"": true,
                          ""playable"": true,
                          ""card_resource_name"": ""CardTowerSteadyShot"",
                          ""unit_resource_name"": ""TowerSteadyShot00"",
                          ""tower_ability_id"": ""T1001_L1"",
                          ""tower_ability_base_id"": ""T1001""
                      }
                  },
                  {
                      ""position"": 17,
                      ""effects"": [],
                      ""unit"": {
                          ""id"": 4,
                          ""name"": ""Deadeye"",
                          ""base_id"": ""U1002"",
                          ""card_level"": 1,
                          ""lvl_id"": ""U1002_L1"",
                          ""effects"": [],
                          ""owner_id"": ""player_1"",
                          ""position"": 17,
                          ""hp"": 3,
                          ""max_hp"": 3,
                          ""attack_range"": 2,
                          ""orig_attack_range"": 2,
                          ""attack_count"": 1,
                          ""orig_attack_count"": 1,
                          ""move_range"": 3,
                          ""orig_move_range"": 3,
                          ""move_count"": 0,
                          ""orig_move_count"": 1,
                          ""unit_type"": 2,
                          ""valid_move_positions"": [],
                          ""valid_move_paths"": [],
                          ""valid_attack_positions"": [ 27 ],
                          ""nearby_taunter_positions"": [],
                          ""attack_blocked_by_taunter_positions"": [],
                          ""valid_move_attack_positions"": [],
                          ""valid_deploy_positions"": [],
                          ""valid_target_positions"": [],
                          ""is_move_enabled"": true,
                          ""is_attack_enabled"": true,
                          ""playable"": true,
                          ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                          ""unit_resource_name"": ""UnitGoblinShortbow00"",
                          ""attack_damage"": {
                              ""values"": { ""all"": 2 },
                              ""value_bonus"": 0
                          },
                          ""goal_move_to_position"": -1
                      }
                  },
                  {
                      ""position"": 27,
                      ""effects"": [],
                      ""unit"": {
                          ""id"": 3,
                          ""name"": ""Tower"",
                          ""base_id"": ""U9999"",
                          ""card_level"": 1,
                          ""lvl_id"": ""U9999_L1"",
                          ""effects"": [],
                          ""owner_id"": ""player_2"",
                          ""position"": 27,
                          ""hp"": 28,
                          ""max_hp"": 28,
                          ""attack_range"": -1,
                          ""orig_attack_range"": -1,
                          ""attack_count"": 1,
                          ""orig_attack_count"": 1,
                          ""move_range"": 0,
                          ""orig_move_range"": 0,
                          ""move_count"": 0,
                          ""orig_move_count"": 0,
                          ""unit_type"": 3,
                          ""valid_move_positions"": [],
                          ""valid_move_paths"": [],
                          ""valid_attack_positions"": [],
                          ""nearby_taunter_positions"": [],
                          ""attack_blocked_by_taunter_positions"": [],
                          ""valid_move_attack_positions"": [],
                          ""valid_deploy_positions"": [],
                          ""valid_target_positions"": [ 7 ],
                          ""is_move_enabled"": true,
                          ""is_attack_enabled"": true,
                          ""playable"": true,
                          ""card_resource_name"": ""CardTowerSteadyShot"",
                          ""unit_resource_name"": ""TowerSteadyShot00"",
                          ""tower_ability_id"": ""T1001_L1"",
                          ""tower_ability_base_id"": ""T1001""
                      }
                  }
              ]
          }
      }
    }
  }";

	/// <summary>
	/// Game state at version 3, the board before the move. Unit 4 stands on tile 2 with move_count
	/// 1, and its valid_move_positions include 17 but not 10. That split is what makes the first
	/// move in test_move fail and the second succeed.
	/// </summary>
	private const string GAME_STATE_MOVE_JSON = @"{
    ""data"": {
        ""players"": {
            ""player_1"": {
                ""id"": ""player_1"",
                ""name"": ""Player 1"",
                ""mana"": 88,
                ""has_mana_coin"": false,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""left"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 27 ],
                    ""valid_deploy_positions"": [],
                    ""playable"": true
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 100,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 0,
                ""opponent_trophies"": 61,
                ""active_cards"": [ {}, {}, {}, {} ],
                ""mulliganed"": true
            },
            ""player_2"": {
                ""id"": ""player_2"",
                ""name"": ""Player 2"",
                ""mana"": 0,
                ""has_mana_coin"": true,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""right"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 7 ],
                    ""valid_deploy_positions"": [],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 131.99844554891,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 61,
                ""opponent_trophies"": 0
            }
        },
        ""game"": {
            ""version"": 3,
            ""pause_game"": false,
            ""round"": 0,
            ""active_player_id"": ""player_1"",
            ""first_player_id"": ""player_1"",
            ""show_mulligan"": false,
            ""mulligan_number_of_cards"": 2,
            ""turn_timer_left"": 523922,
            ""board"": {
                ""arena_id"": null,
                ""board_layout"": { ""x"": 7, ""y"": 5 },
                ""board_name"": ""Area1"",
                ""tiles"": [
                    {
                        ""position"": 2,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 4,
                            ""name"": ""Deadeye"",
                            ""base_id"": ""U1002"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U1002_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_1"",
                            ""position"": 2,
                            ""hp"": 3,
                            ""max_hp"": 3,
                            ""attack_range"": 2,
                            ""orig_attack_range"": 2,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 3,
                            ""orig_move_range"": 3,
                            ""move_count"": 1,
                            ""orig_move_count"": 1,
                            ""unit_type"": 2,
                            ""valid_move_positions"": [ 0, 1, 3, 4, 5, 6, 8, 9, 11, 12, 13, 17 ],
                            ""valid_move_paths"": [
                                { ""0"": 1, ""1"": 0 },
                                { ""0"": 1 },
                                { ""0"": 3 },
                                { ""0"": 3, ""1"": 4 },
                                { ""0"": 7, ""1"": 6, ""2"": 5 },
                                { ""0"": 7, ""1"": 6 },
                                { ""0"": 7, ""1"": 8 },
                                { ""0"": 7, ""1"": 8, ""2"": 9 },
                                { ""0"": 7, ""1"": 12, ""2"": 11 },
                                { ""0"": 7, ""1"": 12 },
                                { ""0"": 7, ""1"": 12, ""2"": 13 },
                                { ""0"": 7, ""1"": 12, ""2"": 17 }
                            ],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [
                                {
                                    ""attack_position"": ""27"",
                                    ""move_position"": 17
                                }
                            ],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                            ""unit_resource_name"": ""UnitGoblinShortbow00"",
                            ""attack_damage"": {
                                ""values"": { ""all"": 2 },
                                ""value_bonus"": 0
                            },
                            ""goal_move_to_position"": -1
                        }
                    },
                    {
                        ""position"": 7,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 2,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_1"",
                            ""position"": 7,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [],
                            ""valid_move_paths"": [],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [ 27 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    },
                    {
                        ""position"": 27,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 3,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_2"",
                            ""position"": 27,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [],
                            ""valid_move_paths"": [],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [ 7 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    }
                ]
            }
        }
    }
  }";

	/// <summary>
	/// Game state in which the local player has mana 2. Its active_cards list starts with U1002
	/// (mana_cost 2, playable, deploy positions 0 to 4) and U1003 (mana_cost 3, not playable),
	/// followed by two empty objects. test_play_card and test_preview take the first hand card and
	/// deploy it on tile 2. U1003 is the card that runs out of mana, and U1001, which is absent
	/// from the hand, is the invalid one.
	/// </summary>
	private const string GAME_STATE_PLAY_CARD = @"{
    ""data"": {
        ""players"": {
            ""player_1"": {
                ""id"": ""player_1"",
                ""name"": ""Player 1"",
                ""mana"": 2,
                ""has_mana_coin"": false,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""left"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 27 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 100,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 0,
                ""opponent_trophies"": 61,
                ""active_cards"": [
                    {
                        ""id"": ""U1002_L1"",
                        ""base_id"": ""U1002"",
                        ""card_name"": ""Deadeye"",
                        ""card_level"": 1,
                        ""mana_cost"": 2,
                        ""valid_target_positions"": [ ],
                        ""valid_deploy_positions"": [ 0, 1, 2, 3, 4 ],
                        ""playable"": true
                    },
                    {
                        ""id"": ""U1003_L1"",
                        ""base_id"": ""U1003"",
                        ""card_name"": ""Knight"",
                        ""card_level"": 1,
                        ""mana_cost"": 3,
                        ""valid_target_positions"": [ ],
                        ""valid_deploy_positions"": [ 0, 1, 2, 3, 4 ],
                        ""playable"": false
                    },
                    {},
                    {}
                ],
                ""mulliganed"": false
            },
            ""player_2"": {
                ""id"": ""player_2"",
                ""name"": ""Player 2"",
                ""mana"": 0,
                ""has_mana_coin"": true,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""right"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 7 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 131.99844554891,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 61,
                ""opponent_trophies"": 0
            }
        },
        ""game"": {
            ""version"": 1,
            ""pause_game"": false,
            ""round"": -1,
            ""active_player_id"": ""player_1"",
            ""first_player_id"": ""player_1"",
            ""show_mulligan"": true,
            ""mulligan_number_of_cards"": 2,
            ""turn_timer_left"": 0,
            ""board"": {
                ""arena_id"": null,
                ""board_layout"": { ""x"": 7, ""y"": 5 },
                ""board_name"": ""Area1"",
                ""tiles"": [
                    {
                        ""position"": 7,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 2,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_1"",
                            ""position"": 7,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 27 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    },
                    {
                        ""position"": 27,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 3,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_2"",
                            ""position"": 27,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 7 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    }
                ]
            }
        }
    }
  }";

	/// <summary>
	/// Game state with the same players and board as GAME_STATE_PLAY_CARD. The differences are that
	/// the hand holds four empty objects and the enemy tower on tile 27 has hp 0 of max_hp 28.
	/// test_battle_over expects IsLocalPlayerWinning to turn true once this state is applied.
	/// </summary>
	private const string GAME_STATE_TOWER_DESTOYED = @"{
    ""data"": {
        ""players"": {
            ""player_1"": {
                ""id"": ""player_1"",
                ""name"": ""Player 1"",
                ""mana"": 2,
                ""has_mana_coin"": false,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""left"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 27 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 100,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 0,
                ""opponent_trophies"": 61,
                ""active_cards"": [ {}, {}, {}, {} ],
                ""mulliganed"": false
            },
            ""player_2"": {
                ""id"": ""player_2"",
                ""name"": ""Player 2"",
                ""mana"": 0,
                ""has_mana_coin"": true,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""right"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 7 ],
                    ""valid_deploy_positions"": [ ],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 131.99844554891,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 61,
                ""opponent_trophies"": 0
            }
        },
        ""game"": {
            ""version"": 1,
            ""pause_game"": false,
            ""round"": -1,
            ""active_player_id"": ""player_1"",
            ""first_player_id"": ""player_1"",
            ""show_mulligan"": true,
            ""mulligan_number_of_cards"": 2,
            ""turn_timer_left"": 0,
            ""board"": {
                ""arena_id"": null,
                ""board_layout"": { ""x"": 7, ""y"": 5 },
                ""board_name"": ""Area1"",
                ""tiles"": [
                    {
                        ""position"": 7,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 2,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_1"",
                            ""position"": 7,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 27 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    },
                    {
                        ""position"": 27,
                        ""effects"": [ ],
                        ""unit"": {
                            ""id"": 3,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [ ],
                            ""owner_id"": ""player_2"",
                            ""position"": 27,
                            ""hp"": 0,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [ ],
                            ""valid_move_paths"": [ ],
                            ""valid_attack_positions"": [ ],
                            ""nearby_taunter_positions"": [ ],
                            ""attack_blocked_by_taunter_positions"": [ ],
                            ""valid_move_attack_positions"": [ ],
                            ""valid_deploy_positions"": [ ],
                            ""valid_target_positions"": [ 7 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    }
                ]
            }
        }
    }
  }";

	/// <summary>
	/// Reply to gameStateVersionGet carrying version 1, equal to the version the battle holds after
	/// init, with 15000 in turn_timer_left. test_check_game_state expects that 15000 to read back
	/// as TurnSecondsRemaining 15, so the timer is taken as milliseconds.
	/// </summary>
	private const string GAME_STATE_VERSION_GET_SAME_VERSION_JSON = @"{
    ""data"": {
      ""version"": 1,
      ""turn_timer_left"": 15000,
    },
    ""request"":{}
  }";

	/// <summary>
	/// The same reply with version 2, one above the local version 1. The test expects this mismatch
	/// to trigger a battleGet request. The local version is not taken from this reply; it changes
	/// only when the game_state that follows is applied.
	/// </summary>
	private const string GAME_STATE_VERSION_GET_NEW_VERSION_JSON = @"{
    ""data"": {
      ""version"": 2,
      ""turn_timer_left"": 15000,
    },
    ""request"":{}
  }";

	/// <summary>
	/// Payload for round_begin. subtest_round_begin expects Round to read 1 after it is applied.
	/// </summary>
	private const string ROUND_BEGIN_JSON = @"{
    ""data"": {""round"":1},
    ""request"":{}
  }";

	/// <summary>
	/// Payload for turn_begin that makes player_1 active, with turn_timer_left 30000, read back as
	/// 30 seconds. Both players keep mana 1, and the board matches BATTLE_INITIALIZED_JSON. It
	/// hands the turn back to the local player in test_end_turn and subtest_turn_begin.
	/// </summary>
	private const string TURN_BEGIN_LOCAL_JSON = @"{
    ""data"": {
      ""game"": {
        ""version"": 1,
        ""active_player_id"": ""player_1"",
        ""round"" : 0,
        ""turn_timer_left"": 30000,
        ""board"" : {
          ""arena_id"": 1,
          ""tiles"": [
            {
              ""position"": 7,
              ""effects"": [],
              ""unit"": {
                ""id"": 2,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_1"",
                ""position"": 7,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 27 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            },
            {
              ""position"": 27,
              ""effects"": [],
              ""unit"": {
                ""id"": 3,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_2"",
                ""position"": 27,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 7 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            }
          ]
        }
      },
      ""players"": {
        ""player_1"": {
          ""id"": ""player_1"",
          ""name"": ""Player 1"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": true,
          ""bonus"": 0,
          ""active_cards"": [],
        },
        ""player_2"": {
          ""id"": ""player_2"",
          ""name"": ""Player 2"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": false,
          ""bonus"": 1,
        }
      }
    }
  }";

	/// <summary>
	/// The same turn_begin payload except that active_player_id is player_2. After it,
	/// IsLocalPlayerTurn is expected false and PlayerActive.ID to equal ENEMY_BATTLE_ID.
	/// </summary>
	private const string TURN_BEGIN_ENEMY_JSON = @"{
    ""data"": {
      ""game"": {
        ""version"": 1,
        ""active_player_id"": ""player_2"",
        ""round"" : 0,
        ""turn_timer_left"": 30000,
        ""board"" : {
          ""arena_id"": 1,
          ""tiles"": [
            {
              ""position"": 7,
              ""effects"": [],
              ""unit"": {
                ""id"": 2,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_1"",
                ""position"": 7,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 27 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            },
            {
              ""position"": 27,
              ""effects"": [],
              ""unit"": {
                ""id"": 3,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_2"",
                ""position"": 27,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 7 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            }
          ]
        }
      },
      ""players"": {
        ""player_1"": {
          ""id"": ""player_1"",
          ""name"": ""Player 1"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": true,
          ""bonus"": 0,
          ""active_cards"": [],
        },
        ""player_2"": {
          ""id"": ""player_2"",
          ""name"": ""Player 2"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": false,
          ""bonus"": 1,
        }
      }
    }
  }";

	/// <summary>
	/// A payload with only a players block, where player_1 has mana 0 against the 1 in
	/// BATTLE_INITIALIZED_JSON. It serves as the data for turn_end_complete, turn_timeout and
	/// debug_timeout_resume_complete. Afterwards the tests expect ManaCurrent to be 0 while the
	/// turn end listener has reported 1.
	/// </summary>
	private const string TURN_END_JSON = @"{
    ""data"": {
      ""players"": {
        ""player_1"": {
          ""id"": ""player_1"",
          ""name"": ""Player 1"",
          ""mana"": 0,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": true,
          ""bonus"": 0,
          ""active_cards"": [],
        },
        ""player_2"": {
          ""id"": ""player_2"",
          ""name"": ""Player 2"",
          ""mana"": 1,
          ""bonus_mana_applied"": 0,
          ""tower_attack_count"": 1,
          ""has_mana_coin"": false,
          ""bonus"": 1,
        }
      }
    }
  }";

	/// <summary>
	/// Reply to unit 4 on tile 17 attacking unit 3 on tile 27, injected as unit_attack_complete. It
	/// carries game version 5. The attacker's attack_count drops from 1 to 0, and the target's hp
	/// drops from 28 to 26 through a damage_amount of 2. events holds two entries: unitAttack, and
	/// unitDamage with parent_id 9 pointing back at it.
	/// </summary>
	private const string UNIT_ATTACK_JSON = @"{
    ""player_id"": ""player_1"",
    ""triggered_by"": ""player_1"",
    ""socket_event_id"": ""player_1_7"",
    ""request"": {
        ""performer"": { ""id"": 4 },
        ""position"": 17,
        ""target"": { ""id"": 3 },
        ""target_position"": 27,
        ""socket_event_id"": ""player_1_7"",
        ""handler_name"": ""unitAttack"",
        ""complete_handler_name"": ""unitAttackComplete""
    },
    ""name"": ""unit_attack_complete"",
    ""message"": null,
    ""data"": {
        ""players"": {
            ""player_1"": {
                ""id"": ""player_1"",
                ""name"": ""Player 1"",
                ""mana"": 88,
                ""has_mana_coin"": false,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""left"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 27 ],
                    ""valid_deploy_positions"": [],
                    ""playable"": true
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 100,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 0,
                ""opponent_trophies"": 61,
                ""active_cards"": [ {}, {}, {}, {} ],
                ""mulliganed"": true
            },
            ""player_2"": {
                ""id"": ""player_2"",
                ""name"": ""Player 2"",
                ""mana"": 0,
                ""has_mana_coin"": true,
                ""bonus_mana_applied"": 0,
                ""mana_hoard"": 0,
                ""board_side"": ""right"",
                ""tower_ability"": {
                    ""id"": ""T1001_L1"",
                    ""base_id"": ""T1001"",
                    ""card_name"": ""Inner Fire"",
                    ""card_level"": 1,
                    ""mana_cost"": 1,
                    ""valid_target_positions"": [ 7 ],
                    ""valid_deploy_positions"": [],
                    ""playable"": false
                },
                ""tower_attack_count"": 1,
                ""clan_name"": """",
                ""country"": ""US"",
                ""region"": ""NA"",
                ""language"": ""us-en"",
                ""true_skill"": 131.99844554891,
                ""shop_booster"": 0,
                ""vip_level"": 0,
                ""daily_drop_count"": 0,
                ""game_drop_count"": 0,
                ""trophies"": 61,
                ""opponent_trophies"": 0
            }
        },
        ""game"": {
            ""version"": 5,
            ""pause_game"": false,
            ""round"": 0,
            ""active_player_id"": ""player_1"",
            ""first_player_id"": ""player_1"",
            ""show_mulligan"": false,
            ""mulligan_number_of_cards"": 2,
            ""turn_timer_left"": 501372,
            ""board"": {
                ""arena_id"": null,
                ""board_layout"": { ""x"": 7, ""y"": 5 },
                ""board_name"": ""Area1"",
                ""tiles"": [
                    {
                        ""position"": 7,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 2,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_1"",
                            ""position"": 7,
                            ""hp"": 28,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [],
                            ""valid_move_paths"": [],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [ 27 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    },
                    {
                        ""position"": 17,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 4,
                            ""name"": ""Deadeye"",
                            ""base_id"": ""U1002"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U1002_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_1"",
                            ""position"": 17,
                            ""hp"": 3,
                            ""max_hp"": 3,
                            ""attack_range"": 2,
                            ""orig_attack_range"": 2,
                            ""attack_count"": 0,
                            ""orig_attack_count"": 1,
                            ""move_range"": 3,
                            ""orig_move_range"": 3,
                            ""move_count"": 0,
                            ""orig_move_count"": 1,
                            ""unit_type"": 2,
                            ""valid_move_positions"": [],
                            ""valid_move_paths"": [],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": false,
                            ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                            ""unit_resource_name"": ""UnitGoblinShortbow00"",
                            ""attack_damage"": {
                                ""values"": { ""all"": 2 },
                                ""value_bonus"": 0
                            },
                            ""goal_move_to_position"": -1
                        }
                    },
                    {
                        ""position"": 27,
                        ""effects"": [],
                        ""unit"": {
                            ""id"": 3,
                            ""name"": ""Tower"",
                            ""base_id"": ""U9999"",
                            ""card_level"": 1,
                            ""lvl_id"": ""U9999_L1"",
                            ""effects"": [],
                            ""owner_id"": ""player_2"",
                            ""position"": 27,
                            ""hp"": 26,
                            ""max_hp"": 28,
                            ""attack_range"": -1,
                            ""orig_attack_range"": -1,
                            ""attack_count"": 1,
                            ""orig_attack_count"": 1,
                            ""move_range"": 0,
                            ""orig_move_range"": 0,
                            ""move_count"": 0,
                            ""orig_move_count"": 0,
                            ""unit_type"": 3,
                            ""valid_move_positions"": [],
                            ""valid_move_paths"": [],
                            ""valid_attack_positions"": [],
                            ""nearby_taunter_positions"": [],
                            ""attack_blocked_by_taunter_positions"": [],
                            ""valid_move_attack_positions"": [],
                            ""valid_deploy_positions"": [],
                            ""valid_target_positions"": [ 7 ],
                            ""is_move_enabled"": true,
                            ""is_attack_enabled"": true,
                            ""playable"": true,
                            ""card_resource_name"": ""CardTowerSteadyShot"",
                            ""unit_resource_name"": ""TowerSteadyShot00"",
                            ""tower_ability_id"": ""T1001_L1"",
                            ""tower_ability_base_id"": ""T1001""
                        }
                    }
                ]
            }
        },
        ""events"": [
            {
                ""name"": ""unitAttack"",
                ""data"": {
                    ""unit_id"": 4,
                    ""unit_position"": 17,
                    ""target_unit_id"": 3,
                    ""target_position"": 27
                },
                ""event_id"": 9
            },
            {
                ""name"": ""unitDamage"",
                ""parent_id"": 9,
                ""data"": {
                    ""target_unit_id"": 3,
                    ""target_position"": 27,
                    ""type"": ""basic"",
                    ""damage_amount"": 2,
                    ""hp_before"": 28,
                    ""hp_new"": 26,
                    ""performer_id"": ""U1002"",
                    ""performer_unit_id"": 4,
                    ""performer_base_id"": ""U1002"",
                    ""performer_level"": 1,
                    ""performer_position"": 17,
                    ""target_method"": ""D"",
                    ""damage_method"": ""D""
                },
                ""event_id"": 10
            }
        ],
        ""performer_id"": 4,
        ""performer_position"": 17,
        ""attacker_attack_count"": 0
    },
    ""err"": null,
    ""latency_ms"": 9,
    ""datetime"": ""2017-10-06T19:05:59.785Z""
    }";

	/// <summary>
	/// Reply to unit 4 moving from tile 2 to tile 17 along path [7, 12, 17], injected as
	/// unit_move_complete. It carries game version 4, new_move_count 0 and a single unitMove entry
	/// in events. In the board it carries, the unit's valid_attack_positions is [27].
	/// </summary>
	private const string UNIT_MOVE_JSON = @"{
    ""player_id"": ""player_1"",
    ""triggered_by"": ""player_1"",
    ""socket_event_id"": ""player_1_6"",
    ""request"": {
      ""unit_id"": 4,
      ""position"": 2,
      ""target_position"": 17,
      ""socket_event_id"": ""player_1_6"",
      ""handler_name"": ""unitMove"",
      ""complete_handler_name"": ""unitMoveComplete""
    },
    ""name"": ""unit_move_complete"",
    ""message"": null,
    ""data"": {
      ""players"": {
          ""player_1"": {
            ""id"": ""player_1"",
            ""name"": ""Player 1"",
            ""mana"": 88,
            ""has_mana_coin"": false,
            ""bonus_mana_applied"": 0,
            ""mana_hoard"": 0,
            ""board_side"": ""left"",
            ""tower_ability"": {
              ""id"": ""T1001_L1"",
              ""base_id"": ""T1001"",
              ""card_name"": ""Inner Fire"",
              ""card_level"": 1,
              ""mana_cost"": 1,
              ""valid_target_positions"": [ 27 ],
              ""valid_deploy_positions"": [],
              ""playable"": true
            },
            ""tower_attack_count"": 1,
            ""clan_name"": """",
            ""country"": ""US"",
            ""region"": ""NA"",
            ""language"": ""us-en"",
            ""true_skill"": 100,
            ""shop_booster"": 0,
            ""vip_level"": 0,
            ""daily_drop_count"": 0,
            ""game_drop_count"": 0,
            ""trophies"": 0,
            ""opponent_trophies"": 61,
            ""active_cards"": [ {}, {}, {}, {} ],
            ""mulliganed"": true
          },
          ""player_2"": {
            ""id"": ""player_2"",
            ""name"": ""Player 2"",
            ""mana"": 0,
            ""has_mana_coin"": true,
            ""bonus_mana_applied"": 0,
            ""mana_hoard"": 0,
            ""board_side"": ""right"",
            ""tower_ability"": {
              ""id"": ""T1001_L1"",
              ""base_id"": ""T1001"",
              ""card_name"": ""Inner Fire"",
              ""card_level"": 1,
              ""mana_cost"": 1,
              ""valid_target_positions"": [ 7 ],
              ""valid_deploy_positions"": [],
              ""playable"": false
            },
            ""tower_attack_count"": 1,
            ""clan_name"": """",
            ""country"": ""US"",
            ""region"": ""NA"",
            ""language"": ""us-en"",
            ""true_skill"": 131.99844554891,
            ""shop_booster"": 0,
            ""vip_level"": 0,
            ""daily_drop_count"": 0,
            ""game_drop_count"": 0,
            ""trophies"": 61,
            ""opponent_trophies"": 0
          }
      },
      ""game"": {
        ""version"": 4,
        ""pause_game"": false,
        ""round"": 0,
        ""active_player_id"": ""player_1"",
        ""first_player_id"": ""player_1"",
        ""show_mulligan"": false,
        ""mulligan_number_of_cards"": 2,
        ""turn_timer_left"": 504170,
        ""board"": {
          ""arena_id"": null,
          ""board_layout"": { ""x"": 7, ""y"": 5 },
          ""board_name"": ""Area1"",
          ""tiles"": [
            {
              ""position"": 7,
              ""effects"": [],
              ""unit"": {
                ""id"": 2,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_1"",
                ""position"": 7,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 27 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            },
            {
              ""position"": 17,
              ""effects"": [],
              ""unit"": {
                ""id"": 4,
                ""name"": ""Deadeye"",
                ""base_id"": ""U1002"",
                ""card_level"": 1,
                ""lvl_id"": ""U1002_L1"",
                ""effects"": [],
                ""owner_id"": ""player_1"",
                ""position"": 17,
                ""hp"": 3,
                ""max_hp"": 3,
                ""attack_range"": 2,
                ""orig_attack_range"": 2,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 3,
                ""orig_move_range"": 3,
                ""move_count"": 0,
                ""orig_move_count"": 1,
                ""unit_type"": 2,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [ 27 ],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardUnitGoblinShortbow00"",
                ""unit_resource_name"": ""UnitGoblinShortbow00"",
                ""attack_damage"": {
                  ""values"": { ""all"": 2 },
                  ""value_bonus"": 0
                },
                ""goal_move_to_position"": -1
              }
            },
            {
              ""position"": 27,
              ""effects"": [],
              ""unit"": {
                ""id"": 3,
                ""name"": ""Tower"",
                ""base_id"": ""U9999"",
                ""card_level"": 1,
                ""lvl_id"": ""U9999_L1"",
                ""effects"": [],
                ""owner_id"": ""player_2"",
                ""position"": 27,
                ""hp"": 28,
                ""max_hp"": 28,
                ""attack_range"": -1,
                ""orig_attack_range"": -1,
                ""attack_count"": 1,
                ""orig_attack_count"": 1,
                ""move_range"": 0,
                ""orig_move_range"": 0,
                ""move_count"": 0,
                ""orig_move_count"": 0,
                ""unit_type"": 3,
                ""valid_move_positions"": [],
                ""valid_move_paths"": [],
                ""valid_attack_positions"": [],
                ""nearby_taunter_positions"": [],
                ""attack_blocked_by_taunter_positions"": [],
                ""valid_move_attack_positions"": [],
                ""valid_deploy_positions"": [],
                ""valid_target_positions"": [ 7 ],
                ""is_move_enabled"": true,
                ""is_attack_enabled"": true,
                ""playable"": true,
                ""card_resource_name"": ""CardTowerSteadyShot"",
                ""unit_resource_name"": ""TowerSteadyShot00"",
                ""tower_ability_id"": ""T1001_L1"",
                ""tower_ability_base_id"": ""T1001""
              }
            }
          ]
        }
      },
      ""events"": [
        {
          ""name"": ""unitMove"",
          ""data"": {
            ""unit_id"": 4,
            ""valid_move_positions"": [ 2, 6, 8, 10, 11, 12, 13, 14, 15, 16, 18, 19, 20, 21, 22, 23, 24, 26, 28 ],
            ""valid_attack_positions"": [ 27 ],
            ""old_position"": 2,
            ""new_position"": 17,
            ""path"": [ 7, 12, 17 ],
            ""new_move_count"": 0
          },
          ""event_id"": 8
        }
      ]
    }
  }";

	/// <summary>
	/// Created fresh in setup and quit in shutdown. Every test, helper and identity check in the
	/// listeners refers to this instance.
	/// </summary>
	Battle m_battle = null;
	/// <summary>
	/// Each of these flags is set to true by its matching listener below. No listener ever clears
	/// one, so a test resets a flag by hand before the step that is meant to set it. Otherwise a
	/// true value left by an earlier step would satisfy the assertion.
	/// </summary>
	bool m_battle_card_play_error_listener_called = false;
	bool m_battle_init_complete_listener_called = false;
	bool m_battle_init_start_listener_called = false;
	bool m_battle_opponent_disconnect_listener_called = false;
	bool m_battle_opponent_reconnect_listener_called = false;
	bool m_battle_player_ready_listener_called = false;
	bool m_battle_round_begin_listener_called = false;
	bool m_battle_turn_begin_listener_called = false;
	bool m_battle_turn_end_listener_called = false;
	bool m_battle_turn_end_pause_listener_called = false;
	bool m_battle_unit_attack_error_listener_called = false;
	CardManager m_card_manager = null;
	/// <summary>
	/// Copies the is_timeout argument of the last turn end event. It is false after
	/// turn_end_complete in test_end_turn and true after debug_timeout_resume_complete in
	/// test_turn_timeout.
	/// </summary>
	bool m_is_timeout = false;
	/// <summary>
	/// Last CardActionPlay passed to on_battle_card_play_event. test_play_card expects it to hold
	/// the played card's action, and test_preview expects it to stay null when the reply is for a
	/// preview.
	/// </summary>
	CardActionPlay m_last_card_action = null;
	string m_last_emote_id = null;
	BattlePlayer m_last_emote_player = null;
	string m_last_preview_id = null;
	/// <summary>
	/// Last outgoing request captured by on_socket_emit_listener. Tests set it to null before an
	/// action, so a non-null value afterwards shows that the action itself sent something, and a
	/// null value shows that nothing was sent.
	/// </summary>
	SocketEventInfo m_last_socket_message = null;
	/// <summary>
	/// Shared by the move and attack listeners. Both UnitActionMove and UnitActionAttack are
	/// assigned to it as UnitActionBase, so Unit and IsActive can be checked the same way for
	/// either kind of action.
	/// </summary>
	UnitActionBase m_last_unit_action = null;
	/// <summary>
	/// Nullable so that HasValue tells whether on_battle_quit_event fired at all, separately from
	/// which BattleQuitSource it carried.
	/// </summary>
	BattleQuitSource? m_quit_source = null;
	/// <summary>
	/// The fake adapter the Battle sends through. Tests play the server side by calling on_connect,
	/// on_error and socket_event on it, with either a JSON string or a parsed dictionary as the
	/// payload.
	/// </summary>
	SocketIOAdapterFake m_socket_adapter = null;
	bool m_socket_disconnect_listener_called = false;
	/// <summary>
	/// Attacker passed to the attack error listener. Nothing but that listener writes it, so it
	/// keeps the last attacker that was refused until a test sets it to null.
	/// </summary>
	UnitBase m_unit = null;
	BattlePlayer m_winner = null;

	/// <summary>
	/// Starts at -1, a value no payload here produces, so an expected value of 1 can only come from
	/// on_battle_turn_end_listener and not from the field's initial value.
	/// </summary>
	int m_local_mana_remaining = -1;

	public UnitTestBattle()
	{
	}

	/// <summary>
	/// Builds a card manager through UnitTestHelper, a fake socket adapter and a Battle for
	/// LOCAL_BATTLE_ID, then subscribes every recording listener. The events are reached through
	/// class names, so they are static: each subscription outlives this Battle and stays until
	/// shutdown removes it.
	/// </summary>
	public override void setup()
	{
		m_card_manager = UnitTestHelper.setup_card_manager();
		m_socket_adapter = new SocketIOAdapterFake();
		// The local id given here is what the tests later expect get_player(Local).ID to return,
		// and it must match a key in the payloads' players block. The first argument is passed as
		// null.
		m_battle = new Battle(null, LOCAL_BATTLE_ID, m_card_manager, m_socket_adapter);
		m_last_socket_message = null;
		// The subscriptions come after the constructor call. Anything raised while the Battle is
		// being constructed therefore reaches none of these listeners.
		Battle.on_battle_card_play_event += on_battle_card_play_listener;
		Battle.on_battle_card_play_error_event += on_battle_card_play_error_listener;
		Battle.on_battle_emote_event += on_battle_emote_listener;
		Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
		Battle.on_battle_init_start_event += on_battle_init_start_listener;
		Battle.on_battle_opponent_disconnect_event += on_battle_opponent_disconnect_listener;
		Battle.on_battle_opponent_reconnect_event += on_battle_opponent_reconnect_listener;
		Battle.on_battle_over_event += on_battle_over_listener;
		Battle.on_battle_player_ready_event += on_battle_player_ready_listener;
		Battle.on_battle_preview_event += on_battle_preview_listener;
		Battle.on_battle_quit_event += on_battle_quit_listener;
		Battle.on_battle_round_begin_event += on_battle_round_begin_listener;
		Battle.on_battle_turn_begin_event += on_battle_turn_begin_listener;
		Battle.on_battle_turn_end_event += on_battle_turn_end_listener;
		Battle.on_battle_turn_end_pause_event += on_battle_turn_end_paused_listener;
		Battle.on_battle_unit_attack_event += on_battle_unit_attack_listener;
		Battle.on_battle_unit_attack_error_event += on_battle_unit_attack_error_listener;
		Battle.on_battle_unit_move_event += on_battle_unit_move_listener;
		// The disconnect hook is on the base adapter class, while the emit hook on the next line
		// belongs to the fake. test_quit_battle relies on the disconnect hook to see the socket go
		// down during a quit.
		SocketIOAdapterBase.on_socket_disconnect_event += on_socket_disconnect_listener;
		// Every request the Battle sends through the fake lands in m_last_socket_message through
		// this hook. Every emit assertion in the class rests on it.
		SocketIOAdapterFake.on_socket_emit_event += on_socket_emit_listener;
	}

	/// <summary>
	/// Quits the battle before unsubscribing. on_battle_quit_listener and the disconnect listener
	/// are therefore still attached and run during teardown, overwriting m_quit_source with
	/// BattleEnded. The fields are left as they are afterwards.
	/// </summary>
	public override void shutdown()
	{
		m_battle.quit_battle(BattleQuitSource.BattleEnded);
		m_battle = null;
		// The card manager is shut down only after the battle has quit and the reference is
		// dropped, so the Battle does not outlive the manager it was built with.
		m_card_manager.shutdown();
		m_card_manager = null;
		RESTfulServerCallManager.shutdown();
		// Each -= mirrors a += in setup. If one were missed, a handler of this test class would
		// stay on the static event, and a later Battle would keep writing into these fields and
		// tripping the identity asserts in the listeners.
		Battle.on_battle_card_play_error_event -= on_battle_card_play_error_listener;
		Battle.on_battle_card_play_event -= on_battle_card_play_listener;
		Battle.on_battle_emote_event -= on_battle_emote_listener;
		Battle.on_battle_init_complete_event -= on_battle_init_complete_listener;
		Battle.on_battle_init_start_event -= on_battle_init_start_listener;
		Battle.on_battle_opponent_disconnect_event -= on_battle_opponent_disconnect_listener;
		Battle.on_battle_opponent_reconnect_event -= on_battle_opponent_reconnect_listener;
		Battle.on_battle_over_event -= on_battle_over_listener;
		Battle.on_battle_player_ready_event -= on_battle_player_ready_listener;
		Battle.on_battle_preview_event -= on_battle_preview_listener;
		Battle.on_battle_quit_event -= on_battle_quit_listener;
		Battle.on_battle_round_begin_event -= on_battle_round_begin_listener;
		Battle.on_battle_turn_begin_event -= on_battle_turn_begin_listener;
		Battle.on_battle_turn_end_event -= on_battle_turn_end_listener;
		Battle.on_battle_turn_end_pause_event -= on_battle_turn_end_paused_listener;
		Battle.on_battle_unit_attack_event -= on_battle_unit_attack_listener;
		Battle.on_battle_unit_attack_error_event -= on_battle_unit_attack_error_listener;
		Battle.on_battle_unit_move_event -= on_battle_unit_move_listener;
		SocketIOAdapterBase.on_socket_disconnect_event -= on_socket_disconnect_listener;
		SocketIOAdapterFake.on_socket_emit_event -= on_socket_emit_listener;
	}

	/// <summary>
	/// Checks that an attack on a tile outside the attacker's valid_attack_positions is refused
	/// locally with no request. It then checks that a valid attack sends unitAttack, and that the
	/// unit_attack_complete reply raises the attack event with the attacker's action and updates
	/// the attacker's attack count.
	/// </summary>
	[UnitTestMethod]
	public void test_attack()
	{
		// The new Battle is below Ready, so set_battle_state first runs init_battle and then
		// applies GAME_STATE_ATTACK_JSON over it.
		set_battle_state(GAME_STATE_ATTACK_JSON);

		// Looked up by the id field in the payload: unit 4 is player_1's Deadeye on tile 17, unit
		// 3 the enemy tower on tile 27, and unit 2 the local tower on tile 7.
		UnitBase attacker = m_battle.UnitManager.get_unit(4);
		UnitBase target = m_battle.UnitManager.get_unit(3);
		UnitBase target_tower = m_battle.UnitManager.get_unit(2);

		Assert.isNotNull(attacker);
		Assert.isNotNull(target);
		Assert.isNotNull(target_tower);

		//!! FAIL - attack 
		m_last_socket_message = null;
		// Cleared so that the assertions after the refused attack can tell whether it produced an
		// action.
		m_last_unit_action = null;
		m_unit = null;

		// Tile 7 is not in unit 4's valid_attack_positions [27], and the error expected for it is
		// NotEnoughAttacksLeft. The state must stay TurnActive, no request may go out, and the
		// error listener must fire.
		PlayerActionError a = m_battle.attack_unit(attacker, target_tower);
		Assert.isEqual((int)PlayerActionError.NotEnoughAttacksLeft, (int)a);
		Assert.isEqual((int)BattleState.TurnActive, (int)m_battle.BattleState);
		Assert.isNull(m_last_socket_message);
		Assert.isTrue(m_battle_unit_attack_error_listener_called);
		Assert.isNull(m_last_unit_action);
		// The error listener stores the attacker, so m_unit becomes unit 4. Its AttackCount is
		// still the 1 from the payload because nothing was spent.
		Assert.isEqual(attacker, m_unit);
		Assert.isEqual(1, attacker.AttackCount);

		//!! SUCCEED - attack
		a = m_battle.attack_unit(attacker, target);
		// Tile 27 is in the list, so this call succeeds. The battle moves to ExecutingLocalActions
		// and waits there for the server's reply.
		Assert.isEqual((int)PlayerActionError.NONE, (int)a);
		Assert.isEqual((int)BattleState.ExecutingLocalActions, (int)m_battle.BattleState);

		Assert.isNotNull(m_last_socket_message);
		Assert.isEqual("unitAttack", m_last_socket_message.EventName);
		Assert.isNotNull(m_last_socket_message.Data);
		Assert.isTrue(m_last_socket_message.Data.Contains("performer"));
		Assert.isTrue(m_last_socket_message.Data.Contains("position"));
		Assert.isTrue(m_last_socket_message.Data.Contains("target"));
		Assert.isTrue(m_last_socket_message.Data.Contains("target_position"));
		Assert.isFalse(m_last_socket_message.Data.Contains("preview"));
		// The request carries board indices as int values: position 17 for the attacker and
		// target_position 27 for the tower. These match the request block in UNIT_ATTACK_JSON.
		Assert.isEqual(attacker.BoardPosition.Index, (int)m_last_socket_message.Data["position"]);
		Assert.isEqual(target.BoardPosition.Index, (int)m_last_socket_message.Data["target_position"]);

		// performer and target are nested dictionaries holding the InstanceID under id, here 4 and
		// 3. The as casts give null if the Battle put something else there, which the isNotNull
		// checks would catch.
		Dictionary<string, object> performer_data = m_last_socket_message.Data["performer"]as Dictionary<string, object>;
		Assert.isNotNull(performer_data);
		Assert.isEqual(attacker.InstanceID, (int)performer_data["id"]);

		Dictionary<string, object> target_data = m_last_socket_message.Data["target"]as Dictionary<string, object>;
		Assert.isNotNull(target_data);
		Assert.isEqual(target.InstanceID, (int)target_data["id"]);

		// Cleared so that the assertions after the completion event refer only to what that event
		// did.
		m_last_socket_message = null;
		m_last_unit_action = null;
		m_battle_unit_attack_error_listener_called = false;

		//!! apply the preloaded test event data
		m_socket_adapter.socket_event("unit_attack_complete", UNIT_ATTACK_JSON);
		// The reply is injected as a raw string just above. It must raise the attack listener with
		// unit 4's action, and the error listener must stay silent.
		Assert.isFalse(m_battle_unit_attack_error_listener_called);
		Assert.isNotNull(m_last_unit_action);
		Assert.isEqual(attacker, m_last_unit_action.Unit);
		Assert.isTrue(m_last_unit_action.IsActive);
		// AttackCount falls from 1 to 0, the attacker's attack_count in UNIT_ATTACK_JSON.
		Assert.isEqual(0, attacker.AttackCount);

		//!! ActionManager is still autosimulating if unit was already animating
		Assert.isEqual(BattleState.TurnActive, m_battle.BattleState);
		// Back in TurnActive with two actions queued. The count lines up with the two entries,
		// unitAttack and unitDamage, in the payload's events list.
		Assert.isEqual(2, m_battle.ActionManager.NumActionsRemaining);

		// m_unit still holds the attacker recorded by the error listener during the refused
		// attempt, since nothing after that step clears the field.
		Assert.isEqual(attacker, m_unit);
	}

	/// <summary>
	/// Walks the start-up sequence on one Battle: Offline, Connecting after connect, and
	/// Initializing after the fake's on_connect. It then runs the subtests for battle_initialized,
	/// round_begin and turn_begin, which must run in that order because each builds on the state
	/// the previous one left.
	/// </summary>
	[UnitTestMethod]
	public void test_battle()
	{
		Assert.isNotNull(m_battle.ActionManager);
		Assert.isNotNull(m_battle.SocketAdapter);
		Assert.isNotNull(m_battle.UnitManager);
		// A new Battle is expected to be Offline while already holding its ActionManager,
		// UnitManager and socket adapter.
		Assert.isEqual((int)BattleState.Offline, (int)m_battle.BattleState);

		m_battle.connect();
		Assert.isEqual((int)BattleState.Connecting, (int)m_battle.BattleState);
		m_socket_adapter.on_connect();
		Assert.isEqual((int)BattleState.Initializing, (int)m_battle.BattleState);

		// For the Battle built in setup, resigning is expected to be allowed and the type to be
		// Offline_Generic.
		Assert.isTrue(m_battle.AllowResign);
		Assert.isEqual((int)BattleType.Offline_Generic, (int)m_battle.BattleType);

		subtest_battle_initialized();
		subtest_round_begin();
		subtest_turn_begin();
	}

	/// <summary>
	/// Checks that a destroyed enemy tower makes the local player count as winning. It then checks
	/// that battle_over reports the local player as winner and marks a tower as destroyed.
	/// </summary>
	[UnitTestMethod]
	public void test_battle_over()
	{
		init_battle();
		BattlePlayer player_local = m_battle.get_player(BattlePlayerType.Local);
		// Before the zero-hp state is applied, both flags are expected false, with both towers at
		// 28 hp from init.
		Assert.isFalse(m_battle.WasTowerDestroyed);
		Assert.isFalse(m_battle.IsLocalPlayerWinning);
		// init_battle has already reached Ready, so set_battle_state skips init and only applies
		// the state in which tower 3 has hp 0.
		set_battle_state(GAME_STATE_TOWER_DESTOYED);
		Assert.isTrue(m_battle.IsLocalPlayerWinning);

		m_winner = null;
		// The payload names player_1 as winner. The listener captures that BattlePlayer, which
		// must be the same object get_player(Local) returned earlier.
		m_socket_adapter.socket_event("battle_over", BATTLE_OVER_JSON);
		Assert.isNotNull(m_winner);
		Assert.isEqual(player_local, m_winner);
		Assert.isTrue(m_battle.IsLocalPlayerWinning);
		Assert.isTrue(m_battle.WasTowerDestroyed);
	}

	/// <summary>
	/// Same expectations as subtest_battle_initialized, except that the payload arrives as
	/// battle_reconnect. That must leave IsReconnectedBattle true where the initialized path leaves
	/// it false.
	/// </summary>
	[UnitTestMethod]
	public void test_battle_reconnect()
	{
		m_battle.connect();
		m_socket_adapter.on_connect();
		// No battle_initialized is sent. The reconnect event alone is expected to bring the battle
		// to Ready at version 1 and to raise both init events.
		m_socket_adapter.socket_event("battle_reconnect", BATTLE_INITIALIZED_JSON);

		Assert.isEqual((int)BattleState.Ready, (int)m_battle.BattleState);
		Assert.isEqual(1, m_battle.GameStateVersion);
		Assert.isTrue(m_battle_init_complete_listener_called);
		Assert.isNotNull(m_battle.get_player(BattlePlayerType.Local));
		Assert.isNotNull(m_battle.get_player(BattlePlayerType.Enemy));
		// IsBoardInverted is expected to be true. The local player in BATTLE_INITIALIZED_JSON has
		// board_side right.
		Assert.isTrue(m_battle.IsBoardInverted);
		Assert.isTrue(m_battle.IsReconnectedBattle);
	}

	/// <summary>
	/// Only connect is called, without on_connect, so the cancel arrives while the battle is still
	/// connecting. A quit carrying CancelledSelf is expected.
	/// </summary>
	[UnitTestMethod]
	public void test_cancel_match()
	{
		m_battle.connect();
		// Reset so that HasValue shows the quit event fired during this call and not before it.
		m_quit_source = null;
		m_socket_adapter.socket_event("cancel_match", CANCEL_MATCH_JSON);
		Assert.isTrue(m_quit_source.HasValue);
		Assert.isEqual((int)BattleQuitSource.CancelledSelf, (int)m_quit_source.Value);
	}

	/// <summary>
	/// Exercises version sync. check_game_state_version asks for the server's version. A reply with
	/// the same version only updates the turn timer. A higher version triggers battleGet, and the
	/// local version changes only when the game_state that follows is applied.
	/// </summary>
	[UnitTestMethod]
	public void test_check_game_state()
	{
		init_battle();
		Assert.isEqual(1, m_battle.GameStateVersion);

		//!! FAIL - version is the same - latest version of request sent
		m_last_socket_message = null;
		// The request must go out as gameStateVersionGet whatever version the battle holds. The
		// reply then decides what happens next.
		m_battle.check_game_state_version();
		assert_socket_emit("gameStateVersionGet");

		m_last_socket_message = null;
		// The reply's version 1 equals the local 1, so nothing more is sent. Its 15000 in
		// turn_timer_left becomes TurnSecondsRemaining 15.
		m_socket_adapter.socket_event("game_state_version_get_complete", GAME_STATE_VERSION_GET_SAME_VERSION_JSON);
		Assert.isNull(m_last_socket_message); // server returns game state only if versions differ
		Assert.isEqual(15f, (float)m_battle.TurnSecondsRemaining);
		Assert.isEqual(1, m_battle.GameStateVersion);

		//!! SUCCEED - server returns new version in response - battleGet emit sent to server and apply state to local version
		m_socket_adapter.socket_event("game_state_version_get_complete", GAME_STATE_VERSION_GET_NEW_VERSION_JSON);
		// The reply's version 2 differs from the local 1, so battleGet must be sent.
		// GameStateVersion stays at 1 because this reply only reports a number.
		assert_socket_emit("battleGet");
		Assert.isEqual(1, m_battle.GameStateVersion);
		// The state applied here carries version 4. That is the version the battle adopts, not the
		// 2 from the reply.
		m_socket_adapter.socket_event("game_state", GAME_STATE_ATTACK_JSON);
		Assert.isEqual(4, m_battle.GameStateVersion);
	}

	/// <summary>
	/// An on_error from the fake while the battle is Connecting must end in Quit, with
	/// FailureConnection as the quit source.
	/// </summary>
	[UnitTestMethod]
	public void test_connection_failure()
	{
		m_battle.connect();
		Assert.isEqual((int)BattleState.Connecting, (int)m_battle.BattleState);
		m_socket_adapter.on_error();
		Assert.isEqual((int)BattleState.Quit, (int)m_battle.BattleState);
		Assert.isTrue(m_quit_source.HasValue);
		Assert.isEqual((int)BattleQuitSource.FailureConnection, (int)m_quit_source.Value);
	}

	/// <summary>
	/// The local tower from BATTLE_INITIALIZED_JSON has MaxHP 28. The expected intensities are 0
	/// for 0 damage, 1 for 28, and 0.5 for 28 / 2 = 14, so at these three points the value scales
	/// in proportion to the tower's maximum hp.
	/// </summary>
	[UnitTestMethod]
	public void test_damage_intensity()
	{
		init_battle();
		UnitBase tower = m_battle.UnitManager.get_tower(BattlePlayerType.Local);
		Assert.isEqual(0f, m_battle.get_damage_intensity(BattlePlayerType.Local, 0));
		Assert.isEqual(1f, m_battle.get_damage_intensity(BattlePlayerType.Local, tower.MaxHP));
		Assert.isEqual(0.5f, m_battle.get_damage_intensity(BattlePlayerType.Local, tower.MaxHP / 2));
	}

	/// <summary>
	/// Checks the emote counter and its cap. Real and preview emotes both count, but only a real
	/// emote sends playerEmote. The server's echo of the local player's emote raises nothing, while
	/// the opponent's echo raises the emote event for the enemy. A null emote is refused without
	/// counting, and the thirty-first emote is refused.
	/// </summary>
	[UnitTestMethod]
	public void test_emote()
	{
		init_battle();
		BattlePlayer local = m_battle.get_player(BattlePlayerType.Local);
		BattlePlayer enemy = m_battle.get_player(BattlePlayerType.Enemy);

		//!! SUCCEED
		Assert.isEqual(0, m_battle.NumEmotesSent);
		string emote_id = "TEST_emote_1";
		// The id must match the emote in EMOTE_LOCAL_JSON and EMOTE_ENEMY_JSON for the echo checks
		// below to compare equal.
		EmoteBase emote = new EmoteFake(emote_id);
		// A successful send raises the emote event at once for the local player and sends
		// playerEmote, with the id under the emote key.
		PlayerActionError error = m_battle.send_emote(emote);
		Assert.isEqual((int)PlayerActionError.NONE, (int)error);
		Assert.isEqual(1, m_battle.NumEmotesSent);
		Assert.isEqual(local, m_last_emote_player);
		Assert.isEqual(emote_id, m_last_emote_id);
		assert_socket_emit("playerEmote");
		Assert.isEqual(emote_id, m_last_socket_message.Data["emote"] as string);

		//!! SUCCEED local player emote event
		m_last_socket_message = null;
		m_last_emote_player = null;
		m_last_emote_id = null;
		// An echo with triggered_by player_1. The listener must not run again for an emote that
		// was already reported when it was sent.
		m_socket_adapter.socket_event("player_emote_complete", EMOTE_LOCAL_JSON);
		Assert.isNull(m_last_emote_player);
		Assert.isNull(m_last_emote_id);

		//!! SUCCEED non-local player emote event
		m_socket_adapter.socket_event("player_emote_complete", EMOTE_ENEMY_JSON);
		Assert.isEqual(enemy, m_last_emote_player);
		Assert.isEqual(emote_id, m_last_emote_id);

		//!! FAIL - no emote object
		m_last_socket_message = null;
		m_last_emote_player = null;
		m_last_emote_id = null;
		// null is refused with InvalidEmote. The count stays at 1, and no event or request
		// follows.
		error = m_battle.send_emote(null);
		Assert.isEqual((int)PlayerActionError.InvalidEmote, (int)error);
		Assert.isEqual(1, m_battle.NumEmotesSent);
		Assert.isNull(m_last_emote_id);
		Assert.isNull(m_last_emote_player);
		Assert.isNull(m_last_socket_message);

		//!! SUCCEED - preview
		error = m_battle.send_emote(emote, true);
		// With true as the second argument, the emote counts (now 2) and raises the local emote
		// event, but no request is sent.
		Assert.isEqual((int)PlayerActionError.NONE, (int)error);
		Assert.isEqual(2, m_battle.NumEmotesSent);
		Assert.isEqual(local, m_last_emote_player);
		Assert.isEqual(emote_id, m_last_emote_id);
		Assert.isNull(m_last_socket_message);

		//!! SUCCEED max emotes 
		while (m_battle.NumEmotesSent < 30)
		{
			// Raises the count from 2 to 30 with preview emotes, and every one is expected to
			// succeed.
			error = m_battle.send_emote(emote, true);
			Assert.isEqual((int)PlayerActionError.NONE, (int)error);
		}

		//!! FAIL max emotes exceeded
		error = m_battle.send_emote(emote, true);
		// With 30 already sent, the next emote is refused with TooManyEmotes and the count stays
		// at 30. The cap therefore includes preview emotes.
		Assert.isEqual((int)PlayerActionError.TooManyEmotes, (int)error);
		Assert.isEqual(30, m_battle.NumEmotesSent);
	}

	/// <summary>
	/// Follows end_turn through its states. A first call sends turnEnd and enters
	/// WaitingForOpponent, and repeats send nothing. turn_end_paused brings a debugTimeoutResume
	/// request, and turn_end_complete raises the turn end event. end_turn is refused during the
	/// enemy's turn. With a local action pending, end_turn waits in TurnEnding until the action
	/// completes.
	/// </summary>
	[UnitTestMethod]
	public void test_end_turn()
	{
		init_battle();
		BattlePlayer player_local = m_battle.get_player(BattlePlayerType.Local);

		// After init_battle, player_1 is active according to BATTLE_INITIALIZED_JSON, so the turn
		// is the local player's and is not yet over.
		Assert.isTrue(m_battle.IsLocalPlayerTurn);
		Assert.isFalse(m_battle.IsTurnOver);

		//!! SUCCEED - request sent
		m_last_socket_message = null;
		m_battle.end_turn();
		Assert.isTrue(m_battle.IsLocalPlayerTurn); // cannot change until server says it's gime end-turn
		Assert.isTrue(m_battle.IsTurnOver); // this instance of the battle will not act after sending request
		// The battle goes straight to WaitingForOpponent because no local action is pending.
		// Compare the TurnEnding case further down.
		Assert.isEqual(BattleState.WaitingForOpponent, m_battle.BattleState);
		Assert.isFalse(m_battle_turn_end_listener_called);   // not called until response is received
		Assert.isFalse(m_battle_turn_end_pause_listener_called);   
		assert_socket_emit("turnEnd");

		//!! FAIL - cannot end turn - onlt one turn-end request is allowed per turn
		m_last_socket_message = null;
		m_battle.end_turn();
		Assert.isNull(m_last_socket_message); // no additonal requests are allowed

		//!! SUCCEED - turn end acknowledged
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(EMPTY_EVENT_JSON);
		// turn_end_paused with empty data raises the pause event but not the turn end event, and
		// the battle answers it with a debugTimeoutResume request.
		m_socket_adapter.socket_event("turn_end_paused", data);
		Assert.isFalse(m_battle_turn_end_listener_called);
		Assert.isTrue(m_battle_turn_end_pause_listener_called);
		assert_socket_emit("debugTimeoutResume");
		m_socket_adapter.socket_event("turn_end_complete", TURN_END_JSON);
		Assert.isTrue(m_battle_turn_end_listener_called);
		// The turn end event arrived through turn_end_complete, so is_timeout is false. The
		// reported 1 is the local mana from BATTLE_INITIALIZED_JSON, while ManaCurrent then shows
		// the 0 that TURN_END_JSON carries for player_1.
		Assert.isFalse(m_is_timeout);
		Assert.isEqual(1, m_local_mana_remaining); // this value is destroyed
		Assert.isEqual(0, player_local.ManaCurrent); // this value is destroyed

		//!! FAIL - cannot end turn
		m_last_socket_message = null;
		// Another end_turn before the next turn_begin must send nothing.
		m_battle.end_turn();
		Assert.isNull(m_last_socket_message);

		//!! SUCCEED - new enemy turn
		m_socket_adapter.socket_event("turn_begin", TURN_BEGIN_ENEMY_JSON);
		// A turn_begin for player_2 makes the enemy active, leaves IsTurnOver false and returns
		// the battle to TurnActive.
		Assert.isFalse(m_battle.IsLocalPlayerTurn);
		Assert.isFalse(m_battle.IsTurnOver);
		Assert.isEqual(BattleState.TurnActive, m_battle.BattleState);

		//!! FAIL - cannot end turn
		m_last_socket_message = null;
		// end_turn during the enemy's turn must send nothing. The local turn_begin that follows
		// hands the turn back so that the pending-action case can be tried.
		m_battle.end_turn();
		Assert.isNull(m_last_socket_message);
		m_socket_adapter.socket_event("turn_begin", TURN_BEGIN_LOCAL_JSON);

		//!! manually enqueue an event to check a very edge case that should not happen
		//!! -  note that this event will never complete
		TestAction a = new TestAction(m_battle.ActionManager);
		// The TestAction is queued with true as the second argument. It stays pending until
		// complete is called by hand.
		m_battle.ActionManager.enqueue_event(a, true);

		//!! SUCCEED - end turn when there are local pending events
		m_last_socket_message = null;
		// With that action still pending, end_turn marks the turn over and enters TurnEnding
		// instead of WaitingForOpponent, holding the request back.
		m_battle.end_turn();
		Assert.isTrue(m_battle.IsLocalPlayerTurn);
		Assert.isTrue(m_battle.IsTurnOver);
		Assert.isEqual(BattleState.TurnEnding, m_battle.BattleState);
		Assert.isNull(m_last_socket_message); // not sent until all local events complete (but will be sent at this point)
		// Completing the pending action is what releases the held turnEnd request.
		a.complete();
		assert_socket_emit("turnEnd");

		//!! SUCCEED - timeout when there are local pending events
		m_last_socket_message = null;
		// A second pending action is queued, then turn_end_paused arrives. The pause event fires,
		// but the debugTimeoutResume request that the first pause produced is not sent while this
		// action stays open.
		a = new TestAction(m_battle.ActionManager);
		m_battle.ActionManager.enqueue_event(a, true);
		m_socket_adapter.socket_event("turn_end_paused", data);
		Assert.isTrue(m_battle_turn_end_pause_listener_called);
		Assert.isNull(m_last_socket_message);  // never sent
	}

	/// <summary>
	/// Checks that a move to a tile outside valid_move_positions is refused locally, and that a
	/// valid move sends unitMove. It then checks that unit_move_complete raises the move event and
	/// puts the unit on its new tile.
	/// </summary>
	[UnitTestMethod]
	public void test_move()
	{
		set_battle_state(GAME_STATE_MOVE_JSON);

		UnitBase attacker = m_battle.UnitManager.get_unit(4);
		// IntVector2 is built here from a single board index, the same form the payloads use. 17
		// is in unit 4's valid_move_positions in GAME_STATE_MOVE_JSON; 10 is not.
		IntVector2 position1 = new IntVector2(17);
		IntVector2 position2 = new IntVector2(10);  // cannot move here

		Assert.isNotNull(attacker);

		//!! FAIL - move
		m_last_socket_message = null;
		// The refused move reports NotEnoughMovesLeft, leaves the state in TurnActive and sends
		// nothing.
		PlayerActionError a = m_battle.move_unit(attacker, position2);
		Assert.isEqual((int)PlayerActionError.NotEnoughMovesLeft, (int)a);
		Assert.isEqual((int)BattleState.TurnActive, (int)m_battle.BattleState);
		Assert.isNull(m_last_socket_message);

		//!! SUCCEED - move
		a = m_battle.move_unit(attacker, position1);
		// The move to 17 succeeds, and the battle enters ExecutingLocalActions until the server
		// replies.
		Assert.isEqual((int)PlayerActionError.NONE, (int)a);
		Assert.isEqual((int)BattleState.ExecutingLocalActions, (int)m_battle.BattleState);

		Assert.isNotNull(m_last_socket_message);
		Assert.isEqual("unitMove", m_last_socket_message.EventName);
		Assert.isNotNull(m_last_socket_message.Data);
		Assert.isTrue(m_last_socket_message.Data.Contains("unit_id"));
		Assert.isTrue(m_last_socket_message.Data.Contains("position"));
		Assert.isTrue(m_last_socket_message.Data.Contains("target_position"));
		Assert.isFalse(m_last_socket_message.Data.Contains("preview"));
		Assert.isEqual(attacker.InstanceID, (int)m_last_socket_message.Data["unit_id"]);
		// The unit has not moved yet, so position is still its current index 2 and target_position
		// is 17. These match the request block in UNIT_MOVE_JSON.
		Assert.isEqual(attacker.BoardPosition.Index, (int)m_last_socket_message.Data["position"]);
		Assert.isEqual(position1.Index, (int)m_last_socket_message.Data["target_position"]);

		m_last_socket_message = null;
		m_last_unit_action = null;

		//!! apply the preloaded test event data
		m_socket_adapter.socket_event("unit_move_complete", UNIT_MOVE_JSON);
		// The reply was injected just above. The move event must carry unit 4's action, and
		// BoardPosition.Index must become 17, the new_position in UNIT_MOVE_JSON.
		Assert.isNotNull(m_last_unit_action);
		Assert.isEqual(attacker, m_last_unit_action.Unit);
		Assert.isTrue(m_last_unit_action.IsActive);
		Assert.isEqual(position1.Index, attacker.BoardPosition.Index);

		//!! ActionManager is still autosimulating if unit was already animating
		Assert.isEqual(BattleState.TurnActive, m_battle.BattleState);
		// One action is queued, which lines up with the single unitMove entry in the payload's
		// events.
		Assert.isEqual(1, m_battle.ActionManager.NumActionsRemaining);
	}

	/// <summary>
	/// Toggles IsOpponentConnected with opponent_disconnect and then opponent_reconnect, both sent
	/// with empty data, and checks that each one raises its own event.
	/// </summary>
	[UnitTestMethod]
	public void test_opponent_disconnect()
	{
		init_battle();
		Assert.isTrue(m_battle.IsOpponentConnected);
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(EMPTY_EVENT_JSON);

		//!! disconnect
		m_battle_opponent_disconnect_listener_called = false;
		m_socket_adapter.socket_event("opponent_disconnect", data);
		Assert.isTrue(m_battle_opponent_disconnect_listener_called);
		Assert.isFalse(m_battle.IsOpponentConnected);

		//!! connect
		m_battle_opponent_reconnect_listener_called = false;
		m_socket_adapter.socket_event("opponent_reconnect", data);
		Assert.isTrue(m_battle_opponent_reconnect_listener_called);
		Assert.isTrue(m_battle.IsOpponentConnected);
	}

	/// <summary>
	/// Checks two ways play_card is refused locally. It then checks a valid play that sends
	/// cardPlay and, after card_play_complete, raises the card play event carrying the same card
	/// reference.
	/// </summary>
	[UnitTestMethod]
	public void test_play_card()
	{
		set_battle_state(GAME_STATE_PLAY_CARD);
		BattlePlayer player_local = m_battle.get_player(BattlePlayerType.Local);

		// Hand.first() is the first entry in GAME_STATE_PLAY_CARD's active_cards, U1002 with
		// mana_cost 2. The other two references come straight from the card manager, not from the
		// hand.
		CardReferenceBase card1 = player_local.Hand.first();
		CardReferenceBase card2 = m_card_manager.get_card_reference("U1003", 1);
		CardReferenceBase card3 = m_card_manager.get_card_reference("U1001", 1);

		Assert.isNotNull(card1);
		Assert.isNotNull(card2);
		Assert.isNotNull(card3);

		IntVector2 position1 = new IntVector2(2);

		//!! FAIL - not enough local mana
		m_last_socket_message = null;
		m_battle_card_play_error_listener_called = false;
		// U1003 costs 3 against the local mana of 2, so NotEnoughMana is expected and the card
		// play error listener must fire.
		PlayerActionError a = m_battle.play_card(card2, position1);
		Assert.isEqual((int)PlayerActionError.NotEnoughMana, (int)a);
		Assert.isEqual((int)BattleState.TurnActive, (int)m_battle.BattleState);
		Assert.isNull(m_last_socket_message);
		Assert.isTrue(m_battle_card_play_error_listener_called);

		//!! FAIL - invalid card
		a = m_battle.play_card(card3, position1);
		// U1001 is not among the cards in the local hand, and InvalidCardPlayed is expected, with
		// no request sent.
		Assert.isEqual((int)PlayerActionError.InvalidCardPlayed, (int)a);
		Assert.isEqual((int)BattleState.TurnActive, (int)m_battle.BattleState);
		Assert.isNull(m_last_socket_message);

		//!! SUCCEED - local player plays card
		a = m_battle.play_card(card1, position1);
		// card1 costs 2, exactly the mana available, and tile 2 is in its valid_deploy_positions 0
		// to 4, so the play succeeds.
		Assert.isEqual((int)PlayerActionError.NONE, (int)a);
		Assert.isEqual((int)BattleState.ExecutingLocalActions, (int)m_battle.BattleState);

		Assert.isNotNull(m_last_socket_message);
		Assert.isEqual("cardPlay", m_last_socket_message.EventName);
		Assert.isNotNull(m_last_socket_message.Data);
		Assert.isTrue(m_last_socket_message.Data.Contains("base_id"));
		Assert.isTrue(m_last_socket_message.Data.Contains("card_level"));
		Assert.isTrue(m_last_socket_message.Data.Contains("positions"));
		Assert.isFalse(m_last_socket_message.Data.Contains("preview"));
		Assert.isEqual(card1.BaseID, m_last_socket_message.Data["base_id"] as string);
		Assert.isEqual(card1.Level, (int)m_last_socket_message.Data["card_level"]);

		// positions is expected as an int[] holding one board index, here 2. The as cast gives
		// null for any other collection type, which the next check would catch.
		int[] positions = m_last_socket_message.Data["positions"] as int[];
		Assert.isNotNull(positions);
		Assert.isEqual(1, positions.Length);
		Assert.isEqual(position1.Index, positions[0]);

		m_last_socket_message = null;
		m_last_unit_action = null;
		m_battle_card_play_error_listener_called = false;

		//!! apply the preloaded test event data
		m_socket_adapter.socket_event("card_play_complete", CARD_PLAY_JSON);
		// The reply was injected as a string just above. It must raise the card play event without
		// an error, and the action's CardReference must be the same object as card1, the hand
		// entry that was played.
		Assert.isFalse(m_battle_card_play_error_listener_called);
		Assert.isNotNull(m_last_card_action);
		Assert.isTrue(card1 == m_last_card_action.CardReference);
		Assert.isTrue(m_last_card_action.IsActive);
		Assert.isEqual(BattleState.TurnActive, m_battle.BattleState);
		// Two actions are queued, matching the card_play and unitSpawn entries in CARD_PLAY_JSON's
		// events.
		Assert.isEqual(2, m_battle.ActionManager.NumActionsRemaining);
	}

	/// <summary>
	/// Sends the same card play as test_play_card but as a preview. It then feeds back a reply
	/// flagged as a preview and carrying the request's own event id, and expects the preview event
	/// instead of a card play action.
	/// </summary>
	[UnitTestMethod]
	public void test_preview()
	{
		set_battle_state(GAME_STATE_PLAY_CARD);
		BattlePlayer player_local = m_battle.get_player(BattlePlayerType.Local);

		CardReferenceBase card = player_local.Hand.first();
		Assert.isNotNull(card);
		IntVector2 position = new IntVector2(2);

		//!! SUCCEED - local player card preview
		m_last_socket_message = null;
		m_battle_card_play_error_listener_called = false;
		// With preview set, the call succeeds but the state stays TurnActive instead of
		// ExecutingLocalActions, and the request gains a preview key.
		PlayerActionError a = m_battle.play_card(card, position, true);
		Assert.isEqual((int)PlayerActionError.NONE, (int)a);
		Assert.isEqual(BattleState.TurnActive, m_battle.BattleState);

		Assert.isNotNull(m_last_socket_message);
		Assert.isEqual("cardPlay", m_last_socket_message.EventName);
		Assert.isNotNull(m_last_socket_message.Data);
		Assert.isTrue(m_last_socket_message.Data.Contains("base_id"));
		Assert.isTrue(m_last_socket_message.Data.Contains("card_level"));
		Assert.isTrue(m_last_socket_message.Data.Contains("positions"));
		Assert.isTrue(m_last_socket_message.Data.Contains("preview"));
		Assert.isEqual(card.BaseID, m_last_socket_message.Data["base_id"] as string);
		Assert.isEqual(card.Level, (int)m_last_socket_message.Data["card_level"]);

		int[] positions = m_last_socket_message.Data["positions"] as int[];
		Assert.isNotNull(positions);
		Assert.isEqual(1, positions.Length);
		Assert.isEqual(position.Index, positions[0]);

		//!! hack to use the same json string with a new id
		string event_id = m_last_socket_message.EventID;
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(CARD_PLAY_JSON);
		Dictionary<string, object> request = null;
		// try_get_object must find the request block. The preview flag is then set on the
		// dictionary it returns.
		Assert.isTrue(DictHelper.try_get_object(data, "request", out request));
		request["preview"] = true;
		data["socket_event_id"] = event_id;

		m_last_socket_message = null;
		m_last_unit_action = null;
		m_battle_card_play_error_listener_called = false;

		//!! apply the preloaded test event data
		m_socket_adapter.socket_event("card_play_complete", data);
		// The preview reply must raise no error and create no card play action. The preview
		// listener receives the request's event id, and nothing is queued in the ActionManager.
		Assert.isFalse(m_battle_card_play_error_listener_called);
		Assert.isNull(m_last_card_action);
		Assert.isEqual(event_id, m_last_preview_id);
		Assert.isEqual(BattleState.TurnActive, m_battle.BattleState);
		Assert.isEqual(0, m_battle.ActionManager.NumActionsRemaining);
	}

	/// <summary>
	/// Quitting a Battle that never connected must still reach Quit, release the ActionManager and
	/// UnitManager, disconnect the socket, and report BattleAborted to the quit listener.
	/// </summary>
	[UnitTestMethod]
	public void test_quit_battle()
	{
		m_battle.quit_battle(BattleQuitSource.BattleAborted);
		Assert.isEqual((int)BattleState.Quit, (int)m_battle.BattleState);
		Assert.isNull(m_battle.ActionManager);
		Assert.isNull(m_battle.UnitManager);
		Assert.isTrue(m_socket_disconnect_listener_called);
		Assert.isTrue(m_quit_source.HasValue);
		Assert.isEqual((int)BattleQuitSource.BattleAborted, (int)m_quit_source.Value);
	}

	/// <summary>
	/// After init_battle, resign must send battleResign. Nothing else about the battle is checked
	/// here.
	/// </summary>
	[UnitTestMethod]
	public void test_resign()
	{
		init_battle();
		m_battle.resign();
		assert_socket_emit("battleResign");
	}

	/// <summary>
	/// turn_timeout puts the battle in WaitingForOpponent and brings a debugTimeoutResume request.
	/// The resume reply raises the turn end event with is_timeout true. A pending local action
	/// delays the resume request until the action completes.
	/// </summary>
	[UnitTestMethod]
	public void test_turn_timeout()
	{
		init_battle();
		BattlePlayer player_local = m_battle.get_player(BattlePlayerType.Local);
		// TURN_END_JSON is parsed once and reused as the data for every event injected in this
		// test.
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(TURN_END_JSON);

		// The 1 is player_1's mana in BATTLE_INITIALIZED_JSON, which init_battle applied.
		Assert.isEqual(1, player_local.ManaCurrent);

		//!! SUCCEED - turn timed out
		m_last_socket_message = null;
		m_socket_adapter.socket_event("turn_timeout", data);
		Assert.isEqual(BattleState.WaitingForOpponent, m_battle.BattleState);
		assert_socket_emit("debugTimeoutResume");

		m_last_socket_message = null;
		// debug_timeout_resume_complete carries player_1 mana 0. The turn end listener is expected
		// to report 1, the mana before this payload, while ManaCurrent becomes 0 and the state
		// stays WaitingForOpponent.
		m_socket_adapter.socket_event("debug_timeout_resume_complete", data);
		Assert.isEqual(BattleState.WaitingForOpponent, m_battle.BattleState);
		Assert.isTrue(m_battle_turn_end_listener_called);
		Assert.isTrue(m_is_timeout);
		Assert.isEqual(1, m_local_mana_remaining); // this value is destroyed
		Assert.isEqual(0, player_local.ManaCurrent); // this value is destroyed
		Assert.isNull(m_last_socket_message); // if this event arrives, no action should be taken

		//!! SUCCEED - turn event ignored 
		m_socket_adapter.socket_event("turn_begin", TURN_BEGIN_ENEMY_JSON);
		// The enemy's turn_begin that follows the timeout leaves IsTurnOver false.
		Assert.isFalse(m_battle.IsTurnOver);

		//!! manually enqueue an event to check a very edge case that should not happen
		//!! -  note that this event will never complete
		TestAction a = new TestAction(m_battle.ActionManager);
		m_battle.ActionManager.enqueue_event(a, true);

		m_last_socket_message = null;
		// With the TestAction pending, turn_timeout must not send debugTimeoutResume at once.
		// Completing the action is what sends it.
		m_socket_adapter.socket_event("turn_timeout", data);
		Assert.isNull(m_last_socket_message); // if this event arrives, no action should be taken
		a.complete();
		assert_socket_emit("debugTimeoutResume");
	}

	// HELPERS
	private void assert_socket_emit(string event_name)
	{
		// Checks only the name of the latest captured request. Callers set m_last_socket_message
		// to null beforehand when they need the request to come from the step just taken.
		Assert.isNotNull(m_last_socket_message);
		Assert.isEqual(event_name, m_last_socket_message.EventName);
	}

	private void init_battle(string json = null)
	{
		// Connects, lets the fake report the connection, and then injects battle_initialized as a
		// parsed dictionary. A null json falls back to BATTLE_INITIALIZED_JSON, so the battle ends
		// at Ready with version 1 and player_1 active.
		m_battle.connect();
		m_socket_adapter.on_connect();
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(json ?? BATTLE_INITIALIZED_JSON);
		m_socket_adapter.socket_event("battle_initialized", data);
	}

	private void set_battle_state(string json)
	{
		// Compares the enum values as ints, so this relies on BattleState declaring Ready after
		// the earlier start-up states. A battle already at Ready or beyond skips init, which lets
		// a test call init_battle and then set_battle_state without connecting twice.
		if ((int)m_battle.BattleState < (int)BattleState.Ready)
		{
			init_battle();
		}
		// The state goes in as a raw string, while init_battle passes a parsed dictionary; the
		// fake accepts either form.
		m_socket_adapter.socket_event("game_state", json);
	}

	private void subtest_battle_initialized()
	{
		// Runs after test_battle has left the battle Initializing. Applying
		// BATTLE_INITIALIZED_JSON must reach Ready at version 1, raise the init start and complete
		// events in that order, create both players, invert the board, and not mark the battle as
		// reconnected.
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(BATTLE_INITIALIZED_JSON);
		m_socket_adapter.socket_event("battle_initialized", data);
		Assert.isEqual((int)BattleState.Ready, (int)m_battle.BattleState);
		Assert.isEqual(1, m_battle.GameStateVersion);
		Assert.isTrue(m_battle_init_complete_listener_called);
		Assert.isNotNull(m_battle.get_player(BattlePlayerType.Local));
		Assert.isNotNull(m_battle.get_player(BattlePlayerType.Enemy));
		Assert.isTrue(m_battle.IsBoardInverted);
		Assert.isFalse(m_battle.IsReconnectedBattle);

		BattlePlayer local = m_battle.get_player(BattlePlayerType.Local);
		Assert.isEqual(LOCAL_BATTLE_ID, local.ID);
		// active_player_id in the payload is player_1, so the active player and the local player
		// are the same object, and looking it up by id returns that object too.
		Assert.isEqual(local, m_battle.PlayerActive);
		Assert.isEqual(local, m_battle.get_player(LOCAL_BATTLE_ID));

		BattlePlayer enemy = m_battle.get_player(BattlePlayerType.Enemy);
		Assert.isEqual(ENEMY_BATTLE_ID, enemy.ID);

		//!! send ready event
		m_battle.player_ready();
		// player_ready is called just above and must send playerReady. The player_ready_complete
		// that follows must raise the ready event.
		Assert.isNotNull(m_last_socket_message);
		Assert.isEqual("playerReady", m_last_socket_message.EventName);

		m_battle_player_ready_listener_called = false;
		m_socket_adapter.socket_event("player_ready_complete", EMPTY_EVENT_JSON);
		Assert.isTrue(m_battle_player_ready_listener_called);
	}

	private void subtest_round_begin()
	{
		// round_begin carries round 1, and Round is expected to read 1 afterwards.
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(ROUND_BEGIN_JSON);
		m_socket_adapter.socket_event("round_begin", data);
		Assert.isTrue(m_battle_round_begin_listener_called);
		Assert.isEqual(1, m_battle.Round);
	}

	private void subtest_turn_begin()
	{
		// The enemy turn is sent first and the local turn second, so the battle finishes this
		// subtest on a local turn. The 30000 in both payloads reads as 30 seconds.
		Dictionary<string, object> data = MiniJsonExtensions.dictionary_from_json(TURN_BEGIN_ENEMY_JSON);
		m_socket_adapter.socket_event("turn_begin", data);
		Assert.isTrue(m_battle_turn_begin_listener_called);
		Assert.isEqual(30f, (float)m_battle.TurnSecondsRemaining);
		Assert.isEqual(ENEMY_BATTLE_ID, m_battle.PlayerActive.ID);
		Assert.isFalse(m_battle.IsLocalPlayerTurn);

		data = MiniJsonExtensions.dictionary_from_json(TURN_BEGIN_LOCAL_JSON);
		m_socket_adapter.socket_event("turn_begin", data);
		Assert.isTrue(m_battle_turn_begin_listener_called);
		Assert.isEqual(30f, (float)m_battle.TurnSecondsRemaining);
		Assert.isEqual(LOCAL_BATTLE_ID, m_battle.PlayerActive.ID);
		Assert.isTrue(m_battle.IsLocalPlayerTurn);
	}

	// TEST HOOKS
	private void on_battle_card_play_error_listener(CardReferenceBase card, IntVector2 board_position, PlayerActionError error)
	{
		// Records only that the error fired; the card, the position and the error code are not
		// kept.
		m_battle_card_play_error_listener_called = true;
	}

	private void on_battle_card_play_listener(Battle battle, CardActionPlay action)
	{
		// Stores the action for test_play_card and test_preview to inspect.
		m_last_card_action = action;
	}

	private void on_battle_emote_listener(BattlePlayer player, string emote_id)
	{
		// Stores who sent the emote and which emote it was, for comparison with the local and
		// enemy players in test_emote.
		m_last_emote_player = player;
		m_last_emote_id = emote_id;
	}

	private void on_battle_init_complete_listener(Battle battle, bool is_reconnecting)
	{
		// The events are static, so any Battle would reach this handler; the battle argument is
		// checked against m_battle. It also requires the start listener to have run already, which
		// enforces that init start comes before init complete.
		Assert.isEqual(m_battle, battle);
		Assert.isTrue(m_battle_init_start_listener_called);
		m_battle_init_complete_listener_called = true;
	}

	private void on_battle_init_start_listener(Battle battle, bool is_reconnecting)
	{
		// Identity check for the same reason, then records that init has started, which the
		// complete listener relies on.
		Assert.isEqual(m_battle, battle);
		m_battle_init_start_listener_called = true;
	}

	private void on_battle_opponent_disconnect_listener()
	{
		m_battle_opponent_disconnect_listener_called = true;
	}

	private void on_battle_opponent_reconnect_listener()
	{
		m_battle_opponent_reconnect_listener_called = true;
	}

	private void on_battle_over_listener(Battle battle, BattlePlayer winner, bool is_exiting)
	{
		// Keeps only the winner; is_exiting is not recorded.
		m_winner = winner;
	}

	private void on_battle_preview_listener(string preview_id)
	{
		// Stores the id that test_preview compares with the id of the request it sent.
		m_last_preview_id = preview_id;
	}

	private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
	{
		// Writes the source on every quit, including the BattleEnded quit in shutdown.
		m_quit_source = source;
	}

	private void on_battle_round_begin_listener(Battle battle)
	{
		// Identity check against m_battle, since the static event could be raised by another
		// Battle.
		Assert.isEqual(m_battle, battle);
		m_battle_round_begin_listener_called = true;
	}

	private void on_battle_turn_begin_listener(Battle battle)
	{
		// Identity check, then a flag that subtest_turn_begin checks after each of its two
		// turn_begin events.
		Assert.isEqual(m_battle, battle);
		m_battle_turn_begin_listener_called = true;
	}

	private void on_battle_turn_end_listener(Battle battle, bool is_timeout, int local_mana_remaining)
	{
		// Records the timeout flag and the local mana passed with the event. The tests compare the
		// mana with the player's ManaCurrent after the payload is applied.
		Assert.isEqual(m_battle, battle);
		m_battle_turn_end_listener_called = true;
		m_is_timeout = is_timeout;
		m_local_mana_remaining = local_mana_remaining;
	}

	private void on_battle_turn_end_paused_listener(Battle battle)
	{
		Assert.isEqual(m_battle, battle);
		// Identity check, then the flag that test_end_turn uses to tell a pause from a completed
		// turn end.
		m_battle_turn_end_pause_listener_called = true;
	}

	private void on_battle_unit_attack_listener(Battle battle, UnitActionAttack attack_action, bool is_move_attack)
	{
		// Stores the attack action in the field shared with moves; is_move_attack is not recorded.
		m_last_unit_action = attack_action;
	}

	private void on_battle_unit_attack_error_listener(UnitBase attacker, UnitBase target, PlayerActionError error)
	{
		// Keeps the attacker as well as the flag, so test_attack can check which unit was refused.
		m_battle_unit_attack_error_listener_called = true;
		m_unit = attacker;
	}

	private void on_battle_unit_move_listener(Battle battle, UnitActionMove move_action)
	{
		// Stores the move action in the field shared with attacks.
		m_last_unit_action = move_action;
	}

	private void on_battle_player_ready_listener()
	{
		// Set when player_ready_complete is handled; subtest_battle_initialized clears it just
		// before injecting that event.
		m_battle_player_ready_listener_called = true;
	}

	private void on_socket_disconnect_listener()
	{
		// Set when the adapter reports a disconnect; test_quit_battle expects a quit to cause one.
		m_socket_disconnect_listener_called = true;
	}

	private void on_socket_emit_listener(SocketEventInfo event_info)
	{
		// Keeps only the latest request; earlier ones are overwritten, so tests check a request
		// right after the step that sends it.
		m_last_socket_message = event_info;
	}
}
