using UnityEngine;

public class WorldObjectProjectileUnit  : WorldObjectProjectile {

    // PRIVATE OBJECT VARIABLES
    private float m_gravity;
    private float m_travel_time_remaining;
    private Vector3 m_velocity = Vector3.zero;
    
    // PUBLIC OBJECT FUNCTIONS
    public void launch(WorldObjectUnit launcher, IntVector2 target, BattleEventBase battle_event = null)
    {
        AttachPoint attach_point = launcher.get_attach_point(AttachPointType.ProjectileSpawn);

        Vector3 launcher_world_pos = attach_point.Position;
        
        // The target height equals the launch height, so the arc starts and ends at the same y.
        launch(launcher.OwnerType, launcher_world_pos, target, launcher_world_pos.y, battle_event);
        on_launch();
    }

    // Moves the projectile from the launch position to the target
    public void launch(WorldObjectUnit launcher, WorldObjectUnit target, BattleEventBase battle_event = null)
    {
        AttachPoint attach_point = launcher.get_attach_point(AttachPointType.ProjectileSpawn);
        Vector3 launcher_world_pos = attach_point.Position;
        Vector3 target_world_pos = target.OffsetPosition;
        // The target is flattened to the launcher's height, which is what the symmetric arc from
        // on_launch requires.
        target_world_pos.y = launcher_world_pos.y;

        launch(launcher.OwnerType, launcher_world_pos, target_world_pos, battle_event);
        on_launch();
    }

    // Gets the velocity vector that is required to get from the current position to the target position given the set speed and launch angle
    // Uses the projectile formula from Wikipedia
    private Vector3 get_launch_velocity(Vector3 direction)
    {
        float move_speed_sqr = m_move_speed * m_move_speed;
        float cos_angle = Mathf.Cos(m_launch_angle * Mathf.Deg2Rad);

        Vector3 velocity = direction;
        velocity *= m_move_speed;
        // Vertical speed chosen so that the velocity's angle from horizontal is the launch angle:
        // v·tan θ = sqrt(v²/cos²θ − v²).
        velocity.y = Mathf.Sqrt(move_speed_sqr / Mathf.Pow(cos_angle, 2.0f) - move_speed_sqr);

        return velocity;
    }

    // Sets the proper trajectory to hit the target
    private void on_launch()
    {
        Vector3 launch_direction = m_target_world_pos - Position;
        float target_dist = launch_direction.magnitude;
        // Divides by zero when the launch and target positions coincide.
        launch_direction /= target_dist;

        m_travel_time_remaining = target_dist / m_move_speed;
        m_velocity = get_launch_velocity(launch_direction);
        // Gravity set so the vertical speed reverses exactly over the flight time: with vy = 4 and
        // t = 2, g = −4, and the projectile lands back at its launch height.
        m_gravity = -2.0f * m_velocity.y / m_travel_time_remaining;

        LocalRotation = Quaternion.AngleAxis(-m_launch_angle, Vector3.forward);
    }

    // Called every scaled physics frame
    protected override void FixedUpdate()
    {
        // Returns when paused, since with a zero scale the projectile would not move and
        // LookRotation could get a degenerate direction.
        if (!m_is_travelling || WorldObjectManager.TimeScale <= 0f) return;

        float dt = Time.deltaTime * WorldObjectManager.TimeScale;

        Position += m_velocity * dt;
        LocalRotation = Quaternion.LookRotation(m_velocity);
        m_velocity.y += m_gravity * dt;

        m_travel_time_remaining -= dt;
        // Arrival is timed from the flight time and not tested by distance, so the launch-time
        // setup has to match this integration.
        if (m_travel_time_remaining <= 0.0f)
        {
            handle_target_reached();
        }
    }
}
