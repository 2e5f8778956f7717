/*
 * Numeric and vector helpers. They cover integer wrapping, clamping, rounding to multiples, angle
 * conversion, biased random values, and 2D rotation, reflection and axis snapping. They also
 * include a spring damping step and evaluation of a smooth path through a point list built from
 * quadratic Bezier pieces.
 */
using System;
using UnityEngine;

public static class MathHelperVelrerio
{
    const double SECONDS_PER_MINUTE = 60.0;

    const double SECONDS_PER_HOUR = 3600.0;

    public static int   wrap(int value, int min, int max)
    {
        // The range includes both ends. Values below min are first shifted up by whole ranges so
        // that % sees a non-negative operand. For example, with min 0 and max 9, value -3 becomes
        // 7 and value 23 becomes 3.
        int range = max - min + 1;

        if (value < min)
        {
            value += range * ((min - value) / range + 1);
        }

        return min + (value - min) % range;
    }

    public static double   min(double a, double b)
    {
        return a < b ? a : b;
    }

    public static double   max(double a, double b)
    {
        return a > b ? a : b;
    }

    public static double    clamp(double value, double min, double max)
    {
        if (value < min)
        {
            return min;
        }
        else if (value > max)
        {
            return max;
        }

        return value;
    }

    /// <summary>
    /// The path starts at the first point, passes through the midpoint of each pair of neighbours
    /// and ends at the last point. The first and last pieces are straight half-segments. Each inner
    /// point is the control of a quadratic curve between its two neighbouring midpoints. Returns
    /// the piece index, or -1 with zero outputs when fewer than two points are given.
    /// </summary>
    public static int   bezier_evaluate (Vector3[] points, float raw_t, out Vector3 position, out Vector3 direction)
    {
        if (null == points || 2 > points.Length)
        {
            position = Vector3.zero;
            direction = Vector3.zero;

            return -1;
        }

        var last_index = points.Length - 1;
        // Each half-segment spans 1 / (2 * last_index) of raw_t. With 3 points, raw_t 0.5 gives
        // piece 1 and segment_t 0.5, raw_t 0.1 gives piece 0 and segment_t 0.2, and raw_t 0.9
        // gives piece 2 and segment_t 0.3.
        var segment_index = Mathf.Clamp(Mathf.FloorToInt((2 * raw_t * last_index + 1) / 2), 0, last_index);
        var segment_t = (raw_t - Mathf.Max(0, 2 * segment_index - 1) / (2.0f * last_index)) * last_index;

        var start = Vector3.zero;
        var end = Vector3.zero;
        var control = Vector3.zero;

        if (0 == segment_index)
        {
            start = points[0];
            end = (points[1] + points[0]) * 0.5f;
            // The end pieces cover only half a segment, so segment_t runs from 0 to 0.5 here and
            // is doubled for Lerp.
            position = Vector3.Lerp(start, end, 2.0f * segment_t);
            // Direction is not normalized, here or in the curved pieces.
            direction = end - start;
        }
        else if (points.Length - 1 == segment_index)
        {
            var entry_point = points.Length - 1;

            start = (points[entry_point - 1] + points[entry_point]) * 0.5f;
            end = points[entry_point];
            position = Vector3.Lerp(start, end, 2.0f * segment_t);
            direction = end - start;
        }
        else
        {
            start = (points[segment_index - 1] + points[segment_index]) * 0.5f;
            end = (points[segment_index + 1] + points[segment_index]) * 0.5f;
            control = points[segment_index];

            position = bezier_interpolate(start, end, control, segment_t);
            direction = bezier_direction(start, end, control, segment_t);
        }

        return segment_index;
    }

    public static Vector3 bezier_direction(Vector3 start, Vector3 end, Vector3 control, float t)
    {
        // The derivative of the quadratic Bezier, 2(1 - t)(control - start) + 2t(end - control),
        // written out in expanded form.
        return (2.0f * start - 4.0f * control + 2.0f * end) * t + 2.0f * control - 2.0f * start;
    }

    public static Vector3 bezier_interpolate(Vector3 start, Vector3 end, Vector3 control, float t)
    {
        var inverse_t = 1.0f - t;

        return inverse_t * inverse_t * start + 2.0f * inverse_t * t * control + t * t * end;
    }

    public static float     random_biased_lerp(float from, float to, float power)
    {
        // A power above 1 pushes results toward to, a power below 1 pushes them toward from, and a
        // power of 1 is uniform.
        return Mathf.Lerp(from, to, 1.0f - Mathf.Pow(UnityEngine.Random.value, power));
    }

