/*
 * Tracks which tutorials the player has completed or skipped, shows tutorials and their helper
 * visuals (arrow, trail, character dialogue, card overlay) and reports progress to the server.
 * setup() subscribes to tutorial and matchmaking events and maps each battle tutorial class to a
 * script id. load() then requests the saved completion table, and its response fills the table,
 * registers tutorials, starts the heartbeat and raises on_loaded_event. Every completion, skip or
 * reset updates the shared string-keyed table first and then sends it to the server. Battle
 * tutorials are handled by their position in BATTLE_TUTORIALS, limited to BattleTutorialCount.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

// The main class for managing all tutorial functionality.
public class TutorialManager : MonoBehaviourSingleton<TutorialManager>, IServerDataManager
{
  // Data structures.
  [Serializable]
  class CharacterDefinition
  {
    /// <summary>
    /// Textures are found by matching this variant in get_character_texture; the first matching
    /// entry wins.
    /// </summary>
    [SerializeField] public TutorialCharacterVariant m_variant;
    [SerializeField] public Texture2D m_texture;
  }

  [Serializable]
  class CharacterPositionInfo
  {
    /// <summary>
    /// show_character matches this value against the requested position; entries with no match
    /// leave the character unshown.
    /// </summary>
    [SerializeField] public TutorialCharacterPosition m_position;
    [SerializeField] public Transform m_anchor;
    [SerializeField] public Transform m_offset;
  }

  // Constants.
  public const float MANUAL_DISMISS_DELAY = 1.0f;
  public const string KEY_CHESTS = "chests";
  public const string KEY_ITEMS = "items";
  public const string KEY_FTUE = "ftue";
  public const string KEY_REWARDS = "rewards";
  /// <summary>
  /// Set in the completion table when TutorialUnlockedMultiplayer completes, and read as the reward
  /// amount key from the server's rewards data.
  /// </summary>
  public const string KEY_TUTORIALS_COMPLETE_AWARD = "TutorialManager::TutorialsCompleteAward";
  /// <summary>
  /// Every completion and skip key starts with this prefix, followed by a tutorial name from one of
  /// the get_tutorial_key overloads.
  /// </summary>
  public const string SAVE_KEY_TUTORIAL_PREFIX = "TutorialManager::";
  /// <summary>
  /// Appended to a tutorial key to form its separate "was skipped" entry in the same table.
  /// </summary>
  public const string SKIPPED_SUFFIX = "Skipped";
  const float HEARTBEAT_POLL_RATE = 1.0f;
  /// <summary>
  /// A failed completion or skip request is resent only while its attempt count is below this
  /// value; after that, server data is reloaded.
  /// </summary>
  const int MAX_COMPLETE_SEND_ATTEMPTS = 2;
  /// <summary>
  /// is_ui_busy treats the UI as busy for this many seconds after any popup was shown or dismissed.
  /// </summary>
  const float POPUP_BUFFER = 0.5f;
  const float TRAIL_Z_OFFSET = 0.1f;

  // These need to be set in order of execution, only battle tutorials should have
  // classes.  The intro and outro convos shouldn't use classes since they share
  // display logic.
  static readonly Type[] BATTLE_TUTORIALS = new Type[]
  {
    typeof(TutorialBattle01),
    typeof(TutorialBattle02),
    typeof(TutorialBattle03),
    typeof(TutorialBattle04),
    typeof(TutorialBattle05),
    typeof(TutorialBattle06)
  };

  // Events.
  public static event Action on_tutorial_heartbeat_event;
  /// <summary>
  /// Raised with the tutorial type each time a tutorial is marked skipped, after the table has been
  /// updated.
  /// </summary>
  public static event Action<Type> on_tutorial_skip_event;

  // Serialize fields.
  [SerializeField] private TutorialArrow m_arrow_prefab;
  [SerializeField] private PlaySoundData m_play_sound_character_dismiss;
  [SerializeField] private PlaySoundData m_play_sound_character_show;
  [SerializeField] private ResourceID m_card_overlay_id;
  [SerializeField] private List<CharacterDefinition> m_characters;
  [SerializeField] private CharacterPositionInfo[] m_character_positions;
  [SerializeField] private LineRenderer m_trail;
  [SerializeField] private Transform m_tutorials_root;
  /// <summary>
  /// The three prompt offsets are exposed through static properties that read the singleton
  /// instance.
  /// </summary>
  [SerializeField] private Vector2 m_battle_prompt_offset_card = Vector3.zero;
  [SerializeField] private Vector2 m_battle_prompt_offset_mana_coin = Vector3.zero;
  [SerializeField] private Vector2 m_battle_prompt_offset_tile = Vector3.zero;
  [SerializeField] private float m_trail_texture_scale = 1.0f;

  // Private.
  private TutorialArrow m_arrow;
  private WidgetTutorialCharacter m_character;
  private WidgetTutorialHudBottom m_widget_tutorial_hud_buttom;
  /// <summary>
  /// Maps a battle tutorial key to the script id received in setup(); shutdown() clears it.
  /// </summary>
  private Dictionary<string, string> m_battle_tutorial_ids = new Dictionary<string, string>();
  /// <summary>
  /// Holds completion flags, their "Skipped" companions and the completion award flag; lookups
  /// treat a missing key as false.
  /// </summary>
  private Dictionary<string, bool> m_tutorial_complete_table = new Dictionary<string, bool>();

  // Public properties.
  public int BattleTutorialCount { get; private set; }
  /// <summary>
  /// Captured once from the table loaded from the server, so later completions don't change it.
  /// </summary>
  public int NumCompletedBattleTutorialsAtStartup { get; private set; }
  public bool IsSetup { get; private set; }
  public TutorialBase CurrentTutorial { get; private set; }
  public PlayerResourceChangeData TutorialReward { get; private set; }
  public static Vector2 BattlePromptOffsetCard { get { return MonoBehaviourSingleton<TutorialManager>.Instance.m_battle_prompt_offset_card; } }
  public static Vector2 BattlePromptOffsetManaCoin { get { return MonoBehaviourSingleton<TutorialManager>.Instance.m_battle_prompt_offset_mana_coin; } }
  public static Vector2 BattlePromptOffsetTile { get { return MonoBehaviourSingleton<TutorialManager>.Instance.m_battle_prompt_offset_tile; } }
  public Type FinalTutorialBattle
  {
    get
    {
      // With BattleTutorialCount 3 this gives index 2, i.e. TutorialBattle03; when the index isn't
      // valid, null is returned.
      int i = BattleTutorialCount - 1;
      return BATTLE_TUTORIALS.is_index_valid(i) ? BATTLE_TUTORIALS[i] : null;
    }
  }

  // IServerDataManager properties.
  public event Action<IServerDataManager, bool> on_loaded_event;
  /// <summary>
  /// Always true, so load() is gated only by IsSetup.
  /// </summary>
  public bool IsReadyToLoad { get { return true; } }

  // Shortcuts.
  public WidgetTutorialHudBottom WidgetTutorialHudBottom
  {
    get
    {
      // The bottom HUD widget is created on first access and parented under the tutorials root;
      // later reads reuse it.
      if (m_widget_tutorial_hud_buttom == null)
      {
        m_widget_tutorial_hud_buttom = UIPrefabReferences.instantiate<WidgetTutorialHudBottom>();
        m_widget_tutorial_hud_buttom.transform.add_child_to_parent(m_tutorials_root);
      }

      return m_widget_tutorial_hud_buttom;
    }
  }

  // Debug.
  [Conditional("UNITY_EDITOR")]
  [Conditional("DEBUG")]
  public void debug_toggle_all_tutorials(bool value)
  {
    // Because of the Conditional attributes, calls to this method are removed unless UNITY_EDITOR
    // or DEBUG is defined.
    Dictionary<string, object> data = new Dictionary<string, object>();
    Dictionary<string, object> complete_items = new Dictionary<string, object>();

    // Fill dictionary and lookup table with all possible tutorials.
    // Skip any tutorials already complete, to keep the rewards and completed number valid.
    List<System.Type> current_tutorial_types = System.Reflection.Assembly.GetAssembly(typeof(TutorialBase))
      .GetTypes()
      .Where(t => t != typeof(TutorialBase) && typeof(TutorialBase).IsAssignableFrom(t) && !t.IsAbstract)
      .ToList();
    // The scan covers every concrete TutorialBase subclass in that assembly, and keys come from
    // Type.ToString(). Turning tutorials on leaves already-complete ones alone, while turning them
    // off clears every one, complete or not.
    foreach (Type type in current_tutorial_types)
    {
      string key = get_tutorial_key(type);
      bool is_complete = false;
      if (value && m_tutorial_complete_table.TryGetValue(key, out is_complete) && is_complete)
        continue;

      m_tutorial_complete_table[key] = value;
      complete_items[key] = value;

      // The skipped flag is set to the same value, so enabling marks each tutorial as skipped and
      // disabling clears both flags.
      string key_skipped = key + SKIPPED_SUFFIX;
      m_tutorial_complete_table[key_skipped] = value;
      complete_items[key_skipped] = value;

      if (value && on_tutorial_skip_event != null)
        on_tutorial_skip_event(type);
    }

    // Send data to the server.
    data[KEY_ITEMS] = JSONUtility.encode_json(complete_items);
    // Only the changed keys are sent. The result handler also re-registers tutorials after
    // applying the server response.
    RESTfulServerCallManager.send(RESTfulActionType.DebugNpgpToggle, data, on_debug_toggle_all_tutorials_result);

    // If there's a current tutorial showing, dismiss it.
    if (CurrentTutorial != null)
      CurrentTutorial.dismiss();
  }

  // Debug.
  [Conditional("DEBUG")]
  [Conditional("UNITY_EDITOR")]
  public void debug_toggle_tutorial<T>(bool value) where T : TutorialBase
  {
    // Skipping or resetting through the generic overloads also covers the TutorialBattleIntro
    // coupling for TutorialBattle01.
    if (value)
      skip_tutorial<T>();
    else
      reset_tutorial<T>();
  }

  #region Setup/Load/Shutdown.

  /// <summary>
  /// Must run before load(), because it subscribes the listeners and fills the battle id map used
  /// by the battle lookups.
  /// </summary>
  public void setup()
  {
    // Listeners.
    add_listeners();

    // Setup the battle tutorial IDs.
    string script_data = ABVariables.TUTORIAL_SCRIPTS.Value;
    // With no script data, the listeners stay attached but BattleTutorialCount stays 0, so every
    // battle lookup finds nothing.
    if (string.IsNullOrEmpty(script_data))
      return;
    string[] script_id_array = script_data.Split('|');
    // For example, "a|b|c" with six classes gives a count of 3 and maps TutorialBattle01..03 to
    // "a", "b" and "c"; eight ids give a count of 6 and log the warning.
    BattleTutorialCount = Mathf.Min(BATTLE_TUTORIALS.Length, script_id_array.Length);
    if (BattleTutorialCount < script_id_array.Length)
    {
      HDebug.LogWarning("More battle tutorial scripts were received then there are tutorial classes. Some battle tutorial scripts will be ignored.");
    }
    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      string script_id = script_id_array[i];
      // An empty segment such as the middle one in "a||c" leaves that battle class without an id,
      // so its id lookups return null.
      if (string.IsNullOrEmpty(script_id))
        continue;
      Type tutorial_battle_class = BATTLE_TUTORIALS[i];
      m_battle_tutorial_ids[get_tutorial_key(tutorial_battle_class)] = script_id;
    }
  }

  public void load()
  {
    // Only the request is sent here. IsSetup becomes true in on_get_tutorial_complete_result, so a
    // failed load can be retried by calling load() again.
    if (!IsSetup && IsReadyToLoad)
      RESTfulServerCallManager.send(RESTfulActionType.FtueGetNpgp, null, on_get_tutorial_complete_result);
  }

  public void shutdown()
  {
    // The completion table is kept, and only the battle id map is cleared, so battle id lookups
    // return null until setup() runs again.
    remove_listeners();
    IsSetup = false;
    m_battle_tutorial_ids.Clear();
  }

  #endregion

  #region Misc Public

  public void return_to_pool(ResourceBase resource, float delay)
  {
    if (resource != null)
    {
      // The resource is moved under the tutorials root right away and returned to the pool after
      // the delay, through a wait started on this component.
      resource.transform.parent = m_tutorials_root;
      GameHelper.wait_to_call(this, () => { resource.return_to_pool(); }, delay);
    }
  }

  public void skip_battle_tutorials()
  {
    // Loop through the battle tutorial classes that haven't been skipped, skipping them.
    Dictionary<string, object> data = new Dictionary<string, object>();
    Dictionary<string, object> complete_items = new Dictionary<string, object>();
    // Only the first BattleTutorialCount battle classes are considered. Already-complete ones are
    // left untouched and raise no skip event.
    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      Type type = BATTLE_TUTORIALS[i];
      string key = get_tutorial_key(type);
      bool is_complete = false;
      if (m_tutorial_complete_table.TryGetValue(key, out is_complete) && is_complete)
        continue;

      m_tutorial_complete_table[key] = true;
      complete_items[key] = true;

      string key_skipped = key + SKIPPED_SUFFIX;
      m_tutorial_complete_table[key_skipped] = true;
      complete_items[key_skipped] = true;

      if (on_tutorial_skip_event != null)
        on_tutorial_skip_event(type);
    }

    // Send a message to the server.
    data[KEY_ITEMS] = JSONUtility.encode_json(complete_items);
    // Only newly skipped keys go into the request, and the result handler applies any currencies,
    // cards and chests returned.
    RESTfulServerCallManager.send(RESTfulActionType.FtueToggle, data, on_skip_battle_tutorials_result);

    // If there's a current tutorial showing, dismiss it.
    if (CurrentTutorial != null)
      CurrentTutorial.dismiss();
  }

  public Texture2D get_character_texture(TutorialCharacterVariant variant)
  {
    // Returns the texture of the first definition with this variant, or null when none matches.
    CharacterDefinition definition = m_characters.Find((x) => { return x.m_variant == variant; });
    return definition != null ? definition.m_texture : null;
  }

  public TooltipAnchor get_tooltip_anchor(TooltipPlacement placement)
  {
    return CurrentTutorial != null ? CurrentTutorial.get_tooltip_anchor(placement) : null;
  }

  public bool is_ui_busy()
  {
    // A showing tutorial or popup counts as busy, and so does the time just after a popup changed
    // state.
    if (is_any_active() || MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
      return true;
    // For example, a popup dismissed at time 10.0 keeps the UI busy until 10.5 because of
    // POPUP_BUFFER.
    if (UnityEngine.Time.time - UIBase.get_time_show<PopupBase>() < POPUP_BUFFER || UnityEngine.Time.time - UIBase.get_time_dismiss<PopupBase>() < POPUP_BUFFER)
      return true;
    return false;
  }

  #endregion

  #region Battle Tutorials

  public string get_tutorial_battle_id(int index)
  {
    // Unlike the other battle lookups, this checks the index against the whole array rather than
    // BattleTutorialCount; a class with no mapped id still yields null.
    if (!BATTLE_TUTORIALS.is_index_valid(index))
      return null;
    string key = get_tutorial_key(BATTLE_TUTORIALS[index]);
    string value = null;
    if (!m_battle_tutorial_ids.TryGetValue(key, out value))
      return null;
    return value;
  }

  public string get_next_tutorial_battle_id()
  {
    // Battles are checked in order and the first incomplete one decides the result. If that battle
    // has no script id, null is returned without looking at later battles.
    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      string key = get_tutorial_key(BATTLE_TUTORIALS[i]);
      if (!has_completed_tutorial(key))
      {
        string value = null;
        if (m_battle_tutorial_ids.TryGetValue(key, out value))
          return value;
        else
          return null;
      }
    }
    return null;
  }

  /// <summary>
  /// Counts skipped battles as completed, because skipping also sets the completion flag.
  /// </summary>
  public int get_num_completed_battle_tutorials()
  {
    int num_complete = 0;
    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      string key = get_tutorial_key(BATTLE_TUTORIALS[i]);
      if (has_completed_tutorial(key))
        ++num_complete;
    }
    return num_complete;
  }

  /// <summary>
  /// Counts only battles completed without the skipped flag; with 3 completed and 1 skipped this
  /// returns 2.
  /// </summary>
  public int get_num_beaten_battle_tutorials()
  {
    int num_complete = 0;
    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      string key = get_tutorial_key(BATTLE_TUTORIALS[i]);
      if (has_completed_tutorial(key) && !has_skipped_tutorial(key))
        ++num_complete;
    }
    return num_complete;
  }

  public string get_tutorial_battle_id<T>() where T : TutorialBattleBase
  {
    string key = get_tutorial_key<T>();
    string value = null;
    if (m_battle_tutorial_ids.TryGetValue(key, out value))
      return value;
    return null;
  }

  /// <summary>
  /// Reverse lookup from script id to battle index. If two classes share an id, the first one found
  /// while enumerating the dictionary is used.
  /// </summary>
  public int get_tutorial_battle_index(string tutorial_id)
  {
    // Find the script_id = tutorial id.  This will be the key to the UI/class key.
    string key = null;
    foreach (KeyValuePair<string, string> pair in m_battle_tutorial_ids)
    {
      if (pair.Value == tutorial_id)
      {
        key = pair.Key;
        break;
      }
    }
    if (string.IsNullOrEmpty(key))
      return -1;

    // Loop through the battle tutorials and find the match.
    for (int i = 0; i < BattleTutorialCount; ++i)
    {
      if (get_tutorial_key(BATTLE_TUTORIALS[i]) == key)
        return i;
    }

    return -1;
  }

  #endregion

  #region Tutorial Completion

  /// <summary>
  /// All public completion checks end here, so an unknown key reads as not completed.
  /// </summary>
  bool has_completed_tutorial(string key)
  {
    bool value = false;
    m_tutorial_complete_table.TryGetValue(key, out value);
    return value;
  }

  /// <summary>
  /// The Type overload keys by Type.ToString(), the generic one by
  /// UIPrefabReferences.get_name&lt;T&gt;() and the instance one by ClassName. Different overloads
  /// reach the same entry only when these names match.
  /// </summary>
  public bool has_completed_tutorial(Type tutorial)
  {
    return has_completed_tutorial(get_tutorial_key(tutorial));
  }      

  public bool has_completed_tutorial(int index)
  {
    if (BATTLE_TUTORIALS.is_index_valid(index))
      return has_completed_tutorial(BATTLE_TUTORIALS[index]);
    return false;
  }

  public bool has_completed_tutorial(TutorialBase tutorial)
  {
    return has_completed_tutorial(get_tutorial_key(tutorial));
  }

  // Special value if T completed depends on U being completed. 
  public bool has_completed_tutorial<T, U>() where T : TutorialBase where U : TutorialBase
  {
    // If U isn't complete, T is forced back to incomplete, which also writes the table and sends
    // it to the server, even though this looks like a query.
    if (!has_completed_tutorial<U>())
    {
      set_tutorial_complete(get_tutorial_key<T>(), false, false);
      return false;
    }
    return has_completed_tutorial<T>();
  }

  public bool has_completed_tutorial<T>() where T : TutorialBase
  {
    return has_completed_tutorial(get_tutorial_key<T>());
  }

  bool has_skipped_tutorial(string key)
  {
    // The skipped flag lives under the tutorial key plus SKIPPED_SUFFIX, and a missing entry reads
    // as false.
    key = key + SKIPPED_SUFFIX;
    bool value = false;
    m_tutorial_complete_table.TryGetValue(key, out value);
    return value;
  }

  public bool has_skipped_tutorial(Type tutorial)
  {
    return has_skipped_tutorial(get_tutorial_key(tutorial));
  }  

  public bool has_skipped_tutorial(int index)
  {
    if (BATTLE_TUTORIALS.is_index_valid(index))
      return has_skipped_tutorial(BATTLE_TUTORIALS[index]);
    return false;
  }

  public bool has_skipped_tutorial(TutorialBase tutorial)
  {
    return has_skipped_tutorial(get_tutorial_key(tutorial));
  }

  public bool has_skipped_tutorial<T>() where T : TutorialBase
  {
    return has_skipped_tutorial(get_tutorial_key<T>());
  }

  public void reset_tutorial(TutorialBase tutorial)
  {
    // Only completed tutorials are reset. Both flags are cleared, and the type's static register
    // method is invoked again.
    if (!has_completed_tutorial(tutorial))
      return;
    set_tutorial_complete(get_tutorial_key(tutorial), false, false);
    register_tutorial(tutorial.GetType());
  }

  public void reset_tutorial<T>() where T : TutorialBase
  {
    // Resetting battle01 means resetting intro as well.
    if (typeof(T) == typeof(TutorialBattle01))
      reset_tutorial<TutorialBattleIntro>();

    // The intro reset above runs even when TutorialBattle01 itself isn't complete, so this early
    // return doesn't block it.
    if (!has_completed_tutorial<T>())
      return;
    set_tutorial_complete(get_tutorial_key<T>(), false, false);
    register_tutorial(typeof(T));
  }

  public void skip_tutorial(TutorialBase tutorial)
  {
    // Skipping sets both the completion and skipped flags and then raises the skip event; a
    // tutorial that is already complete is left as it is.
    if (has_completed_tutorial(tutorial))
      return;
    set_tutorial_complete(get_tutorial_key(tutorial), true, true);
    if (on_tutorial_skip_event != null)
      on_tutorial_skip_event(tutorial.GetType());
  }

  public void skip_tutorial<T>() where T : TutorialBase
  {
    // The completed check comes first, so skipping an already-complete TutorialBattle01 doesn't
    // skip the intro either.
    if (has_completed_tutorial<T>())
      return;

    // Skipping battle01 means skipping intro as well.
    if (typeof(T) == typeof(TutorialBattle01))
      skip_tutorial<TutorialBattleIntro>();

    set_tutorial_complete(get_tutorial_key<T>(), true, true);
    if (on_tutorial_skip_event != null)
      on_tutorial_skip_event(typeof(T));
  }

  #endregion

  #region Tutorial Show/Navigate/Dismiss

  public void show_tutorial<T>() where T : TutorialBase
  {
    // Launch the tutorial and track it as the current tutorial.
    if (CurrentTutorial != null && CurrentTutorial.IsShowing)
      return;
    // No tutorial is shown while gameplay automation is active.
    if (MonoBehaviourSingleton<GameplayAutomation>.Instance.Active)
      return;

    // Battle tutorials are handled a little differently, since we need to test the
    // logic (did they win/lose etc.)  We also don't want to skip it, so we let it
    // through if we're showing a battle tutorial.
    if (!typeof(T).IsSubclassOf(typeof(TutorialBattleBase)) && has_completed_tutorial<T>())
      return;

    // The new instance becomes CurrentTutorial before it is shown, so the show and complete
    // listeners can match it against the tutorial raising the event.
    CurrentTutorial = UIPrefabReferences.instantiate<T>() as TutorialBase;
    if (CurrentTutorial == null)
      return;
    CurrentTutorial.transform.add_child_to_parent(m_tutorials_root);
    CurrentTutorial.show(UIShowSource.Untracked);
  }

  // Simple method to tell if any tutorial is in progress.
  public bool is_any_active()
  {
    return CurrentTutorial != null && CurrentTutorial.IsShowing;
  }

  // Temp method for providing access to this information to tutorial that are launched
  // just after a current tutorial is dismissed.
  public TutorialBase debug_get_top_tutorial()
  {
    // Outside debug builds this always returns null.
    if (!UnityEngine.Debug.isDebugBuild)
      return null;
    return CurrentTutorial;
  }

  public void navigate_backwards()
  {
    if (CurrentTutorial != null)
      CurrentTutorial.navigate_backwards();
  }

  #endregion

  #region Arrow

  public void show_arrow(Transform parent, Transform anchor, Transform drag_anchor = null)
  {
    // Make an arrow if we don't already have one.
    if (m_arrow_prefab == null || anchor == null)
      return;
    // A single arrow instance is created lazily from the prefab and reused. Each call moves it
    // under the given parent before showing it.
    if (m_arrow == null)
    {
      GameObject arrow_go = UnityEngine.Object.Instantiate(m_arrow_prefab.gameObject) as GameObject;
      m_arrow = arrow_go.GetComponent<TutorialArrow>();
    }

    // Reparent and show it.
    m_arrow.transform.add_child_to_parent(parent);

    m_arrow.show(anchor, drag_anchor);
  }

  public void show_arrow(Transform parent, Transform anchor, float press_delay)
  {
    // Make an arrow if we don't already have one.
    if (m_arrow_prefab == null || anchor == null)
      return;
    // Same creation and reparenting as the overload above; this one passes a press delay instead
    // of a drag anchor.
    if (m_arrow == null)
    {
      GameObject arrow_go = UnityEngine.Object.Instantiate(m_arrow_prefab.gameObject) as GameObject;
      m_arrow = arrow_go.GetComponent<TutorialArrow>();
    }

    // Reparent and show it.
    m_arrow.transform.add_child_to_parent(parent);

    m_arrow.show(anchor, press_delay);
  }

  public void dismiss_arrow()
  {
    if (m_arrow != null)
      m_arrow.dismiss();
  }

  #endregion

  #region Trail

  // Displays a trail of effects between two arbitrary locations.
  public void show_trail(Transform start_anchor, Transform end_anchor)
  {
    if (m_trail == null || start_anchor == null || end_anchor == null)
      return;

    // Both ends use screen positions with a fixed z, and the start point goes into index 1 while
    // the end point goes into index 0.
    Vector3 start_position = start_anchor.screen_position();
    Vector3 end_position = end_anchor.screen_position();
    start_position.z = TRAIL_Z_OFFSET;
    end_position.z = TRAIL_Z_OFFSET;
    m_trail.SetPosition(1, start_position);
    m_trail.SetPosition(0, end_position);

    // The texture repeats along the trail in proportion to its length: a distance of 200 with
    // scale 0.01 gives a V scale of 2.
    float distance = Vector3.Distance(start_anchor.screen_position(), end_anchor.screen_position());
    Vector2 new_texture_scale = new Vector2(1, distance * m_trail_texture_scale);
    m_trail.material.SetTextureScale("_TextureMain", new_texture_scale);

    m_trail.enabled = true;
  }

  // Stops displaying the trail.
  public void dismiss_trail()
  {
    if (m_trail != null)
      m_trail.enabled = false;
  }

  #endregion

  #region Overlay

  // Displays a UIBase hierarchy as a card containing effects behind the card.
  public WidgetCardOverlay show_card_overlay(WidgetCardBase widget_card, CardExpandSource source)
  {
    // The overlay is created under the card's own transform and is populated only if creation
    // succeeds; the caller receives null otherwise.
    WidgetCardOverlay overlay_card = ResourceManager.create<WidgetCardOverlay>(m_card_overlay_id, widget_card.Transform);
    if (overlay_card != null)
      overlay_card.populate(widget_card, source);
    return overlay_card;
  }

  #endregion

  #region Character

  public void dismiss_character()
  {
    if (m_character != null)
    {
      // The dismiss sound plays only when a character was actually showing.
      m_character.return_to_pool();
      m_character = null;
      MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_character_dismiss);
    }
  }

  public void show_character(TutorialCharacterVariant character_variant, TutorialCharacterPosition position, TutorialCharacterTextPosition text_position, string text, Transform parent, bool slide_in = true)
  {
    // Any existing character is removed first, so at most one is shown. When the new one can't be
    // shown, the old one still ends up dismissed.
    dismiss_character();

    // Validate data.
    if (character_variant == TutorialCharacterVariant.None)
      return;

    // Get the position information.
    CharacterPositionInfo position_info = Array.Find(m_character_positions, x => { return x.m_position == position; });
    if (position_info == null)
      return;

    // Create the character dialogue box.
    m_character = UIPrefabReferences.instantiate<WidgetTutorialCharacter>(parent);
    if (m_character == null)
      return;
    MonoBehaviourSingleton<SoundManager>.Instance.play_sound(m_play_sound_character_show);
    // The anchor and offset come from the matching position entry, not from the parent.
    m_character.populate(character_variant, text_position, text, position_info.m_anchor, position_info.m_offset, slide_in);
  }

  #endregion

  #region Listeners

  /// <summary>
  /// Added in setup() and removed in shutdown(). Calling setup() twice without shutdown()
  /// subscribes each handler twice.
  /// </summary>
  void add_listeners()
  {
    BattleManager.on_match_making_end_event += on_match_making_end_listener;
    TutorialBase.on_tutorial_show_event     += on_tutorial_show_listener;
    TutorialBase.on_tutorial_dismiss_event  += on_tutorial_dismiss_listener;
    TutorialBase.on_tutorial_complete_event += on_tutorial_complete_listener;
  }

  void remove_listeners()
  {
    BattleManager.on_match_making_end_event -= on_match_making_end_listener;
    TutorialBase.on_tutorial_show_event     -= on_tutorial_show_listener;
    TutorialBase.on_tutorial_dismiss_event  -= on_tutorial_dismiss_listener;
    TutorialBase.on_tutorial_complete_event -= on_tutorial_complete_listener;
  }

  #endregion

  #region Misc Private

  string get_tutorial_key<T>() where T : TutorialBase
  {
    return SAVE_KEY_TUTORIAL_PREFIX + UIPrefabReferences.get_name<T>();
  }

  string get_tutorial_key(TutorialBase tutorial)
  {
    return SAVE_KEY_TUTORIAL_PREFIX + tutorial.ClassName;
  }

  string get_tutorial_key(Type tutorial)
  {
    return SAVE_KEY_TUTORIAL_PREFIX + tutorial.ToString();
  }

  /// <summary>
  /// Only a public method named "register" is found, and it is invoked with no target and no
  /// arguments.
  /// </summary>
  void register_tutorial(Type tutorial_type)
  {
    // Look for a static register method on the tutorial type and invoke it if it exists.
    System.Reflection.MethodInfo register_method = tutorial_type.GetMethod("register");
    if (register_method != null)
      register_method.Invoke(null, null);
  }

  IEnumerator heartbeat_coroutine()
  {
    // Waits one poll interval first, then raises the event every second. The loop ends once
    // nothing is subscribed and starts again only on the next successful load.
    yield return new WaitForSeconds(HEARTBEAT_POLL_RATE);
    while (on_tutorial_heartbeat_event != null)
    {
      on_tutorial_heartbeat_event();
      yield return new WaitForSeconds(HEARTBEAT_POLL_RATE);
    }
  }

  /// <summary>
  /// The single write path for completion state: the two flags are updated, and then the whole
  /// table, not just this key, is encoded and sent.
  /// </summary>
  void set_tutorial_complete(string key, bool value, bool skipped)
  {
    // If we already have this information, and it's not skipping, exit early.
    bool is_complete = false;
    bool is_skipped = false;
    if (m_tutorial_complete_table.TryGetValue(key, out is_complete) && is_complete == value
      && m_tutorial_complete_table.TryGetValue(key + TutorialManager.SKIPPED_SUFFIX, out is_skipped) && is_skipped != value)
    {
      return;
    }

    // Reaching the final multiplayer tutorial always grants a reward. Save last for sending a special request.
    if (value && key == get_tutorial_key<TutorialUnlockedMultiplayer>())
      m_tutorial_complete_table[KEY_TUTORIALS_COMPLETE_AWARD] = true;

    // Finally, plug in the parameters.
    m_tutorial_complete_table[key] = value;
    // The skipped flag is always overwritten, so a later normal completion clears an earlier
    // skipped mark.
    m_tutorial_complete_table[key + SKIPPED_SUFFIX] = skipped;

    // Send it for DB reporting.
    Dictionary<string, object> data = new Dictionary<string, object>();
    data[KEY_ITEMS] = JSONUtility.encode_json(m_tutorial_complete_table);
    RESTfulServerCallManager.send(RESTfulActionType.FtueCompleted, data, on_ftue_completed_result);
  }

  void setup_tutorial_complete_table(Dictionary<string, object> data)
  {
    // Server values are merged into the existing table without clearing it. Convert.ToBoolean
    // turns numeric 0 into false and any other number into true.
    IDictionary ftue_data = data[KEY_FTUE] as IDictionary;
    if (ftue_data == null)
      return;
    foreach (DictionaryEntry pair in ftue_data)
    {
      m_tutorial_complete_table[pair.Key as string] = Convert.ToBoolean(pair.Value);
    }

    // Calculated after the merge, so it reflects the server's saved state.
    NumCompletedBattleTutorialsAtStartup = get_num_completed_battle_tutorials();
  }

  #endregion

  #region Event Listeners

  void on_debug_toggle_all_tutorials_result(object obj)
  {
    // Applies the same response handling as a skip, then re-registers tutorials whose state may
    // have changed.
    on_skip_battle_tutorials_result(obj);
    MonoBehaviourSingleton<UIPrefabReferences>.Instance.register_tutorials();
  }

  void on_skip_battle_tutorials_result(object obj)
  {
    // Check for server errors.
    RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
    if (!RESTfulServerCallManager.validate_response(server_call))
    {
      // The call is resent only when the server returned an error code and fewer than
      // MAX_COMPLETE_SEND_ATTEMPTS attempts have been made. Otherwise, server data is reloaded if
      // it was loaded before.
      if (server_call.ResponseErrorCode != GCErrorCode.NO_ERROR && server_call.SendAttempts < MAX_COMPLETE_SEND_ATTEMPTS)
        RESTfulServerCallManager.resend(server_call);
      else
      {
        if (Main.IsServerDataLoaded)
          Main.reload_server_data();
      }
      return;
    }

    // Get the new resources (mana etc.) if any.
    if (server_call.ResponseData.ContainsKey("currencies"))
      MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(server_call.ResponseData, PlayerResourceSource.DebugMenu);
    if (server_call.ResponseData.ContainsKey("card_inventory"))
      Main.CardManager.apply_inventory_data(server_call.ResponseData["card_inventory"] as IDictionary);
    if (server_call.ResponseData.ContainsKey(KEY_CHESTS))
      MonoBehaviourSingleton<ChestManager>.Instance.refresh_chests(server_call.ResponseData[KEY_CHESTS] as IDictionary);
    // Ranking and profile are refreshed after any successful skip, whether or not resources came
    // back.
    Main.PlayerRankingManager.refresh_ranking();
    Main.PlayerProfileManager.refresh_profile();
  }

  void on_ftue_completed_result(object obj)
  {
    // Check for server errors.
    RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
    if (!RESTfulServerCallManager.validate_response(server_call))
    {
      // Uses the same retry rule as skip results: one resend at most with
      // MAX_COMPLETE_SEND_ATTEMPTS of 2.
      if (server_call.ResponseErrorCode != GCErrorCode.NO_ERROR && server_call.SendAttempts < MAX_COMPLETE_SEND_ATTEMPTS)
        RESTfulServerCallManager.resend(server_call);
      else
      {
        if (Main.IsServerDataLoaded)
          Main.reload_server_data();
      }
      return;
    }

    // If we're at the end of this tutorial set, refresh anything data-driven that is
    // gated by this.  This covers things like battles and story mode.
    if (has_completed_tutorial<TutorialUnlockedMultiplayer>())
    {
      // Runs after every successful completion report once the multiplayer unlock tutorial is
      // complete, not only the first time.
      MonoBehaviourSingleton<ProductManager>.Instance.refresh_products();
      Main.PlayerRankingManager.refresh_ranking();
      Main.PlayerProfileManager.refresh_profile();
      Main.AchievementManager.refresh_achievements();
      MonoBehaviourSingleton<ChestManager>.Instance.refresh_chests();
    }

  }

  void on_get_tutorial_complete_result(object obj)
  {
    RESTfulServerCallBase server_call = obj as RESTfulServerCallBase;
    // If the response lacks the ftue data, listeners hear false and IsSetup stays false.
    if (!RESTfulServerCallManager.validate_response(server_call, new string[] { KEY_FTUE }))
    {
      if (on_loaded_event != null)
        on_loaded_event(this, false);
      return;
    }

    // If we're at the end of this tutorial set, pull down the reward so we can display it.
    int reward_value = 0;
    IDictionary reward_data = null;
    // The reward is read only once per session, because an existing TutorialReward is kept.
    if (TutorialReward == null && server_call.ResponseData.try_get_object(KEY_REWARDS, out reward_data) && reward_data.try_get_int(KEY_TUTORIALS_COMPLETE_AWARD, out reward_value))
      TutorialReward = new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, reward_value);

    // The table must be filled before register_tutorials and before IsSetup is set, so both see
    // the loaded state.
    setup_tutorial_complete_table(server_call.ResponseData);
    MonoBehaviourSingleton<UIPrefabReferences>.Instance.register_tutorials();
    StartCoroutine(heartbeat_coroutine());
    IsSetup = true;

    if (on_loaded_event != null)
      on_loaded_event(this, true);
  }

  #endregion

  #region Listeners

  void on_match_making_end_listener(MatchMakingResult result)
  {
    // A successful matchmaking result dismisses any showing non-battle tutorial; battle tutorials
    // stay up.
    if (CurrentTutorial != null && !(CurrentTutorial is TutorialBattleBase) && result == MatchMakingResult.Success)
      CurrentTutorial.dismiss();
  }

  void on_tutorial_show_listener(TutorialBase tutorial)
  {
    if (tutorial == null || Bootstrapper.IsSandbox)
      return;
  }

  void on_tutorial_dismiss_listener(TutorialBase tutorial)
  {
    // If we're dismissing the current tutorial, clear it out.
    if (CurrentTutorial == tutorial)
      CurrentTutorial = null;

    // If we have an arrow, reparent it.
    if (m_arrow != null)
    {
      m_arrow.dismiss();
      // The arrow is moved back under the tutorials root so it no longer sits in the dismissed
      // tutorial's hierarchy.
      m_arrow.transform.add_child_to_parent(m_tutorials_root);
    }

    // Always reset the tutorial, in cases where the user sees something in the middle
    // of a tutorial contiguous sequence.
    if (!has_completed_tutorial(tutorial))
      register_tutorial(tutorial.GetType());

    // Clean up resources.
    Main.collect_garbage();
  }

  void on_tutorial_complete_listener(TutorialBase tutorial)
  {
    // Nothing is recorded in sandbox mode or for a null tutorial.
    if (tutorial == null || Bootstrapper.IsSandbox)
      return;

    // If an old tutorial is trying to save something, throw it away.
    if (CurrentTutorial != tutorial)
      return;

    // Save the tutorial as complete.
    set_tutorial_complete(get_tutorial_key(tutorial), true, false);
  }

  #endregion

  #region Lifecycle

  void Awake()
  {
    // The static prompt offset properties and other singleton users depend on this assignment.
    MonoBehaviourSingleton<TutorialManager>.Instance = this;
  }

  #endregion
}
