using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScreenLoading : ScreenBase
{
    //----------------------------------------------------------------------------------------------
    #region Inspector Attributes
    //----------------------------------------------------------------------------------------------

    [SerializeField] private GameObject m_display_load_failed = null;
    [SerializeField] private GameObject m_display_feedback = null;
    [SerializeField] private UILabel m_label_debug = null;
    [SerializeField] private UILabel m_label_loading_text = null;
    [SerializeField] private float m_loading_text_delay = 0;
    [SerializeField] private WidgetProgressBar m_progress_bar = null;

    #endregion

    //----------------------------------------------------------------------------------------------
    #region Private Data
    //----------------------------------------------------------------------------------------------

    static private readonly YieldInstruction TIMEOUT_WAIT = new WaitForSeconds(5.0f);

    // running list of methods to call to preload other screens. This would be in the update, but needs a lot
    // of state about which callbacks had been called, which is the same as the length of the full list and progress
    // int. So, we just precompute. NGUITools does crazy deep calls for SetActive(false) on a window, so breaking it
    // up to at least try to not have wasted frames makes a huge perceived performance gain.
    private Coroutine m_coroutine_connection_time_out = null;
    static private System.Func<ScreenBase>[] s_screen_preload_lambdas = null;
    static private int s_screen_preload_progress = 0;

    #endregion

    //----------------------------------------------------------------------------------------------
    #region Properties
    //----------------------------------------------------------------------------------------------

    // Callers should always check the total > 0
    static public int LoadTotal
    {
        // Throws if read before Awake has built the lambda array. With, say, 6 server loads and 4
        // preload screens the total is 10.
        get { return Main.ServerDataLoadTotal + s_screen_preload_lambdas.Length;}
    }

    static public int LoadProgress
    {
        // Counts both phases, so the bar keeps moving through screen preloading after server data
        // finishes; 6 loaded plus 2 preloaded reads 8 of 10.
        get { return Main.ServerDataLoadProgress + s_screen_preload_progress;}
    }
    #endregion

    //----------------------------------------------------------------------------------------------
    #region Public Interface
    //----------------------------------------------------------------------------------------------

    /// <summary>
    /// The loading screen can't be navigated away from.
    /// </summary>
    public override bool navigate_backwards()
    {
        return false;
    }

    /// <summary>
    /// Called from the inspector 'write-back' on the NGUI UIButton.
    /// </summary>
    public void on_retry_click()
    {
        NGUITools.SetActive(m_display_load_failed, false);
        // The reload starts before the progress is shown again, so the bar is populated from the
        // restarted load counts.
        Main.reload_server_data();

        NGUITools.SetActive(m_progress_bar, true);
        NGUITools.SetActive(m_label_loading_text, true);
        // Populated directly because show_progress is not called here; its begin listener shows
        // the bar only when the load event fires.
        m_progress_bar.populate(LoadProgress, LoadTotal);
    }
    #endregion

    //----------------------------------------------------------------------------------------------
    #region Internal
    //----------------------------------------------------------------------------------------------

	/// <summary>
    /// This is a base function that derived screens can override to handle when listeners should be added
    /// </summary>
    protected override void add_listeners()
    {
        base.add_listeners();
        Main.on_server_data_load_begin_event        += on_server_data_load_begin_listener;
        Main.on_server_data_loaded_event            += on_server_data_loaded_listener;
        MetaGamePlayer.on_player_login_begin_event  += on_player_login_begin_listener;
        MetaGamePlayer.on_player_login_event        += on_player_login_listener;
        NetworkStateManager.OnConnectedEvent        += OnConnectedListener;
    }

    /// <summary>
    /// This is a base function that derived screens can override to handle when listeners should be removed
    /// </summary>
    protected override void remove_listeners()
    {
         // Unlike add_listeners, this does not call the base version, so any base listeners stay
         // subscribed.
         Main.on_server_data_load_begin_event        -= on_server_data_load_begin_listener;
         Main.on_server_data_loaded_event            -= on_server_data_loaded_listener;
         MetaGamePlayer.on_player_login_begin_event  -= on_player_login_begin_listener;
         MetaGamePlayer.on_player_login_event        -= on_player_login_listener;
         NetworkStateManager.OnConnectedEvent        -= OnConnectedListener;
    }

    /// <summary>
    /// This is the best time to set up UI since the screen's gameObjects are active
    /// </summary>
    protected override void on_show_start()
    {
        base.on_show_start();
        change_loading_text ();
        show_progress();

        NGUITools.SetActive(m_display_feedback,       false);
        NGUITools.SetActive(m_label_debug,            UnityEngine.Debug.isDebugBuild);

        if (NetworkStateManager.isConnected == false)
        {
            // The timeout runs only when the screen opens offline; when already connected the load
            // events drive the error display.
            m_coroutine_connection_time_out = StartCoroutine(connection_time_out_coroutine()); 
        }
    }

    private void change_loading_text ()
    {
        m_label_loading_text.text = StringDefinitions.get_loading_screen_string_meta ();

        // With a positive delay this method reschedules itself, so the text keeps cycling for as
        // long as the screen lives; zero or less shows one text only.
        if (m_loading_text_delay > 0.0f)
        {
            GameHelper.wait_to_call (this, change_loading_text, m_loading_text_delay);
        }
    }

    /// <summary>
    /// Update the UI to show an error message
    /// </summary>
    private void show_error()
    {
        NGUITools.SetActive(m_progress_bar,           false);
        NGUITools.SetActive(m_label_loading_text,     false);
        NGUITools.SetActive(m_display_load_failed,    true);
        // Feedback is offered only when online and the feedback popup reports itself available.
        NGUITools.SetActive(m_display_feedback,       NetworkStateManager.isConnected && PopupSendFeedback.IsAvailable);
        // Cancels the in-flight login so a retry starts it afresh rather than overlapping it.
        Main.cancel_initial_login();

        // The no-internet popup appears only when the connection itself is missing, not when
        // loading failed while online.
        if(!NetworkStateManager.isConnected)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show(null, UIShowSource.Untracked);
        }
    }

    /// <summary>
    /// Update the UI to show the loading progress
    /// </summary>
    private void show_progress()
    {
        NGUITools.SetActive(m_display_load_failed,    false);
        NGUITools.SetActive(m_label_loading_text,     true);

        NGUITools.SetActive(m_progress_bar,           true);
        m_progress_bar.populate(LoadProgress, LoadTotal);
    }

    /// <summary>
    /// Provides feedback on the state of the loading progress in the debug window
    /// </summary>
    [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("DEBUG")]
    private void debug_update_progress_info()
    {
        var servers = Main.ServerDataManagers;
        if (servers == null)
        {
            return;
        }
        
        StringBuilder text = new StringBuilder();
        text.Append("Account: " + Main.MetaGamePlayer.LoginStatus + "\n");
        for (int i = 0; i < servers.Count; ++i)
        {
            var server = servers[i];
            string state = null;
            // Order matters: not ready reads as Waiting even if setup flags say otherwise, then
            // setup decides Loaded or Loading.
            if (server.IsReadyToLoad == false)
            {
                state = "Waiting";
            }
            else
                if (server.IsSetup)
            {
                state = "Loaded";
            }
            else
            {
                state = "Loading";
            }

            text.Append(server.GetType().Name + " : " + state + "\n");
        }
        m_label_debug.text = text.ToString();
    }

    /// <summary>
    /// Shows an error if no connection has been established within the timeout
    /// </summary>
    private IEnumerator connection_time_out_coroutine()
    {
        // Waits the fixed five seconds before checking, so a connection that arrives within that
        // time never shows the error.
        yield return TIMEOUT_WAIT;
        if (!NetworkStateManager.isConnected)
        {
            show_error();
        }
        // Cleared so OnConnectedListener does not stop a coroutine that has already finished.
        m_coroutine_connection_time_out = null;
    }
    #endregion // #region Internal

    //----------------------------------------------------------------------------------------------
    #region Callbacks
    //----------------------------------------------------------------------------------------------

    /// <summary>
    /// When the connection has been established, we can move forward
    /// </summary>
    private void OnConnectedListener(bool connected)
    {
        // The timeout is stopped on any connection event, so a later timeout cannot show the error
        // over a state this listener has already set.
        if(m_coroutine_connection_time_out != null)
        {
            StopCoroutine(m_coroutine_connection_time_out);
        }

        if(connected)
        {
            // The visible failure panel marks an earlier failed load, which has to be restarted
            // before progress can resume.
            if(m_display_load_failed.activeSelf)
            {
                Main.reload_server_data();
            }
            show_progress();
        }
        else 
        {
            show_error();
        }
    }

    /// <summary>
    /// Called when login begins. This gets called after each server data has loaded.
    /// </summary>
    private void on_player_login_begin_listener()
    {
        show_progress();
    }

    /// <summary>
    /// Called when login finishes. This gets called after each server data has loaded.
    /// Since login can require having loaded 1-many server datas, we don't want to dismiss ourselves
    /// until all are loaded.
    /// </summary>
    private void on_player_login_listener(bool success)
    {
        // Only failure is handled here; success waits for the server data load and preloading to
        // dismiss the screen.
        if (success == false)
        {
            show_error();
        }
        // else wait til we dismiss ourselves from the server data load
    }

    /// <summary>
    /// Called when the server data load begins. This gets called after each server data has loaded.
    /// </summary>
    private void on_server_data_load_begin_listener()
    {
        show_progress();
    }

    /// <summary>
    /// Called when the server data load finishes. This gets called after each server data has loaded.
    /// </summary>
    private void on_server_data_loaded_listener(bool success)
    {
        if (success)
        {
            StartCoroutine(preload_screens_and_dismiss_coroutine());
        }
        else
        {
            show_error();
        }
    }

    /// <summary>
    /// Helper to setup all of the screens so when they activate we don't hit the instantiation and
    /// awake code load TOTALLY EVERY TIME.
    /// </summary>
    private IEnumerator preload_screens_and_dismiss_coroutine()
    {
        // The counter restarts at zero on every successful server load, so LoadProgress never
        // counts a screen twice when a retry brings a second successful load.
        s_screen_preload_progress = 0;
        for (int i = 0; i < s_screen_preload_lambdas.Length; i++)
        {
            // Each lambda fetches the screen from ScreenManager and immediately deactivates it,
            // one screen per frame, so the expensive deep SetActive(false) is spread out instead
            // of stalling a single frame.
            NGUITools.SetActive(s_screen_preload_lambdas[i](), false);
            ++s_screen_preload_progress;
            yield return null;
        }
        // Dismissal waits until every preload step has run, so LoadProgress reaches LoadTotal
        // before the screen closes.
        dismiss();
    }
    #endregion // #region Callbacks

    /// <summary>
    /// The array is static but rebuilt on each Awake, and must exist before LoadTotal or preloading
    /// is used.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // make sure we preload thier scene stuff but don't set them active so we'll not get any ticks updates.
        s_screen_preload_lambdas = new System.Func<ScreenBase>[]
        {
            () => { return MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattleIntro>(); },
            () => { return MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattle>(); },
            () => { return MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenBattleOutro>(); },
            () => { return MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenCardUpgrading>(); },
        };
    }

    private void Update()
    {
        // Skipped while the bar is busy, so a running animation is not interrupted; the value is
        // pushed again on a later frame once it settles.
        if (!m_progress_bar.IsBusy && m_progress_bar.ValueCurrent != LoadProgress)
        {
            m_progress_bar.set_value(LoadProgress);
        }
    }
}