    public static float     convert_360_degrees_to_180_degrees(float in_angle)
    {
        // The % keeps the sign of in_angle. For non-negative input the result lies in [-180, 180):
        // for example, 270 gives -90 and 540 gives -180.
        var angle = in_angle % 360.0f;

        return angle < 180.0f ? angle : angle - 360.0f;
    }

    public static double    round_to_multiple(double value, int multiple)
    {
        if (0 == multiple)
        {
            return value;
        }

        multiple = Math.Abs(multiple);

        var ceiled = ceil_to_multiple(value, multiple);
        var floored = floor_to_multiple(value, multiple);
        
        var diff_ceiled = ceiled - value;
        var diff_floored = value - floored;

        // Ties go to the ceiling. For example, 12.5 with multiple 5 has ceiling 15 and floor 10,
        // both 2.5 away, so the result is 15; 7 gives 5.
        if (diff_ceiled <= diff_floored)
        {
            return ceiled;
        }

        return floored;
    }

    public static double ceil_to_multiple(double value, int multiple)
    {
        // The value is rounded up to an integer before snapping, so 10.2 with multiple 5 becomes
        // 11 and then 15.
        var ceil = Math.Ceiling(value);

        if (0 == multiple)
        {
            return ceil;
        }

        multiple = Mathf.Abs(multiple);

        if (ceil == multiple)
        {
            return ceil;
        }

        if (0 == ceil % multiple)
        {
            return ceil;
        }

        return (Math.Floor(ceil / multiple) + 1) * multiple;
    }

    public static double floor_to_multiple(double value, int multiple)
    {
        var floor = Math.Floor(value);
        
        if (0 == multiple)
        {
            return floor;
        }

        multiple = Mathf.Abs(multiple);

        if (floor == multiple)
        {
            return floor;
        }

        if (0 == floor % multiple)
        {
            return floor;
        }

        // Math.Floor keeps negative values correct: -3 with multiple 5 gives -5.
        return Math.Floor(floor / multiple) * multiple;
    }

    public static void      face_direction(this Transform transform, Vector2 direction)
    {
        var rotation = Quaternion.identity;

        // Turns the transform so its local x axis points along direction, relative to its parent.
        rotation.SetFromToRotation(Vector3.right, direction);

        transform.localRotation = rotation;
    }

    /// <summary>
    /// Counter-clockwise rotation. The new x goes into a temporary because the y line still needs
    /// the old x; for example, (1, 0) rotated by pi/2 gives (0, 1). The argument is a copy, so the
    /// caller's vector is unchanged.
    /// </summary>
    public static Vector2   rotate(this Vector2 vector, float radians)
    {
        var c = Mathf.Cos(radians);
        var s = Mathf.Sin(radians);

        var x = vector.x * c - vector.y * s;

        vector.y = vector.x * s + vector.y * c;
        vector.x = x;

        return vector;
    }

    public static Vector2   reflect(this Vector2 vector, Vector2 surface_normal)
    {
        surface_normal.Normalize();

        // The normal is normalized first, so its length does not matter: (1, -1) against normal
        // (0, 2) gives (1, 1).
        return vector - 2.0f * Vector2.Dot(vector, surface_normal) * surface_normal;
    }

    public static Vector2   nearest_axis(this Vector2 vector)
    {
        // Ties keep y, so (2, -2) becomes (0, -1); (3, -4) also becomes (0, -1).
        if (Mathf.Abs(vector.x) > Math.Abs(vector.y))
        {
            vector.y = 0.0f;
        }
        else
        {
            vector.x = 0.0f;
        }

        return vector.normalized;
    }

    public static float     spring_dampen(ref float velocity, float strength, float delta_time)
    {
        // Caps delta_time at one second, which means at most 1000 decay steps.
        if (1.0f < delta_time)
        {
            delta_time = 1.0f;
        }

        var base_force = 1.0f - strength * 0.001f;
        var exponent = Mathf.RoundToInt(delta_time * 1000.0f);
        var force = Mathf.Pow(base_force, exponent);
        // Decay runs per millisecond: velocity is scaled by base_force once per whole ms, and
        // distance is the integral of that decaying velocity. For example, strength 10 over 16 ms
        // gives base 0.99, force about 0.851 and distance about 14.8 times velocity before the
        // 0.06 scale.
        var distance = velocity * ((force - 1.0f) / Mathf.Log(base_force));

        velocity = velocity * force;

        return distance * 0.06f; // adjust for speed
    }
}
