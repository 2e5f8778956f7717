/*
 * Matchmaking screen shown while an opponent is searched for or a battle reconnects. On show it
 * blocks input briefly, requests the player profile to load an arena preview, starts cycling
 * loading texts, and selects the searching or reconnecting display. The matchmaking-end and
 * battle-quit events switch it to the found state, the error panel, or back home. A timer can
 * abort a found match that is still showing the searching label.
 */
using System.Linq;
using UnityEngine;

public class ScreenMatchMaking : ScreenBase
{
    [SerializeField] private Transform m_arena_anchor;
    [SerializeField] private float m_auto_cancel_delay = 30.0f;
    [SerializeField] private GameObject[] m_display_error;
    [SerializeField] private GameObject[] m_display_searching;
    [SerializeField] private UILabel m_label_error;
    [SerializeField] private UILabel m_label_searching;
    [SerializeField] private UILabel m_label_loading_text;
    /// <summary>
    /// Seconds between loading-text changes; zero or less sets the text once.
    /// </summary>
    [SerializeField] private float m_loading_text_delay;

    private WidgetArenaPreview m_widget_arena_preview;

    // METHODS
    //-------------------------------------------------------------------------
    public override bool navigate_backwards()
    {
        if (base.navigate_backwards())
        {
            on_cancel_click();
        }
        return false;
    }

    public void on_ok_click()
    {
        dismiss();
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show(UIShowSource.Untracked);
    }

    /// <summary>
    /// With a battle already created the battle is quit rather than matchmaking cancelled; either
    /// way the screen closes and home opens.
    /// </summary>
    public void on_cancel_click()
    {
        if (Main.BattleManager.Battle != null)
        {
            // Do not quit until server sends battle results.
            Main.BattleManager.quit_battle(BattleQuitSource.BattleAborted);
        }
        else
        {
            Main.BattleManager.cancel_match_making();
        }

        dismiss();
        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show(UIShowSource.Untracked);
    }

    // PROTECTED METHODS
    //-------------------------------------------------------------------------
    protected override void add_listeners()
    {
        base.add_listeners();

        Battle.on_battle_quit_event += on_battle_quit_listener;
        BattleManager.on_match_making_end_event += on_match_making_end_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();

        Battle.on_battle_quit_event -= on_battle_quit_listener;
        BattleManager.on_match_making_end_event -= on_match_making_end_listener;
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        // Block input for initial transition animation.
        disable_input(this);
        // Input comes back after 0.1 s through a delayed call bound to this screen.
        GameHelper.wait_to_call(this, () => enable_input(this), 0.1f);

        if (m_label_timer != null)
        {
            m_label_timer.text = Localization.Format("PHRASE_ESTIMATED_TIME", new object[] { 4.0f });
        }

        // Request latest profile to get current arena.
        Main.PlayerProfileManager.get_profile(on_get_profile_callback);

        change_loading_text();

        // Check for reconnection.
        if (Main.BattleManager.Battle != null)
        {
            on_match_found(true);
        }
        else
        {
            NGUITools.SetActive(m_label_searching, true);
            NGUITools.SetActive(m_display_error, false);
            NGUITools.SetActive(m_display_searching, true);

            m_label_searching.text = Localization.Get("PHRASE_SEARCHING_FOR_OPPONENT");
        }
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();

        // The arena preview goes back to its pool so it is not leaked when the screen closes.
        pool_arena_preview();
    }

    // PRIVATE METHODS
    //-------------------------------------------------------------------------
    private void auto_cancel()
    {
        // The searching label being active is the only check, so the abort still happens while the
        // found or reconnecting state is shown.
        if (m_label_searching.gameObject.activeSelf)
        {
            Main.BattleManager.quit_battle(BattleQuitSource.BattleAborted);
        }
    }

    private void change_loading_text()
    {
        m_label_loading_text.text = StringDefinitions.get_loading_screen_string_battle();

        if (m_loading_text_delay > 0.0f)
        {
            // The call reschedules itself, so the text changes every m_loading_text_delay seconds.
            GameHelper.wait_to_call(this, change_loading_text, m_loading_text_delay);
        }
    }

    private void pool_arena_preview()
    {
        if (m_widget_arena_preview != null)
        {
            m_widget_arena_preview.return_to_pool();
            m_widget_arena_preview = null;
        }
    }

    private void show_error(string error_key)
    {
        NGUITools.SetActive(m_display_error, true);
        NGUITools.SetActive(m_display_searching, false);

        m_label_error.text = Localization.Get(error_key);
    }

    // EVENT HANDLERS
    //-------------------------------------------------------------------------
    private void on_get_profile_callback(PlayerProfile profile)
    {
        // Returns early without a preview if the profile's arena or its preview resource is not
        // found.
        Arena arena = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == profile.ArenaID);

        if (arena == null)
        {
            return;
        }

        ResourceID id = ResourceRecords.Instance.get_resource_id(arena.ArenaPreviewResourcePath);
        if (id == null)
        {
            return;
        }

        // Any earlier preview is pooled first, so repeated profile callbacks keep only one
        // preview.
        pool_arena_preview();
        m_widget_arena_preview = ResourceManager.create<WidgetArenaPreview>(id, m_arena_anchor);

        // Workaround: set to active after instantiation, to allow OnEnable to execute before Start.
        m_widget_arena_preview.gameObject.SetActive(true);
    }

    private void on_battle_quit_listener(Battle battle, BattleQuitSource source)
    {
        show_error("PHRASE_COULD_NOT_CONNECT");
    }

    private void on_match_found(bool is_reconnecting)
    {
        NGUITools.SetActive(m_display_error, false);
        NGUITools.SetActive(m_display_searching, true);

        m_label_searching.text = Localization.Get
        (
            is_reconnecting ? "PHRASE_RECONNECTING" : "PHRASE_SEARCHING_FOR_OPPONENT"
        );

        // The auto-cancel timer starts only once a match is found or a reconnect begins, never
        // during the plain search.
        if (m_auto_cancel_delay > 0.0f)
        {
            GameHelper.wait_to_call(this, auto_cancel, m_auto_cancel_delay);
        }
    }

    /// <summary>
    /// Success shows the found state, Cancel returns to home, and every other result shows the
    /// not-found error.
    /// </summary>
    private void on_match_making_end_listener(MatchMakingResult result)
    {
        if (result == MatchMakingResult.Success)
        {
            on_match_found(false);
        }
        else if (result == MatchMakingResult.Cancel)
        {
            dismiss();
            MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenHome>().show(UIShowSource.Untracked);
        }
        else
        {
            show_error("PHRASE_COULD_NOT_FIND_OPPONENT");
        }
    }
}
