/*
 * Pools and plays flyoff animations, keyed by the concrete flyoff type and parented under one of
 * three depth panels. Every request ends in show_flyoff. At the global cap it reuses the oldest
 * active flyoff of that type; otherwise it takes one from the pool or creates one, records it as
 * active and plays it. The dismiss listener that setup subscribes moves finished flyoffs back to
 * the pool and lowers the counters. Resource flyoffs also pause the matching HUDTop widget, fly to
 * it, unpause it, and queue a text flyoff with the amount after they arrive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FlyoffManager : MonoBehaviourSingleton<FlyoffManager>
{
  /// <summary>
  /// Near-zero scale that hides a depth panel while its objects stay active.
  /// </summary>
  public static readonly Vector3 HIDDEN_SCALE = new Vector3(0.0001f, 0.0001f, 0.0001f);

  public float SpawnDelay { get { return m_spawn_delay; } }

  [SerializeField]
  private Transform m_panel_transform_popups;
  [SerializeField]
  private Transform m_panel_transform_screens;
  [SerializeField]
  private Transform m_panel_transform_world;

  /// <summary>
  /// Seconds between successive flyoffs in a batch; get_flyoff_duration also adds it once per
  /// flyoff.
  /// </summary>
  [SerializeField]
  private float m_spawn_delay;

  /// <summary>
  /// Extra seconds added before the amount text of types registered as bonus.
  /// </summary>
  [SerializeField]
  private float m_bonus_text_delay;

  /// <summary>
  /// Shape the get_flyoff_count curve: amounts up to m_count_linear_cap map one-to-one, the excess
  /// is raised to this exponent, and the result is capped at m_count_max.
  /// </summary>
  [SerializeField]
  private float m_count_exponent;

  [SerializeField]
  private int m_count_max;

  [SerializeField]
  private int m_count_linear_cap;

  /// <summary>
  /// Caps one resource batch, measured against the current non-text active count.
  /// </summary>
  [SerializeField]
  private int m_total_resource_max;

  /// <summary>
  /// When the active count reaches this cap (text flyoffs use the next field), show_flyoff reuses
  /// an active flyoff instead of adding one.
  /// </summary>
  [SerializeField]
  private int m_global_max;

  [SerializeField]
  private int m_global_max_text;

  private Dictionary<FlyoffDepth, Transform> m_panel_transforms = new Dictionary<FlyoffDepth, Transform>();
  /// <summary>
  /// Active flyoffs per type in the order they were added, so the front entry is the one reused at
  /// the cap.
  /// </summary>
  private Dictionary<Type, List<FlyoffBase>> m_active_flyoffs = new Dictionary<Type, List<FlyoffBase>>();
  /// <summary>
  /// Shared options that the show methods reset and refill before each show_flyoff call.
  /// </summary>
  private Choreography.Options m_flyoff_options = new Choreography.Options();
  private Dictionary<Type, List<FlyoffBase>> m_flyoff_pool = new Dictionary<Type, List<FlyoffBase>>();
  /// <summary>
  /// Filled by the register_* methods; a missing entry makes callers run register_flyoff and then
  /// look again.
  /// </summary>
  private Dictionary<Type, PlayerResourceType> m_flyoff_to_player_resource = new Dictionary<Type, PlayerResourceType>();
  private Dictionary<Type, float> m_durations = new Dictionary<Type, float>();
  List<Type> m_bonus_types = new List<Type>(20);
  /// <summary>
  /// Seeded with each resource type so that the ++, -- and lookups find a key; any other resource
  /// type would throw KeyNotFoundException.
  /// </summary>
  private Dictionary<PlayerResourceType, int> m_num_flyoffs_resource = new Dictionary<PlayerResourceType, int> {
    {PlayerResourceType.Invalid, 0},
    {PlayerResourceType.CurrencyPremium, 0},
    {PlayerResourceType.CurrencySoft, 0},
    {PlayerResourceType.XP, 0},
    {PlayerResourceType.VIP, 0},
    {PlayerResourceType.VIPTime, 0}
  };
  /// <summary>
  /// Separate counts for FlyoffTextUp subclasses and all other types, compared against the two
  /// global caps in is_at_max.
  /// </summary>
  private int m_num_active_flyoffs = 0;
  private int m_num_active_flyoffs_text = 0;

  /// <summary>
  /// Call once; without it, dismissed flyoffs never leave the active lists or reach the pool.
  /// </summary>
  public void setup()
  {
    add_listeners();
  }

  public void toggle_depth(FlyoffDepth depth, bool visible)
  {
    // Only the three depths added in Awake have panels; any other depth throws.
    m_panel_transforms[depth].localScale = visible ? Vector3.one : HIDDEN_SCALE;
  }

  public void toggle_all_depths(bool visible)
  {
    toggle_depth(FlyoffDepth.Popups, visible);
    toggle_depth(FlyoffDepth.Screens, visible);
    toggle_depth(FlyoffDepth.World, visible);
  }

  public void register_duration(Type type, float duration)
  {
    m_durations[type] = duration;
  }

  public void register_resource(Type type, PlayerResourceType player_resource_type)
  {
    m_flyoff_to_player_resource[type] = player_resource_type;
  }

  public void register_bonus(Type type)
  {
    m_bonus_types.Add(type);
  }

  /// <summary>
  /// Lists are keyed by the exact type passed to show_flyoff, so a subclass of T does not count.
  /// </summary>
  public bool is_active<T>() where T : FlyoffBase
  {
    List<FlyoffBase> flyoffs = null;
    if (m_active_flyoffs.TryGetValue(typeof(T), out flyoffs))
    {
      return flyoffs.Count > 0;
    }
    return false;
  }

  public bool is_any_active(List<Type> exclusions = null)
  {
    foreach (KeyValuePair<Type, List<FlyoffBase>> pair in m_active_flyoffs)
    {
      if (exclusions != null && exclusions.Contains(pair.Key))
      {
        continue;
      }

      if (pair.Value.Count > 0)
      {
        return true;
      }
    }
    return false;
  }

  public bool is_any_active(PlayerResourceType player_resource_type)
  {
    return m_num_flyoffs_resource[player_resource_type] > 0;
  }

  /// <summary>
  /// With 3 flyoffs, delay 0.5 and spawn delay 0.1, show delays are 0.5, 0.6 and 0.7; the returned
  /// duration leaves out the starting delay.
  /// </summary>
  public float show_flyoffs<T>(Choreography.Options options_template, int flyoff_count, float delay = 0) where T : FlyoffBase
  {
    for (int i = 0; i < flyoff_count; ++i)
    {
      Choreography.Options options = options_template;
      options.ShowDelay = delay;
      show_flyoff<T>(options);

      delay += m_spawn_delay;
    }

    return get_flyoff_duration<T>(flyoff_count);
  }

  public T show_flyoff<T>(Choreography.Options options) where T : FlyoffBase
  {
    List<FlyoffBase> flyoffs = null;
    Type flyoff_type = typeof(T);
    T flyoff = null;
    bool invalidate = true;

    // FlyoffTextUp itself is not its own subclass, so that exact type is counted as non-text.
    bool is_text = flyoff_type.IsSubclassOf(typeof(FlyoffTextUp));

    // If at max amount of flyoffs of the specified type: pool the oldest active flyoff of this type.
    if (is_at_max(is_text) && m_active_flyoffs.TryGetValue(flyoff_type, out flyoffs))
    {
      // The reused flyoff is still in the active list and counters, so invalidate stays false and
      // nothing is counted twice.
      invalidate = false;
      flyoff = flyoffs.first() as T;
      NGUITools.SetActive(flyoff, false);
    }
    // Check pool for an existing flyoff.
    else if (m_flyoff_pool.TryGetValue(flyoff_type, out flyoffs))
    {
      flyoff = flyoffs.pop() as T;
    }
    
    // Reached when the cap branch or the pool gave nothing back.
    if (flyoff == null)
    {
      // Instantiate a new instance of the requested flyoff and parent it.
      flyoff = UIPrefabReferences.instantiate<T>();
      GameHelper.add_child_to_parent(flyoff.transform, m_panel_transforms[flyoff.Depth], true);
    }

    if (invalidate)
    {
      FlyoffPlayerResource flyoff_player_resource = flyoff as FlyoffPlayerResource;
      if (flyoff_player_resource != null)
      {
        ++m_num_flyoffs_resource[flyoff_player_resource.PlayerResourceType];
      }

      // Add to active flyoffs.
      if (!m_active_flyoffs.TryGetValue(flyoff_type, out flyoffs))
      {
        flyoffs = new List<FlyoffBase>(20);
        m_active_flyoffs[flyoff_type] = flyoffs;
      }
      flyoffs.Add(flyoff);

      if (is_text)
      {
        ++m_num_active_flyoffs_text;
      }
      else
      {
        ++m_num_active_flyoffs;
      }
    }

    flyoff.play(options);
    return flyoff;
  }

  /// <summary>
  /// Caps are global across types, but reuse happens only if this type already has an active list.
  /// </summary>
  public bool is_at_max(bool is_text)
  {
    if (is_text)
    {
      return m_num_active_flyoffs_text >= m_global_max_text;
    }

    return m_num_active_flyoffs >= m_global_max;
  }

  public float show_popup_resource_flyoffs(MonoBehaviour requestor, PlayerResourceChangeData change_data, float delay = 0, Transform start = null)
  {
    return show_popup_resource_flyoffs(requestor, change_data.PlayerResourceType, change_data.Amount, delay, start);
  }

  /// <summary>
  /// Blocks HUDTop input for the requesting UI until the coins and their amount text finish;
  /// resource types other than premium, soft and VIP show only the added text duration.
  /// </summary>
  public float show_popup_resource_flyoffs(MonoBehaviour requestor, PlayerResourceType player_resource_type, double amount, float delay = 0, Transform start = null)
  {
    // Uses the requestor itself if it is a UIBase, else its nearest UIBase ancestor.
    UIBase ui_root = (requestor is UIBase ? requestor : NGUITools.FindInParents<UIBase>(requestor.transform)) as UIBase;
    UIManager.HUDTop.disable_input(ui_root);

    float flyoff_duration = 0;
    if (player_resource_type == PlayerResourceType.CurrencyPremium)
    {
      flyoff_duration = show_resource_flyoffs<FlyoffPopupCurrencyPremium00>(amount, delay, start, true);
    }
    else if (player_resource_type == PlayerResourceType.CurrencySoft)
    {
      flyoff_duration = show_resource_flyoffs<FlyoffPopupCurrencySoft00>(amount, delay, start, true);
    }
    else if (player_resource_type == PlayerResourceType.VIP)
    {
      flyoff_duration = show_resource_flyoffs<FlyoffPopupVIP>(amount, delay, start, true);
    }

    flyoff_duration += get_flyoff_duration<FlyoffTextUpPlayerResource>();

    UIManager.HUDTop.enable_input(ui_root, flyoff_duration);

    return flyoff_duration;
  }

  public float show_resource_flyoffs<T>(double amount, float delay = 0, object start = null, bool pull_widget = false, bool show_text = true) where T : FlyoffPlayerResource
  {
    Type flyoff_type = typeof(T);
    // A type seen here for the first time gets one instance created and pooled before the lookup
    // is tried again; if still unmapped the result is -1.
    if (!m_flyoff_to_player_resource.ContainsKey(flyoff_type))
    {
      register_flyoff<T>();
    }

    PlayerResourceType player_resource_type = PlayerResourceType.Invalid;
    if (!m_flyoff_to_player_resource.TryGetValue(flyoff_type, out player_resource_type))
    {
      return -1f;
    }

    bool is_screen_end = false;
    WidgetPlayerResource widget = UIManager.HUDTop.get_widget(player_resource_type);
    if (widget == null)
    {
      return -1f;
    }

    // Pauses the widget only for the first concurrent batch of this resource; the first flyoff's
    // OnFinishedEvent unpauses it.
    if (!is_any_active(player_resource_type) && !widget.IsPaused)
    {
      widget.pause();
    }

    if (pull_widget)
    {
      GameHelper.wait_to_call(this, () => {widget.pull_to_foreground();}, delay);
    }

    // For example, with total cap 30, 25 active and a count of 15, min(15, 5) gives 5; the Max
    // keeps at least one flyoff even when the cap is already exceeded.
    int flyoff_count = Mathf.Max(1, Mathf.Min(get_flyoff_count(amount), m_total_resource_max - m_num_active_flyoffs));
    
    float flyoff_duration = get_flyoff_duration<T>(flyoff_count);
    if (show_text)
    {
      // The amount text is delayed by the start delay plus the whole batch duration, so it shows
      // after the flyoffs arrive.
      show_flyoff<FlyoffTextUpPlayerResource>(get_resource_text_options<T>(widget, player_resource_type, amount, (flyoff_duration + delay)));
    }

    float start_delay = delay;
    for (int i = 0; i < flyoff_count; ++i)
    {
      m_flyoff_options.reset();
      m_flyoff_options.ShowDelay = delay;

      // Flying to a popup: Needs to be done every time to reset.
      m_flyoff_options.BezierOptions.Start = start;
      m_flyoff_options.BezierOptions.End = widget.FlyoffDestination;
      m_flyoff_options.BezierOptions.IsEndMoving = is_screen_end;

      if (i == 0)
      {
        m_flyoff_options.BezierOptions.OnFinishedEvent += widget.unpause;
      }

      show_flyoff<T>(m_flyoff_options);

      delay += m_spawn_delay;
    }

    if (pull_widget)
    {
      // Restores the widget depth only after the flyoffs and the optional text have finished.
      GameHelper.wait_to_call(this, () => {resolve_widget_depth(widget);}, start_delay + flyoff_duration + (show_text ? get_flyoff_duration<FlyoffTextUpPlayerResource>() : 0));
    }

    return flyoff_duration;
  }

  public T show_text_flyoff<T>(string text) where T : FlyoffTextUp
  {
    return show_text_flyoff<T>(text, null);
  }

  public T show_text_flyoff<T>(string text, Transform origin, float delay = 0) where T : FlyoffTextUp
  {
    return show_text_flyoff<T>(text, origin, Vector3.zero, delay);
  }

  /// <summary>
  /// Reuses the shared options, so the flyoff returned here was played with the values set just
  /// before the call.
  /// </summary>
  public T show_text_flyoff<T>(string text, Transform origin, Vector3 offset, float delay = 0) where T : FlyoffTextUp
  {
    m_flyoff_options.reset();
    m_flyoff_options.ShowDelay = delay;
    m_flyoff_options.ChoreographyOrigin = origin;
    m_flyoff_options.ChoreographyOriginOffset = offset;
    m_flyoff_options.Text = text;

    return show_flyoff<T>(m_flyoff_options);
  }

  public float get_flyoff_duration<T>(int amount = 1) where T : FlyoffBase
  {
    Type flyoff_type = typeof(T);
    if (!m_durations.ContainsKey(flyoff_type))
    {
      register_flyoff<T>();
    }

    float duration = 0f;
    if (!m_durations.TryGetValue(flyoff_type, out duration))
    {
      return -1f;
    }

    // For example, duration 1.2, spawn delay 0.1 and amount 5 give 1.7.
    return duration + (amount * m_spawn_delay);
  }

  public float get_flyoff_duration(PlayerResourceType player_resource_type)
  {
    // Only premium and soft currency have a duration here; all other types return 0.
    switch (player_resource_type)
    {
      case PlayerResourceType.CurrencyPremium:
        return get_flyoff_duration<FlyoffPopupCurrencyPremium00>();
      case PlayerResourceType.CurrencySoft:
        return get_flyoff_duration<FlyoffPopupCurrencySoft00>();
      default:
        return 0;
    }
  }

  /// <summary>
  /// Amounts above m_count_max return the cap directly, which also keeps the int cast in range;
  /// others are truncated, so 0.9 gives 0.
  /// </summary>
  private int get_flyoff_count(double amount)
  {
    if (amount > m_count_max)
    {
      return m_count_max;
    }

    return get_flyoff_count((int) amount);
  }

  private int get_flyoff_count(int amount)
  {
    // With cap 10, exponent 0.5 and max 20, amount 35 gives ceil(25^0.5) + 10 = 15; amounts of 10
    // or less return unchanged.
    return amount <= m_count_linear_cap ? amount : Mathf.Min(Mathf.CeilToInt(Mathf.Pow(amount - m_count_linear_cap, m_count_exponent)) + m_count_linear_cap, m_count_max);
  }

  private Choreography.Options get_resource_text_options<T>(WidgetPlayerResource widget, PlayerResourceType player_resource_type, double amount, float delay) where T : FlyoffPlayerResource
  {
    m_flyoff_options.reset();
    m_flyoff_options.ShowDelay = delay;
    m_flyoff_options.ChoreographyOrigin = widget.FlyoffTextOrigin;
    // Bonus types get the bonus string and the extra bonus text delay.
    if (m_bonus_types.Contains(typeof(T)))
    {
      m_flyoff_options.Text = StringDefinitions.build_bonus_string(player_resource_type, amount);
      m_flyoff_options.ShowDelay += m_bonus_text_delay;
    }
    else
    {
      m_flyoff_options.Text = StringDefinitions.build_string(player_resource_type, amount);
    }

    return m_flyoff_options;
  }

  // Instantiate a new instance of the requested flyoff and parent it.
  private T register_flyoff<T>() where T : FlyoffBase
  {
    T flyoff = UIPrefabReferences.instantiate<T>();
    GameHelper.add_child_to_parent(flyoff.transform, m_panel_transforms[flyoff.Depth], true);
    // The new instance is hidden and passed straight to the dismiss listener, which pools it
    // because it is parented under its depth panel.
    NGUITools.SetActive(flyoff, false);
    on_flyoff_dimsiss_listener((FlyoffBase) flyoff);
    return flyoff;
  }

  private void resolve_widget_depth(WidgetPlayerResource widget)
  {
    // Keeps the widget in the foreground while a popup or screen still asks for that currency.
    if (widget.PlayerResourceType == PlayerResourceType.CurrencyPremium && (MonoBehaviourSingleton<PopupManager>.Instance.is_currency_premium_requested() || MonoBehaviourSingleton<ScreenManager>.Instance.is_currency_premium_requested()))
    {
      return;
    }

    if (widget.PlayerResourceType == PlayerResourceType.CurrencySoft && (MonoBehaviourSingleton<PopupManager>.Instance.is_currency_soft_requested() || MonoBehaviourSingleton<ScreenManager>.Instance.is_currency_soft_requested()))
    {
      return;
    }

    // No longer needed.
    widget.restore_parent();
  }

  private void add_listeners()
  {
    FlyoffBase.on_dismiss_event += on_flyoff_dimsiss_listener;
  }

  private void on_flyoff_dimsiss_listener(FlyoffBase flyoff)
  {
    // Check that this was requested by FlyoffManager.
    if (flyoff.transform.parent != m_panel_transforms[flyoff.Depth])
    {
      return;
    }

    Type flyoff_type = flyoff.GetType();
    List<FlyoffBase> flyoffs = null;

    FlyoffPlayerResource flyoff_player_resource = flyoff as FlyoffPlayerResource;
    
    // Counters drop only for flyoffs found in the active list, but the flyoff goes to the pool
    // either way.
    if (m_active_flyoffs.TryGetValue(flyoff_type, out flyoffs) && flyoffs.Contains(flyoff))
    {
      flyoffs.Remove(flyoff);

      if (flyoff_player_resource != null)
      {
        --m_num_flyoffs_resource[flyoff_player_resource.PlayerResourceType];
      }

      if (flyoff_type.IsSubclassOf(typeof(FlyoffTextUp)))
      {
        --m_num_active_flyoffs_text;
      }
      else
      {
        --m_num_active_flyoffs;
      }
    }

    if (!m_flyoff_pool.TryGetValue(flyoff_type, out flyoffs))
    {
      flyoffs = new List<FlyoffBase>(20);
      m_flyoff_pool[flyoff_type] = flyoffs;
    }
    flyoffs.Add(flyoff);
  }

  /// <summary>
  /// Fills the pool ahead of time with hidden, parented instances.
  /// </summary>
  private void preload_flyoff<T>(int count) where T : FlyoffBase
  {
    Type flyoff_type = typeof(T);

    List<FlyoffBase> flyoffs = null;
    if (!m_flyoff_pool.TryGetValue(flyoff_type, out flyoffs))
    {
      flyoffs = new List<FlyoffBase>(20);
      m_flyoff_pool[flyoff_type] = flyoffs;
    }

    for (int i = 0; i < count; ++i)
    {
      FlyoffBase flyoff = UIPrefabReferences.instantiate<T>();
      GameHelper.add_child_to_parent(flyoff.transform, m_panel_transforms[flyoff.Depth], true);
      NGUITools.SetActive(flyoff, false);
      flyoffs.Add(flyoff);
    }
  }

  /// <summary>
  /// Panels must be mapped here before any show or dismiss, because both index m_panel_transforms
  /// by depth.
  /// </summary>
  private void Awake()
  {
    MonoBehaviourSingleton<FlyoffManager>.Instance = this;

    m_panel_transforms[FlyoffDepth.Popups] = m_panel_transform_popups;
    m_panel_transforms[FlyoffDepth.Screens] = m_panel_transform_screens;
    m_panel_transforms[FlyoffDepth.World] = m_panel_transform_world;
  }
}
