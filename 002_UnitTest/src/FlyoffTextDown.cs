using UnityEngine;

/// <summary>
/// Inherits from the up text, so the manager counts it as text.
/// </summary>
public class FlyoffTextDown : FlyoffTextUp
{
  public override void play(Choreography.Options options) 
  {
    if (m_path_default == null)
    {
      build_paths();
    }

    // Down text needs to fly the opposite direction when targetting a downwards transform.
    if (options.BezierOptions.End != null && (options.BezierOptions.End as Transform).position.y >= options.ChoreographyOrigin.transform.position.y + options.ChoreographyOriginOffset.y)
    {
      m_bezier.Points = m_path_shifted;
    }
    else
    {
      m_bezier.Points = m_path_default;
    }

    base.play(options);
  }
}
