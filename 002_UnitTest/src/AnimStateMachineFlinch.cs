using UnityEngine;

/// <summary>
/// Behaviour on a unit's flinch state. A flinch from lethal damage starts the unit's death
/// sequence, ramping its animation to a stop.
/// </summary>
public class AnimStateMachineFlinch : StateMachineBehaviour
{
    [SerializeField]
    private float m_death_ramp_duration = 0.3f;

    public WorldObjectUnit WorldObject { get; set; }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo state_info, int layer_index)
    {
        // trigger_death_sequence checks that the flinch comes from damage that kills the unit.
        if (WorldObject != null)
        {
            WorldObject.trigger_death_sequence(m_death_ramp_duration);
        }
    }
}
