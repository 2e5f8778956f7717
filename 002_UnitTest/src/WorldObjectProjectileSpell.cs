/*
 * Launches a spell projectile from a point above its target cell, tilted by the inspector launch
 * angle, which is mirrored for the enemy side.
 */
using UnityEngine;

public class WorldObjectProjectileSpell : WorldObjectProjectile
{
    // CONSTANTS
    private const float SPAWN_HEIGHT = 5.0f;
    
    // PUBLIC OBJECT FUNCTIONS
    public void launch(BattlePlayerType owner_type, IntVector2 target, CardActionPlay play_action)
    {
        float launch_angle = m_launch_angle;
        if (owner_type == BattlePlayerType.Enemy)
        {
            // Negating the angle flips the offset's x sign.
            launch_angle = -launch_angle;
        }

        // Horizontal shift that puts the start on the angled line; e.g. 30 degrees gives 5 × tan
        // 30° ≈ 2.89.
        float x_offset = SPAWN_HEIGHT * Mathf.Tan(Mathf.Deg2Rad * launch_angle);

        Vector3 offset = new Vector3(x_offset, SPAWN_HEIGHT, 0);
        Vector3 world_pos = MonoBehaviourSingleton<BoardManager>.Instance.board_to_world(target);
        Vector3 launch_position = world_pos + offset;

        launch(owner_type, launch_position, target, 0.0f, play_action);
        LocalRotation = Quaternion.AngleAxis(-launch_angle, Vector3.forward);
    }
}
