/*
Projectiles are objects that travel from one position to the other on the main game board.  They're visually treated the same,
but certain projectiles can darken the screen during their flight based on certain conditions
*/

using UnityEngine;
using System;

public class WorldObjectProjectile : WorldObjectBase
{
    public static event Action<WorldObjectProjectile> on_projectile_target_reached_event;
    
    // PUBLIC OBJECT PROPERTIES
    public BattleEventBase BattleEvent { get; protected set; }
    public IntVector2 Target { get; protected set; }

    // PUBLIC INSPECTOR VARIABLES
    public bool DarkenScreen { get { return m_darken_screen; } }
    public bool IsTravelling { get { return m_is_travelling; } }

    // PUBLIC INSPECTOR VARIABLES
    [SerializeField] protected bool m_darken_screen;
    [SerializeField] protected float m_launch_angle;
    [SerializeField] protected PlaySoundData[] m_play_sound_data;
    [VisualEffectIndex][SerializeField] protected int m_target_reached_effect = -1;

    // PROTECTED OBJECT VARIABLES
    protected bool m_is_travelling;
    protected Vector3 m_target_world_pos = Vector3.zero;

    #region WorldObject code
    // Returns this object to its original pool
    public override void return_to_pool()
    {
        base.return_to_pool();
        BattleEvent = null;
        // Cleared so that a reused projectile gets its board target again in launch and does not
        // keep the stale one.
        Target = null;
        m_is_travelling = false;
    }
    #endregion

    #region Projectile code
    // Moves the projectile from the launch position to the target
    public void launch(BattlePlayerType owner_type, Vector3 launch_position, IntVector2 target, float target_height = 0.0f, BattleEventBase battle_event = null)
    {
        // Launches towards a target.  Determines the world position based on the board position and given height off the board
        if (target == null) return;
        Target = target;
        launch(owner_type, launch_position, MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(target, target_height), battle_event);
    }

    // Moves the projectile from the launch position to the target
    protected void launch(BattlePlayerType owner_type, Vector3 launch_position, Vector3 target, BattleEventBase battle_event = null)
    {
        m_owner_type = owner_type;
        Position = launch_position;
        m_target_world_pos = target;
        BattleEvent = battle_event;
        // Callers that give only a world position get the board cell derived from it.
        if (Target == null)
        {
            Target = MonoBehaviourSingleton<BoardManager>.Instance.world_to_board(target);
        }

        m_is_travelling = true;

        // Travel time is used only for the darken duration, so a TimeScale of zero here would
        // divide by zero.
        float travel_time = (Position - m_target_world_pos).magnitude / (m_move_speed * WorldObjectManager.TimeScale);

        if (DarkenScreen)
        {
            MonoBehaviourSingleton<BattleCameraController>.Instance.darken_screen_at_world_position(travel_time, new[] { Position, target });
        }

        MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_data);
    }

    // Called when the projectile reaches its target position
    protected void handle_target_reached()
    {
        m_is_travelling = false;

        if (m_visual_effects.is_index_valid(m_target_reached_effect))
        {
            m_visual_effects[m_target_reached_effect].spawn_effect(this);
        }

        if (on_projectile_target_reached_event != null)
        {
            on_projectile_target_reached_event(this);
        }
    }

    #endregion

    #region MonoBehaviour functions
    // Called every scaled physics frame
    protected virtual void FixedUpdate()
    {
        if (!m_is_travelling) return;

        // MoveTowards never overshoots, so the exact-arrival check below is reliable.
        Position = Vector3.MoveTowards(Position, m_target_world_pos, m_move_speed * Time.deltaTime * WorldObjectManager.TimeScale);

        // Check if the projectile is at the target position
        float sqr_distance = (m_target_world_pos - Position).sqrMagnitude;
        // Set off only once, because m_is_travelling is cleared in handle_target_reached.
        if (sqr_distance <= float.Epsilon)
        {
            handle_target_reached();
        }
    }
    #endregion
}
