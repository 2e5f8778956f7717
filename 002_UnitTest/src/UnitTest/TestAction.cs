/*
 * Test events whose begin and complete hooks assert their state in a BattleActionManager, and
 * whose affected tiles are fixed at construction.
 */
using System.Collections;
using System.Collections.Generic;

namespace UnitTest
{
public class TestAction : BattleEventBase
{
    protected BattleActionManager m_action_manager;
    protected IntVector2[] m_effected_tiles;

    public TestAction(BattleActionManager action_manager, params IntVector2[] effected_tiles) : base("Test")
    {
        m_action_manager = action_manager;
        m_effected_tiles = effected_tiles;
    }

    /// <summary>
    /// Forced to true because the name-only base constructor leaves ID at -1, which the base check
    /// would reject.
    /// </summary>
    public override bool IsValid { get { return true; } }

    public override IEnumerable<IntVector2> get_effected_tiles()
    {
        // This is null only when null is passed explicitly; calling the constructor with no tiles
        // gives an empty array.
        if (m_effected_tiles == null)
        {
            yield break;
        }

        for (var i = 0; i < m_effected_tiles.Length; ++i)
        {
            yield return m_effected_tiles[i];
        }
    }

    /// <summary>
    /// Replaces the default hook that completes at once, so a TestAction stays Active until
    /// complete() is called; it also asserts that the manager still holds the action as queued.
    /// </summary>
    protected override void on_begin()
    {
        Assert.isTrue(m_action_manager.is_queued(this));
    }

    protected override void on_complete()
    {
        Assert.isTrue(m_action_manager.is_queued(this));
    }
}

public class TestActionInstant : TestAction
{
    public TestActionInstant(BattleActionManager action_manager, params IntVector2[] effected_tiles) : base(action_manager, effected_tiles)
    {
    }

    /// <summary>
    /// Completes inside begin, then asserts that the manager has dropped the action from its queue
    /// by the time complete() returns.
    /// </summary>
    protected override void on_begin()
    {
        base.on_begin();
        complete();
        Assert.isFalse(m_action_manager.is_queued(this));
    }
}
}
