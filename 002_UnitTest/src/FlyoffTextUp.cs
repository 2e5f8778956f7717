/*
 * A text flyoff that follows one of two bezier paths. It uses the original path, or a copy shifted
 * so that it ends where the original starts when the end target is at or below the origin.
 */
using UnityEngine;

public class FlyoffTextUp : FlyoffBase
{
  protected Vector3[] m_path_default;
  protected Vector3[] m_path_shifted;

  public override void play(Choreography.Options options)
  {
    if (m_path_default == null)
    {
      build_paths();
    }

    if (options.BezierOptions.End != null && (options.BezierOptions.End as Transform).position.y <= options.ChoreographyOrigin.transform.position.y + options.ChoreographyOriginOffset.y)
    {
      m_bezier.Points = m_path_shifted;
    }
    else
    {
      m_bezier.Points = m_path_default;
    }

    base.play(options);
  }

  protected void build_paths()
  {
    // Points (0,0), (0,2), (0,5) give a shift of (0,-5), so the shifted path runs (0,-5) to (0,0).
    Vector3 shift = m_bezier.Points[0] - m_bezier.Points[m_bezier.Points.Length - 1];
    m_path_default = new Vector3[m_bezier.Points.Length];
    m_path_shifted = new Vector3[m_bezier.Points.Length];
    for (int i = 0; i < m_bezier.Points.Length; ++i)
    {
      m_path_default[i] = m_bezier.Points[i];
      m_path_shifted[i] = m_bezier.Points[i] + shift;
    }
  }
}
