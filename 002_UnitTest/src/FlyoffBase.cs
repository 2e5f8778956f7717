using System;
using UnityEngine;

/// <summary>
/// Choreography that FlyoffManager spawns, caps and pools. On creation it registers its duration;
/// once played through it hides itself and reports the dismissal so the manager pools it.
/// </summary>
public abstract class FlyoffBase : Choreography
{
  public static event Action<FlyoffBase> on_dismiss_event;

  [SerializeField]
  protected FlyoffDepth m_depth = FlyoffDepth.Screens;

  /// <summary>
  /// The FlyoffManager panel this flyoff is parented under.
  /// </summary>
  public FlyoffDepth Depth { get { return m_depth; } }

  /// <summary>
  /// Records the duration of one flyoff of this type with the manager.
  /// </summary>
  protected virtual void register()
  {
    MonoBehaviourSingleton<FlyoffManager>.Instance.register_duration(GetType(), calculate_duration(m_options));
  }

  protected override bool on_finished()
  {
    if (!base.on_finished())
    {
      return false;
    }

    NGUITools.SetActive(gameObject, false);
    if (on_dismiss_event != null)
    {
      on_dismiss_event(this);
    }
    return true;
  }

  protected override void Awake()
  {
    base.Awake();
    register();
  }
}
