/*
 * Runs the stack of UI screens and the horizontal swipe between the main screens. Screens are
 * created lazily by get, and each shown screen is pushed by on_screen_show_start, which ScreenBase
 * calls back into; dismissed screens are popped by on_screen_dismiss_listener, which then re-shows
 * the new top. Touch input goes from on_input_changed_listener to on_drag and on_drag_release.
 * These share m_screen_offset with the two sliding screen fields, and screen_slide_coroutine
 * finishes the motion. Game events from other managers open screens directly. setup must run
 * before any swipe or show, since it registers the listeners and computes the off-screen offsets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScreenManager : MonoBehaviourSingleton<ScreenManager>
{
    /// <summary>
    /// Slide duration in seconds; screen_slide_coroutine uses the same 0.25 as a literal, so the
    /// two must be changed together.
    /// </summary>
    public const float SWIPE_TRANSITION_TIME = 0.25f;

    // Order in this array determines swipe direction.
    public static readonly IScreenClassReference[] MAIN_SCREENS =
    {
        new ScreenClassReference<ScreenShop>(),
        new ScreenClassReference<ScreenCardCollection>(),
        new ScreenClassReference<ScreenHome>(),
        new ScreenClassReference<ScreenAchievements>(),
        new ScreenClassReference<ScreenLeaderboards>()
    };

    /// <summary>
    /// Shown only while the screen being shown has EnableWorldCamera off.
    /// </summary>
    [SerializeField] private GameObject m_display_background;
    [SerializeField] private Transform m_screens_root;
    /// <summary>
    /// Pre-placed shop instance, registered in setup so get&lt;ScreenShop&gt; does not instantiate
    /// a second copy.
    /// </summary>
    [SerializeField] private ScreenShop m_screen_shop;
    /// <summary>
    /// Once |m_screen_offset| reaches this many NGUI pixels, a release always completes the switch,
    /// whatever the swipe speed.
    /// </summary>
    [SerializeField] private float m_swipe_navigate_threshold = 640.0f;
    /// <summary>
    /// Minimum last-frame swipe delta in NGUI pixels that completes a switch below the navigate
    /// threshold, if it points the same way as the offset.
    /// </summary>
    [SerializeField] private float m_swipe_velocity_threshold = 0.5f;
    /// <summary>
    /// Drag distance before the neighbouring screen is shown; it is also added twice to the
    /// off-screen offset so parked screens sit beyond the edge.
    /// </summary>
    [SerializeField] private float m_swipe_show_threshold;
    [SerializeField] private PlaySoundData m_swipe_sound_data;

    /// <summary>
    /// Local positions one screen width plus margin to either side of m_screens_root, computed in
    /// setup.
    /// </summary>
    private Vector3 m_screen_offset_left = new Vector3();
    private Vector3 m_screen_offset_right = new Vector3();

    private Coroutine m_coroutine_slide = null;
    /// <summary>
    /// One instance per screen type, filled by setup and instantiate_screen and never removed here.
    /// </summary>
    private Dictionary<Type, ScreenBase> m_screens = new Dictionary<Type, ScreenBase>();
    /// <summary>
    /// Null when no touch is tracked or when the touch was judged vertical, which makes on_drag
    /// ignore the rest of that gesture.
    /// </summary>
    private Vector2? m_drag_origin;
    /// <summary>
    /// Swipe offset from the previous on_drag call, used to derive per-event velocity and to detect
    /// crossing the origin.
    /// </summary>
    private float m_drag_offset = 0.0f;
    private bool m_is_dragging = false;
    /// <summary>
    /// Current x of the outgoing screen in NGUI pixels, with 0 meaning centred; the incoming screen
    /// is placed relative to it.
    /// </summary>
    private float m_screen_offset = 0.0f;
    private ScreenBase m_screen_sliding_out;
    private ScreenBase m_screen_sliding_in;
    /// <summary>
    /// The last entry is the top screen that takes input, swipes and HUD requests.
    /// </summary>
    private List<ScreenBase> m_screen_stack = new List<ScreenBase>();
    /// <summary>
    /// Change in swipe offset between the last two drag events, not a per-second rate.
    /// </summary>
    private float m_swipe_velocity = 0.0f;
    /// <summary>
    /// Converts Unity screen pixels to NGUI units, from the first UIRoot's pixelSizeAdjustment.
    /// </summary>
    private float m_unity_to_ngui_pixels = 0.0f;

    /// <summary>
    /// True while a finger drags the screens or a slide coroutine is still running.
    /// </summary>
    public bool IsTransitioning
    {
        get { return m_is_dragging || IsSliding; }
    }

    public bool IsSliding
    {
        get { return m_coroutine_slide != null; }
    }

    public bool IsAnyMainScreenShowing
    {
        get
        {
            for (int i = 0; i < MAIN_SCREENS.Length; ++i)
            {
                if (MAIN_SCREENS[i].IsActive)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Delegates to the top screen, or null with an empty stack.
    /// </summary>
    public Transform TransformDismiss
    {
        get
        {
            if (m_screen_stack.Count == 0)
            {
                return null;
            }

            ScreenBase screen_top = m_screen_stack[m_screen_stack.Count - 1];
            return screen_top.TransformDismiss;
        }
    }

    public void setup()
    {
        add_listeners();
        ScreenBase.register_on_show(on_screen_show_start);

        if (m_screen_shop != null)
        {
            m_screens[typeof(ScreenShop)] = m_screen_shop;
        }

        // Example: Screen.width 1080, adjustment 1.0, show threshold 50 gives offset 1180, so the
        // left slot is root x minus 1180 and the right slot is root x plus 1180.
        m_unity_to_ngui_pixels = UIRoot.list[0].pixelSizeAdjustment;

        float offset = Screen.width * m_unity_to_ngui_pixels + m_swipe_show_threshold * 2.0f;
        m_screen_offset_left = m_screens_root.localPosition - new Vector3(offset, 0.0f, 0.0f);
        m_screen_offset_right = m_screens_root.localPosition + new Vector3(offset, 0.0f, 0.0f);
    }

    /// <summary>
    /// Returns the cached instance or instantiates the prefab on first use; the screen is not shown
    /// by this call.
    /// </summary>
    public T get<T>() where T : ScreenBase
    {
        ScreenBase screen;
        if (!m_screens.TryGetValue(typeof(T), out screen))
        {
            screen = instantiate_screen<T>();
        }

        return screen as T;
    }

    /// <summary>
    /// Matches the exact runtime type, so a subclass of T is not found; only stacked screens that
    /// are showing count.
    /// </summary>
    public T get_active<T>() where T : ScreenBase
    {
        for (int i = m_screen_stack.Count, j = 0; j < i; ++j)
        {
            if (m_screen_stack[j].IsShowing && m_screen_stack[j].GetType() == typeof(T))
            {
                return m_screen_stack[j] as T;
            }
        }

        return null;
    }

    public TooltipAnchor get_tooltip_anchor(TooltipPlacement placement)
    {
        return m_screen_stack.Count > 0
            ? m_screen_stack[m_screen_stack.Count - 1].get_tooltip_anchor(placement)
            : null;
    }

    /// <summary>
    /// True once an instance exists, whether or not it is on the stack or visible.
    /// </summary>
    public bool is_instantiated<T>() where T : ScreenBase
    {
        return m_screens.ContainsKey(typeof(T));
    }

    public bool is_on_stack<T>() where T : ScreenBase
    {
        for (int i = 0; i < m_screen_stack.Count; ++i)
        {
            ScreenBase screen = m_screen_stack[i];
            if (screen.GetType() == typeof(T))
            {
                return true;
            }
        }

        return false;
    }

    public bool is_active<T>() where T : ScreenBase
    {
        return get_active<T>() != null;
    }

    public bool is_any_active()
    {
        for (int i = m_screen_stack.Count, j = 0; j < i; ++j)
        {
            if (m_screen_stack[j].IsShowing)
            {
                return true;
            }
        }

        // Falls back to an exact-type search for ScreenBase when no stacked screen is showing.
        return is_active<ScreenBase>();
    }

    /// <summary>
    /// A non-main top screen is dismissed if it agrees to go back, while a main screen that agrees
    /// is replaced by the home screen. Returns false if the stack is empty or the top screen
    /// declines.
    /// </summary>
    public bool navigate_backwards()
    {
        if (m_screen_stack.Count == 0)
        {
            return false;
        }

        ScreenBase top_screen = m_screen_stack[m_screen_stack.Count - 1];
        if (Array.Find(MAIN_SCREENS, x => x.is_reference(top_screen)) == null)
        {
            if (top_screen.navigate_backwards())
            {
                top_screen.dismiss();
                return true;
            }

            return false;
        }

        if (top_screen.navigate_backwards())
        {
            get<ScreenHome>().show(UIShowSource.Untracked);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing unless a T is on the stack; on_complete runs only if T is reached.
    /// </summary>
    public void go_back_to<T>(Action on_complete = null) where T : ScreenBase
    {
        if (!is_on_stack<T>())
        {
            return;
        }

        StartCoroutine(go_back_coroutine<T>(on_complete));
    }

    /// <summary>
    /// Input on the top screen is toggled per requester, so each requester must re-enable what it
    /// disabled.
    /// </summary>
    public bool toggle_input_top_screen(MonoBehaviour requester, bool enable)
    {
        if (m_screen_stack.Count > 0)
        {
            ScreenBase screen = m_screen_stack.last();

            if (enable)
            {
                screen.enable_input(requester);
            }
            else
            {
                screen.disable_input(requester);
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Refuses to dismiss when the home screen is the only one left, so the stack never empties
    /// through this call.
    /// </summary>
    public bool dismiss_top_screen()
    {
        if (m_screen_stack.Count == 1 && m_screen_stack[0] == get<ScreenHome>())
        {
            return false;
        }

        if (m_screen_stack.Count > 0)
        {
            m_screen_stack[m_screen_stack.Count - 1].dismiss();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Each is_*_requested method below reads one flag of the top screen and returns false when
    /// that screen is null.
    /// </summary>
    public bool is_currency_soft_requested()
    {
        ScreenBase screen = m_screen_stack.last();
        if (screen == null || !screen.PullCurrencySoft)
        {
            return false;
        }

        return screen.PullCurrencySoft;
    }

    public bool is_currency_premium_requested()
    {
        ScreenBase screen = m_screen_stack.last();
        if (screen == null || !screen.PullCurrencyPremium)
        {
            return false;
        }

        return screen.PullCurrencyPremium;
    }

    public bool is_xp_requested()
    {
        ScreenBase screen = m_screen_stack.last();
        if (screen == null || !screen.PullXP)
        {
            return false;
        }

        return screen.PullXP;
    }

    public bool is_hud_bottom_requested()
    {
        ScreenBase screen = m_screen_stack.last();
        if (screen == null || !screen.ShowHudBottom)
        {
            return false;
        }

        return screen.ShowHudBottom;
    }

    public bool is_hud_top_requested()
    {
        ScreenBase screen = m_screen_stack.last();
        if (screen == null || !screen.ShowHudTop)
        {
            return false;
        }

        return screen.ShowHudTop;
    }

    /// <summary>
    /// Returns null in non-debug builds so release code cannot depend on it.
    /// </summary>
    public ScreenBase debug_get_top_screen()
    {
        if (!Debug.isDebugBuild || m_screen_stack.Count == 0)
        {
            return null;
        }

        return m_screen_stack[m_screen_stack.Count - 1];
    }

    // PRIVATE METHODS
    //-------------------------------------------------------------------------
    private void add_listeners()
    {
        Battle.on_battle_init_complete_event += on_battle_init_complete_listener;
        BattleManager.on_match_making_begin_event += on_match_making_begin_listener;
        BattleManager.on_battle_reconnect_event += on_battle_reconnect_listener;
        ChestBase.on_chest_open_event += on_chest_open_listener;
        CardManager.on_card_upgrade_start_event += on_card_upgrade_start_listener;
        GameNotificationManager.on_game_notification_processed_event += on_game_notification_processed_listener;
        InputHandler.on_input_changed_event += on_input_changed_listener;
        Main.on_server_data_shutdown_event += on_server_data_shutdown_listener;
        MetaGamePlayer.on_player_login_begin_event += on_player_login_begin_listener;
        PlayerResourceManager.on_player_level_up_event += on_level_up_listener;
        ProductChest.on_product_chest_open_event += on_product_chest_open_listener;
        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
        SessionManager.OnApplicationResumeEvent += on_application_resume_listener;
    }

    /// <summary>
    /// Each screen is popped before dismiss, so on_screen_dismiss_listener no longer finds it on
    /// the stack and does not re-show the screen beneath.
    /// </summary>
    private void dismiss_all()
    {
        while (m_screen_stack.Count > 0)
        {
            ScreenBase screen = m_screen_stack.pop();
            screen.dismiss();
        }

        Main.collect_garbage();
    }

    /// <summary>
    /// The new screen is parented under m_screens_root and cached by its type.
    /// </summary>
    private T instantiate_screen<T>() where T : ScreenBase
    {
        ScreenBase screen = UIPrefabReferences.instantiate<T>();
        GameHelper.add_child_to_parent(screen.transform, m_screens_root, true);
        m_screens[typeof(T)] = screen;
        return screen as T;
    }

    /// <summary>
    /// Called for each drag event of a touch that began on a main screen. It starts a horizontal
    /// drag after the NGUI drag threshold, moves m_screen_offset by each event's delta, and shows
    /// the neighbouring main screen once the show threshold is passed.
    /// </summary>
    private void on_drag(Vector2 touch_position)
    {
        if (!m_drag_origin.HasValue)
        {
            return;
        }

        Vector2 offset = touch_position - m_drag_origin.Value;

        // Drag has started.
        if (!m_is_dragging)
        {
            float threshold = UICamera.first.touchDragThreshold;
            float x = Mathf.Abs(offset.x);
            float y = Mathf.Abs(offset.y);

            // Example: threshold 40 and offset (60, 10) starts a drag; (30, 5) waits; (45, 60) is
            // vertical and drops the origin.
            if (x < threshold)
            {
                return;
            }

            // Only start dragging if we're dragging mostly horizontally.
            if (y > x)
            {
                m_drag_origin = null;
                return;
            }

            // Reset drag origin, so we don't jump to left/right screen
            // if the 1st OnDrag command doesn't come immediately after
            // OnRelease, due to a long click.
            m_is_dragging = true;
            // The origin moves 40 pixels toward the touch for a threshold of 40, so the swipe
            // starts from roughly zero instead of jumping.
            m_drag_origin = Vector2.MoveTowards(m_drag_origin.Value, touch_position, threshold);
            m_screen_sliding_out = m_screen_stack[m_screen_stack.Count - 1];

            offset.x = touch_position.x - m_drag_origin.Value.x;
            m_drag_offset = 0.0f;

            // Reset any scrolling views.
            for (int i = 0; i < UIScrollView.list.size; ++i)
            {
                UIScrollView view = UIScrollView.list[i];
                if (view.isDragging)
                {
                    view.Press(false);
                }
            }

            // Remove focus from any input fields.
            if (UIInput.selection != null)
            {
                UIInput.selection.isSelected = false;
            }
        }

        // Drag is in progress.
        float swipe_offset = offset.x * m_unity_to_ngui_pixels;
        // Velocity is the difference from the previous event in NGUI units; accumulating it rather
        // than assigning keeps m_screen_offset continuous after a slide left it mid-way.
        m_swipe_velocity = swipe_offset - m_drag_offset;

        float sign_old = Mathf.Sign(swipe_offset);
        m_screen_offset += m_swipe_velocity;

        // Cancel screen switch and swap back to initial screens.
        if (m_screen_sliding_in != null && sign_old != Mathf.Sign(m_drag_offset))
        {
            m_screen_sliding_in.dismiss();
            m_screen_sliding_in = null;
        }

        m_drag_offset = swipe_offset;

        // If screen swipe threshold was passed, show next screen.
        if (m_screen_sliding_in == null && Mathf.Abs(m_screen_offset) > m_swipe_show_threshold)
        {
            int index = Array.FindIndex(MAIN_SCREENS, x => x.is_reference(m_screen_sliding_out));
            // A negative offset means dragging left, which brings in the next array entry: from
            // ScreenHome at 2, left gives ScreenAchievements at 3 and right gives
            // ScreenCardCollection at 1. At either end the index is invalid and no screen slides
            // in.
            index += m_screen_offset < 0.0f ? 1 : -1;

            // Show next screen, at left or right of current screen.
            if (MAIN_SCREENS.is_index_valid(index))
            {
                m_screen_sliding_in = MAIN_SCREENS[index].get();
                m_screen_sliding_in.show(UIShowSource.Untracked);
                // Input stays off on the incoming screen until the slide coroutine completes.
                m_screen_sliding_in.disable_input(this);
            }
        }

        update_sliding_screen_positions();
    }

    /// <summary>
    /// Ends a drag and hands the motion to screen_slide_coroutine, either onward to the neighbour
    /// or back to the start. Any touch that was not a real drag only clears the drag state.
    /// </summary>
    private void on_drag_release(Vector2 touch_position)
    {
        Vector2? drag_origin = m_drag_origin;
        if (!drag_origin.HasValue || !m_is_dragging || m_screen_sliding_out == null)
        {
            m_drag_origin = null;
            m_is_dragging = false;

            return;
        }

        m_drag_origin = null;
        m_is_dragging = false;

        // Target for the outgoing screen: fully off to the left when dragged left, otherwise to
        // the right.
        float screen_offset = m_screen_offset < 0.0f
            ? m_screen_offset_left.x
            : m_screen_offset_right.x;

        // Transition back to sliding out screen.
        if (!should_transition())
        {
            ScreenBase screen = m_screen_sliding_in;
            m_screen_sliding_in = m_screen_sliding_out;
            m_screen_sliding_out = screen;

            screen_offset = -screen_offset;
            m_screen_offset = Math.Sign(-m_screen_offset) * (Math.Abs(screen_offset) - Math.Abs(m_screen_offset));
        }

        m_swipe_velocity = 0.0f;

        if (m_coroutine_slide != null)
        {
            StopCoroutine(m_coroutine_slide);
        }
        // Any previous slide is stopped first so two coroutines never move the same screens.
        m_coroutine_slide = StartCoroutine(screen_slide_coroutine(screen_offset));
    }

    /// <summary>
    /// Decides whether a released swipe completes: it needs an incoming screen, then either
    /// distance past the navigate threshold or a last delta of at least the velocity threshold
    /// pointing the same way as the offset.
    /// </summary>
    private bool should_transition()
    {
        if (m_screen_sliding_in == null)
        {
            return false;
        }

        if (Mathf.Abs(m_screen_offset) >= m_swipe_navigate_threshold)
        {
            return true;
        }

        if (Mathf.Sign(m_screen_offset) != Mathf.Sign(m_swipe_velocity))
        {
            return false;
        }

        return Mathf.Abs(m_swipe_velocity) >= m_swipe_velocity_threshold;
    }

    /// <summary>
    /// The outgoing screen sits at m_screen_offset and the incoming one a full slot away on the
    /// opposite side. Example: offset -200 and right slot x 1180 put the incoming screen at -200 +
    /// 1180 = 980.
    /// </summary>
    private void update_sliding_screen_positions()
    {
        Vector3 position = Vector3.zero;

        if (m_screen_sliding_out != null)
        {
            position = m_screen_sliding_out.LocalPosition;
            position.x = m_screen_offset;
            m_screen_sliding_out.LocalPosition = position;
        }

        if (m_screen_sliding_in != null)
        {
            float sign = Mathf.Sign(-m_screen_offset);

            position = m_screen_sliding_in.LocalPosition;
            position.x = m_screen_offset + sign * m_screen_offset_right.x;
            m_screen_sliding_in.LocalPosition = position;
        }
    }

    // COROUTINES
    //-------------------------------------------------------------------------
    private IEnumerator go_back_coroutine<T>(Action on_complete = null) where T : ScreenBase
    {
        // Wait 1 frame for all screens to settle.
        yield return null;

        while (m_screen_stack.Count > 0)
        {
            ScreenBase screen = m_screen_stack.last();
            if (screen.GetType() == typeof(T))
            {
                break;
            }

            // Abort if current screen refuses to go back.
            if (!screen.navigate_backwards())
            {
                yield break;
            }

            screen.dismiss();

            yield return null;
        }

        if (on_complete != null)
        {
            on_complete();
        }
    }

    /// <summary>
    /// Moves m_screen_offset from its current value to the target over the remaining fraction of
    /// SWIPE_TRANSITION_TIME, then re-centres. At the end it enables the incoming screen and
    /// dismisses the outgoing one.
    /// </summary>
    private IEnumerator screen_slide_coroutine(float target_screen_offset)
    {
        // Already transitioned.
        if (m_screen_sliding_in == null || m_screen_offset == target_screen_offset)
        {
            m_coroutine_slide = null;
            yield break;
        }

        m_swipe_velocity = 0.0f;
        m_screen_sliding_in.disable_input(this);

        if (m_screen_sliding_out != null)
        {
            m_screen_sliding_out.disable_input(this);
        }

        SoundManager.Instance.play_sound(m_swipe_sound_data);

        // Starting t from the covered fraction keeps speed uniform: -200 of -1180 gives t about
        // 0.17, so about 0.21 s remain at 4 units of t per second.
        float t = m_screen_offset / target_screen_offset;
        float swipe_transition_frequency = 1.0f / 0.25f;
        while (t < 1.0f)
        {
            yield return null;
            t = Mathf.Clamp01(t + Time.deltaTime * swipe_transition_frequency);

            // A new drag takes over mid-slide; the offset and sliding screens are left as they are
            // for on_drag to continue from.
            if (m_is_dragging)
            {
                m_coroutine_slide = null;
                yield break;
            }

            m_screen_offset = Mathf.Lerp(0.0f, target_screen_offset, t);
            update_sliding_screen_positions();
        }

        // Offset goes back to 0 because the incoming screen, now centred, becomes the reference
        // for the next swipe.
        m_screen_offset = 0.0f;
        m_screen_sliding_in.enable_input(this);

        if (m_screen_sliding_out != null)
        {
            m_screen_sliding_out.dismiss();
        }

        m_screen_sliding_out = null;
        m_screen_sliding_in = null;
        m_coroutine_slide = null;
    }

    // EVENT HANDLERS
    //-------------------------------------------------------------------------
    private void on_battle_init_complete_listener(Battle battle, bool is_reconnecting)
    {
        // A battle screen or the training intro already handles the battle, so the stack is not
        // cleared again.
        if (is_active<ScreenTrainingIntro>() || is_active<ScreenBattle>())
        {
            return;
        }

        dismiss_all();

        if (is_reconnecting)
        {
            MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>().show(battle);
        }
        else
        {
            MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattleIntro>().show(battle);
        }
    }

    private void on_match_making_begin_listener()
    {
        get<ScreenMatchMaking>().show(UIShowSource.Untracked);
    }

    private void on_battle_reconnect_listener()
    {
        get<ScreenMatchMaking>().show(UIShowSource.Untracked);
    }

    private void on_chest_open_listener(ChestBase chest, ChestRewardData data)
    {
        get<ScreenChestOpen>().show(data);
    }

    private void on_card_upgrade_start_listener()
    {
        get<ScreenCardUpgrading>().show(UIShowSource.Untracked);
    }

    private void on_player_login_begin_listener()
    {
        if (!is_active<ScreenLoading>())
        {
            get<ScreenLoading>().show(UIShowSource.Untracked);
        }
    }

    private void on_product_chest_open_listener(ProductChest chest, ChestRewardData data)
    {
        get<ScreenChestOpen>().show(data);
    }

    /// <summary>
    /// Registered with ScreenBase in setup and called for every screen shown. It pushes new screens
    /// on the stack and, between two main screens outside a drag, starts an animated slide.
    /// </summary>
    private void on_screen_show_start(ScreenBase screen)
    {
        if (screen == null)
        {
            return;
        }

        // Toggle display background.
        NGUITools.SetActive(m_display_background, !screen.EnableWorldCamera);

        // Don't transition if screen already on stack.
        if (m_screen_stack.Contains(screen))
        {
            return;
        }

        if (m_screen_stack.Count > 0)
        {
            ScreenBase prev_screen = m_screen_stack[m_screen_stack.Count - 1];
            int index = Array.FindIndex(MAIN_SCREENS, x => x.is_reference(screen));
            int prev_index = Array.FindIndex(MAIN_SCREENS, x => x.is_reference(prev_screen));

            // A switch that involves a non-main screen is not animated; the previous screen is
            // tombstoned and the new one is centred.
            if (index < 0 || prev_index < 0)
            {
                prev_screen.tombstone(this);
                screen.LocalPosition = Vector3.zero;
            }
            else if (!m_is_dragging)
            {
                // A slide already in progress is finished at once, by enabling the incoming screen
                // and dismissing the outgoing one, before the new slide starts.
                if (m_coroutine_slide != null && m_screen_sliding_in != null)
                {
                    StopCoroutine(m_coroutine_slide);
                    m_coroutine_slide = null;
                    m_screen_offset = 0.0f;
                    m_screen_sliding_in.enable_input(this);

                    ScreenBase screen_old_out = m_screen_sliding_out;
                    m_screen_sliding_out = null;
                    if (screen_old_out != null)
                    {
                        screen_old_out.dismiss();
                    }
                }

                // A lower-index screen enters from the left and the offset runs to the right slot.
                // Example: ScreenHome at 2 to ScreenShop at 0 parks the shop at the left and moves
                // ScreenHome right.
                screen.LocalPosition = index < prev_index
                    ? m_screen_offset_left
                    : m_screen_offset_right;

                m_screen_sliding_in = screen;
                m_screen_sliding_out = prev_screen;

                if (m_coroutine_slide != null)
                {
                    StopCoroutine(m_coroutine_slide);
                }
                m_coroutine_slide = StartCoroutine(screen_slide_coroutine(index < prev_index ? m_screen_offset_right.x : m_screen_offset_left.x));
            }
        }
        else
        {
            screen.LocalPosition = Vector3.zero;
        }

        // During a drag the screen is only pushed; the drag code positions it.
        m_screen_stack.Add(screen);
    }

    /// <summary>
    /// Removes the dismissed screen and shows the one now on top; that screen is already on the
    /// stack, so on_screen_show_start only refreshes the background. Dismissing ScreenLoading also
    /// picks the first screen after startup.
    /// </summary>
    private void on_screen_dismiss_listener(ScreenBase screen)
    {
        if (screen != null && m_screen_stack.Contains(screen))
        {
            m_screen_stack.Remove(screen);

            if (m_screen_stack.Count > 0)
            {
                m_screen_stack[m_screen_stack.Count - 1].show(UIShowSource.Untracked);
            }
        }

        Main.collect_garbage();

        // Show tutorial or home screen on startup.
        if (screen is ScreenLoading)
        {
            Debug.Log(string.Format("--- Game Is Playable --- Time: {0} ---", Time.realtimeSinceStartup.ToString("N4")));

            if (!MonoBehaviourSingleton<TutorialManager>.Instance.has_completed_tutorial<TutorialBattleIntro>())
            {
                get<ScreenTrainingIntro>().show(UIShowSource.Untracked);
            }
            else if (!String.IsNullOrEmpty(Main.BattleManager.MatchToken))
            {
                Main.BattleManager.reconnect();
            }
            else if (Main.BattleManager.Rewards.Count > 0)
            {
                // Only the first pending reward entry is shown, because of the break.
                foreach (KeyValuePair<string, BattleRewards> kvp in Main.BattleManager.Rewards)
                {
                    BattleRewards rewards = kvp.Value;
                    get<ScreenBattleOutro>().show(rewards);
                    break;
                }
            }
            else
            {
                get<ScreenHome>().show(UIShowSource.Untracked);
            }
        }
    }

    private void on_server_data_shutdown_listener()
    {
        if (is_active<ScreenLoading>())
        {
            return;
        }

        dismiss_all();
        get<ScreenLoading>().show(UIShowSource.Untracked);
    }

    /// <summary>
    /// Treats a resume as a release so a drag cut off by suspension still settles instead of
    /// leaving screens half-moved.
    /// </summary>
    private void on_application_resume_listener(bool is_new_session)
    {
        on_drag_release(new Vector2(0.0f, 0.0f));
    }

    private void on_level_up_listener(PlayerUpgradingData data)
    {
        GameHelper.wait_to_call(this, () => ScreenPlayerUpgrading.try_show(data));
    }

    private void on_game_notification_processed_listener(GameNotificationBase notification)
    {
        if (notification is GameNotificationProductCouponExpiringA || notification is GameNotificationProductCouponExpiringB)
        {
            get<ScreenShop>().show(ProductIAPCurrencyPremium.Variant.One, UIShowSource.GameNotification);
        }
    }

    /// <summary>
    /// Routes touch state to the swipe code. Touches are ignored while a slide runs, while popups
    /// or tutorials are active, or when the top screen is not a main screen that allows sliding.
    /// </summary>
    private void on_input_changed_listener(InputState previous, InputState current)
    {
        if (IsSliding)
        {
            return;
        }

        if (current == InputState.None || current == InputState.Hold)
        {
            // Hold and None clear the velocity, so a finger held still before release does not
            // count as a fast swipe.
            m_swipe_velocity = 0.0f;
            return;
        }

        if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active(false))
        {
            return;
        }

        if (MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
        {
            return;
        }

        // Only swipe at the topmost screen.
        ScreenBase screen = m_screen_stack.Count > 0 ? m_screen_stack[m_screen_stack.Count - 1] : null;
        if (screen == null || !screen.AllowScreenSlide)
        {
            return;
        }

        int index = Array.FindIndex(MAIN_SCREENS, x => x.is_reference(screen));
        if (index < 0)
        {
            return;
        }

        Vector2 touch_position = UICamera.lastEventPosition;

        if (current == InputState.NewTouch)
        {
            // A touch that starts on a screen with input disabled records no origin, so its drag
            // and release events are ignored.
            if (!screen.InputDisabled)
            {
                m_drag_origin = touch_position;
                m_swipe_velocity = 0.0f;
            }
        }
        else if (current == InputState.Release)
        {
            on_drag_release(touch_position);
        }
        else if (current == InputState.Drag)
        {
            on_drag(touch_position);
        }
    }

    // UNITY
    //-------------------------------------------------------------------------
    private void OnLocalize()
    {
        // Refreshes every stacked screen, including hidden ones, so text is correct when they come
        // back to the top.
        for (int i = 0; i < m_screen_stack.Count; ++i)
        {
            m_screen_stack[i].refresh();
        }
    }

    private void Awake()
    {
        Instance = this;
    }
}
