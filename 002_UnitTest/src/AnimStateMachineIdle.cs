using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Behaviour on a unit's idle states: "Idle" for IdleAnimType.Normal, "Idle" plus the type name for
/// the others. Back in idle the unit turns to face its board direction again, e.g. after an attack
/// turned it towards its target.
/// </summary>
public class AnimStateMachineIdle : StateMachineBehaviour
{
    public static readonly Dictionary<IdleAnimType, int> STATE_HASHES = build_state_hashes();

    public WorldObjectUnit WorldObject { get; set; }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo state_info, int layer_index)
    {
        if (WorldObject == null)
        {
            return;
        }

        var rotation = WorldObject.get_rotation(WorldObject.Direction);
        if (WorldObject.LocalRotation != rotation)
        {
            WorldObject.face_direction(WorldObject.Direction, WorldObject.get_rotation_duration(rotation));
        }
    }

    private static Dictionary<IdleAnimType, int> build_state_hashes()
    {
        var state_hashes = new Dictionary<IdleAnimType, int>();
        foreach (IdleAnimType idle_type in Enum.GetValues(typeof(IdleAnimType)))
        {
            var state_name = idle_type == IdleAnimType.Normal ? "Idle" : "Idle" + idle_type;
            state_hashes[idle_type] = Animator.StringToHash(state_name);
        }
        return state_hashes;
    }
}
