using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Behaviour on a unit's animator controller that follows which animation state plays and reports
/// each change. States are matched by name: "Attack" is UnitAnimStateType.Attack, the idle states of
/// AnimStateMachineIdle are Idle, and any other state counts as Null.
/// </summary>
public class AnimStateMachineUnit : StateMachineBehaviour
{
    private static readonly Dictionary<int, UnitAnimStateType> STATE_TYPES = build_state_types();

    public static event Action<AnimStateMachineUnit, UnitAnimStateType, UnitAnimStateType> on_anim_state_transition_event;

    // Set on the controller: whether it holds these optional animations.
    [SerializeField]
    private bool m_has_battlecry = false;
    [SerializeField]
    private bool m_has_celebrate = false;
    [SerializeField]
    private bool m_has_deathrattle = false;
    [SerializeField]
    private bool m_has_taunt = false;

    public UnitAnimStateType CurrentState { get; private set; } = UnitAnimStateType.Null;

    public int CurrentStateHash { get; private set; }

    public bool HasBattlecry { get { return m_has_battlecry; } }

    public bool HasCelebrate { get { return m_has_celebrate; } }

    public bool HasDeathrattle { get { return m_has_deathrattle; } }

    public bool HasTaunt { get { return m_has_taunt; } }

    /// <summary>
    /// Every entered state is a transition, also re-entering the same one, e.g. a restarted flinch.
    /// </summary>
    public override void OnStateEnter(Animator animator, AnimatorStateInfo state_info, int layer_index)
    {
        UnitAnimStateType new_state;
        if (!STATE_TYPES.TryGetValue(state_info.shortNameHash, out new_state))
        {
            new_state = UnitAnimStateType.Null;
        }

        var prev_state = CurrentState;
        CurrentState = new_state;
        CurrentStateHash = state_info.fullPathHash;

        if (on_anim_state_transition_event != null)
        {
            on_anim_state_transition_event(this, prev_state, new_state);
        }
    }

    private static Dictionary<int, UnitAnimStateType> build_state_types()
    {
        var state_types = new Dictionary<int, UnitAnimStateType>();
        foreach (string state_name in Enum.GetNames(typeof(UnitAnimStateType)))
        {
            state_types[Animator.StringToHash(state_name)] = (UnitAnimStateType)Enum.Parse(typeof(UnitAnimStateType), state_name);
        }
        foreach (var state_hash in AnimStateMachineIdle.STATE_HASHES.Values)
        {
            state_types[state_hash] = UnitAnimStateType.Idle;
        }
        return state_types;
    }
}
