using UnityEngine;

/// <summary>
/// Added to a unit's visual, next to its animator, to receive the attack clips' animation events
/// and hand them to the unit.
/// </summary>
public class AnimEventAttack : MonoBehaviour
{
    public WorldObjectUnit WorldObject { get; set; }

    // Animation event: a ranged attack releases its projectile.
    public void launch_projectile()
    {
        if (WorldObject != null)
        {
            WorldObject.launch_projectile();
        }
    }

    // Animation event: a melee attack hits its next target.
    public void perform_pending_event()
    {
        if (WorldObject != null)
        {
            WorldObject.perform_pending_event();
        }
    }

    // Animation event: plays the unit's visual effect with that index.
    public void spawn_visual_effect(int index)
    {
        if (WorldObject != null)
        {
            WorldObject.spawn_visual_effect(index);
        }
    }
}
