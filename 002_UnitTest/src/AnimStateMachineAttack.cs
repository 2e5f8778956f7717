using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Behaviour on a unit's attack state. Each attack turns the unit towards the rotation queued for
/// it, and once the state reaches the hit time a critical strike pauses the animation.
/// </summary>
public class AnimStateMachineAttack : StateMachineBehaviour
{
    /// <summary>
    /// Normalized time of the attack state at which the hit lands.
    /// </summary>
    [SerializeField]
    private float m_hit_time = 0.5f;
    [SerializeField]
    private float m_critical_strike_pause_duration = 0.2f;

    private bool m_has_hit;
    private Queue<Quaternion> m_rotation_targets = new Queue<Quaternion>();

    public WorldObjectUnit WorldObject { get; set; }

    /// <summary>
    /// Queued per attack and used up, one per entry of the attack state.
    /// </summary>
    public void add_rotation_target(Quaternion rotation_target)
    {
        m_rotation_targets.Enqueue(rotation_target);
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo state_info, int layer_index)
    {
        m_has_hit = false;
        if (m_rotation_targets.Count == 0)
        {
            return;
        }

        var rotation_target = m_rotation_targets.Dequeue();
        if (WorldObject != null)
        {
            WorldObject.face_direction(rotation_target, WorldObject.get_rotation_duration(rotation_target));
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo state_info, int layer_index)
    {
        if (m_has_hit || WorldObject == null || state_info.normalizedTime < m_hit_time)
        {
            return;
        }

        // trigger_critical_strike does nothing unless the current attack is critical.
        m_has_hit = true;
        WorldObject.trigger_critical_strike(m_critical_strike_pause_duration);
    }
}
