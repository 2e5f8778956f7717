/*
 * Serializable description of one float material property animated over time.
 * interpolate_coroutine writes Lerp(StartValue, EndValue, Curve(t)) to the material each frame,
 * while t runs from 0 to 1 over Duration seconds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MaterialPropertyFloatInterpolationData
{
    [SerializeField]    string          m_property_name;

    [SerializeField]    float           m_start_value;

    [SerializeField]    float           m_end_value;

    [SerializeField]    float           m_duration;

    [SerializeField]    AnimationCurve  m_curve;

    //--------------------------------------------------------------------------

    public string               PropertyName        { get { return m_property_name; } }

    public float                StartValue          { get { return m_start_value; } }

    public float                EndValue            { get { return m_end_value; } }

    public float                Duration            { get { return m_duration; } }

    public AnimationCurve       Curve               { get { return m_curve; } }

    //--------------------------------------------------------------------------

    public IEnumerator      interpolate_coroutine(Material target)
    {
        if (null == target)
        {
            yield break;
        }

        // A zero or negative duration ends the coroutine at once without setting the property.
        if (0 >= Duration)
        {
            yield break;
        }
        
        var time = 0.0f;
        var t = 0.0f;

        while (t < 1.0f)
        {
            // While the world is paused, nothing is written and time does not advance, so the
            // animation resumes where it stopped.
            if (false == Main.IsWorldPaused)
            {
                // Checked again each frame because the material may be destroyed while the
                // coroutine waits.
                if (null == target)
                {
                    yield break;
                }

                target.SetFloat(PropertyName, Mathf.Lerp(StartValue, EndValue, Curve.Evaluate(t)));

                // Uses scaled delta time: for example, with Duration 2 at 60 fps, t grows by about
                // 0.0083 per frame.
                time += Time.deltaTime;
                t = time / Duration;
            }

            yield return null;
        }
    }
}
