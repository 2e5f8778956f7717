/*
 * Tests BattlePlayer by feeding JSON dictionaries to apply_data along with a card manager built by
 * UnitTestHelper. Each test then checks the parsed identity, board side, mana, hand, tower card
 * and cast checks. A static mana-changed event is hooked in setup, and its latest delta is kept in
 * m_mana_delta. test_player_local applies three payloads in turn to one player, so each delta is
 * measured against the state the previous payload left.
 */
using System.Collections.Generic;
using UnitTest;

public class UnitTestBattlePlayer : TestCase
{
    private const string PLAYER_LOCAL_ID = "player_1";
    private const string PLAYER_OPPONENT_ID = "player_2";
    /// <summary>
    /// Local player with mana 2 and three active cards. The test expects the name without its "#"
    /// suffix, a four-slot hand whose unused slot is null, and a different cast error for each
    /// card.
    /// </summary>
    private const string PLAYER_LOCAL_JSON = @"{
    ""id"": ""player_1"",
    ""name"": ""Player 1#TEST1"",
    ""mana"": 2,
    ""bonus_mana_applied"": 0,
    ""has_mana_coin"": true,
    ""board_side"": ""left"",
    ""tower_attack_count"": 0,
    ""clan_name"": ""Clan 1"",
    ""trophies"": 100,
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
    ""active_cards"": [
      {
        ""base_id"": ""U1001"",
        ""card_level"": 1,
        ""mana_cost"": 1,
          ""valid_target_positions"": [],
          ""valid_deploy_positions"": [],
          ""playable"": true
      },
      {
          ""base_id"": ""U1002"",
          ""card_level"": 1,
          ""mana_cost"": 2,
          ""valid_target_positions"": [ ],
          ""valid_deploy_positions"": [ 0, 1, 2, 3, 4 ],
          ""playable"": true
      },
      {
        ""base_id"": ""S1002"",
        ""card_level"": 1,
          ""mana_cost"": 3,
          ""valid_target_positions"": [ 0 ],
          ""valid_deploy_positions"": [],
          ""playable"": false
      }
    ]
  }";
    /// <summary>
    /// Same player after mana drops from 2 to 1 and the hand empties; the expected delta is 1 - 2 =
    /// -1.
    /// </summary>
    private const string PLAYER_LOCAL_SPENT_MANA_JSON = @"{
    ""id"": ""player_1"",
    ""name"": ""Player 1#TEST1"",
    ""mana"": 1,
    ""bonus_mana_applied"": 0,
    ""has_mana_coin"": true,
    ""board_side"": ""left"",
    ""tower_attack_count"": 0,
    ""clan_name"": ""Clan 1"",
    ""trophies"": 100,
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
    ""active_cards"": []
  }";
    /// <summary>
    /// Mana is back to 2 with bonus_mana_applied 1 and the coin used up, so the delta is 2 - 1 =
    /// +1.
    /// </summary>
    private const string PLAYER_LOCAL_BONUS_MANA_JSON = @"{
    ""id"": ""player_1"",
    ""name"": ""Player 1#TEST1"",
    ""mana"": 2,
    ""bonus_mana_applied"": 1,
    ""has_mana_coin"": false,
    ""board_side"": ""left"",
    ""tower_attack_count"": 0,
    ""clan_name"": ""Clan 1"",
    ""trophies"": 100,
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
    ""active_cards"": []
  }";
    /// <summary>
    /// Sparse opponent data with no name, clan, trophies, tower ability or cards. The test shows
    /// that the missing clan leaves ClanName null rather than failing.
    /// </summary>
    private const string PLAYER_OPPONENT_JSON = @"{
    ""id"": ""player_2"",
    ""name"": ""Player 2#TEST2"",
    ""mana"": 1,
    ""bonus_mana_applied"": 0,
    ""has_mana_coin"": false,
    ""board_side"": ""right"",
    ""tower_attack_count"": 1,
  }";

    public UnitTestBattlePlayer() { }

    public override void setup()
    {
        // The card manager is passed into every apply_data call so the card entries in the JSON
        // can be turned into card references.
        m_card_manager = UnitTestHelper.setup_card_manager();
        BattlePlayer.on_battle_player_mana_changed_event += on_battle_player_mana_changed_listener;
    }

    public override void shutdown()
    {
        RESTfulServerCallManager.shutdown();
        m_card_manager.shutdown();
        m_card_manager = null;
        BattlePlayer.on_battle_player_mana_changed_event -= on_battle_player_mana_changed_listener;
    }

    [UnitTestMethod]
    public void test_player_local()
    {
        BattlePlayer battle_player = new BattlePlayer(BattlePlayerType.Local);
        Assert.isEqual(BattlePlayerType.Local, battle_player.BattlePlayerType);
        // This first apply goes from a fresh player with 0 mana to 2, so the event reports a delta
        // of +2.
        battle_player.apply_data(PLAYER_LOCAL_JSON.dictionary_from_json(), m_card_manager);
        Assert.isEqual(PLAYER_LOCAL_ID, battle_player.ID);
        Assert.isEqual(BoardSide.Left, battle_player.BoardSide);
        Assert.isEqual("Player 1", battle_player.Name);
        Assert.isEqual("Clan 1", battle_player.ClanName);
        Assert.isEqual(100, battle_player.Trophies);
        Assert.isTrue(battle_player.HasManaCoin);
        Assert.isEqual(0, battle_player.ManaBonus);
        Assert.isEqual(2, battle_player.ManaCurrent);
        Assert.isEqual(2, battle_player.ManaMax);
        Assert.isEqual(2, m_mana_delta);
        List<CardReferenceBase> _cards = battle_player.Hand;
        Assert.isEqual(4, _cards.Count);
        Assert.isEqual("U1001", _cards[0].BaseID);
        Assert.isEqual("U1002", _cards[1].BaseID);
        Assert.isEqual("S1002", _cards[2].BaseID);
        // Three cards fill slots 0 to 2 in JSON order, and the fourth slot stays null.
        Assert.isNull(_cards[3]);
        Assert.isEqual("T1001", battle_player.TowerCard.BaseID);
        Assert.isTrue(battle_player.TowerCard.is_valid_target(new IntVector2(27)));
        Assert.isEqual(PlayerActionError.Invalid, battle_player.can_cast_card(null));
        // S1002 costs 3 but only 2 mana is available, and insufficient mana is the error reported
        // for it.
        Assert.isEqual(PlayerActionError.InsufficientMana, battle_player.can_cast_card(_cards[2]));
        // U1001 has no target or deploy positions, so it fails with NoValidTarget even though it
        // is affordable.
        Assert.isEqual(PlayerActionError.NoValidTarget, battle_player.can_cast_card(_cards[0]));
        Assert.isEqual(PlayerActionError.None, battle_player.can_cast_card(_cards[1]));
        Assert.isEqual(PlayerActionError.TowerAlreadyUsed, battle_player.can_cast_card(battle_player.TowerCard));

        // Test mana spend.
        battle_player.apply_data(PLAYER_LOCAL_SPENT_MANA_JSON.dictionary_from_json(), m_card_manager);
        Assert.isEqual(0, battle_player.ManaBonus);
        Assert.isEqual(1, battle_player.ManaCurrent);
        // ManaMax stays 2 while current mana falls to 1, so the maximum is kept across applies
        // rather than copied from the latest mana value.
        Assert.isEqual(2, battle_player.ManaMax);
        Assert.isEqual(-1, m_mana_delta);

        // Test mana bonus.
        battle_player.apply_data(PLAYER_LOCAL_BONUS_MANA_JSON.dictionary_from_json(), m_card_manager);
        Assert.isEqual(1, battle_player.ManaBonus);
        Assert.isEqual(2, battle_player.ManaCurrent);
        Assert.isEqual(2, battle_player.ManaMax);
        Assert.isEqual(1, m_mana_delta);

        // The shutdown is explicit because each test creates its own player outside setup.
        battle_player.shutdown();
    }

    [UnitTestMethod]
    public void test_player_opponent()
    {
        // An enemy player is parsed from the same dictionary format, and its side comes from
        // "right".
        BattlePlayer battle_player = new BattlePlayer(BattlePlayerType.Enemy);
        Assert.isEqual(BattlePlayerType.Enemy, battle_player.BattlePlayerType);
        battle_player.apply_data(PLAYER_OPPONENT_JSON.dictionary_from_json(), m_card_manager);
        Assert.isEqual(PLAYER_OPPONENT_ID, battle_player.ID);
        Assert.isEqual(BoardSide.Right, battle_player.BoardSide);
        Assert.isNull(battle_player.ClanName);
        Assert.isFalse(battle_player.HasManaCoin);
        battle_player.shutdown();
    }

    #region Callbacks

    void on_battle_player_mana_changed_listener(BattlePlayer player, int delta)
    {
        // Only the most recent delta is kept, so each assert must come right after the apply_data
        // call that caused it.
        m_mana_delta = delta;
    }

    #endregion

    #region Private

    private CardManager m_card_manager;
    int m_mana_delta;

    #endregion
}
