/*
 * Drives the game's UI without a player for automated runs. Once started, it listens for popup,
 * screen and tutorial show events and starts a delayed coroutine for each one. That coroutine
 * waits until the UI accepts input and then dismisses it, or for a products popup, clicks its
 * first product widget. A polling loop runs until stop. stop removes the show handlers, and
 * deactivating the object ends every running coroutine, which is why the object sits inactive
 * between runs.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;

public class GameplayAutomation : MonoBehaviourSingleton<GameplayAutomation>
{
    /// <summary>
    /// Guards start against adding the handlers twice and keeps resolve_coroutine looping; only
    /// stop clears it.
    /// </summary>
    public                  bool                    Active                              { get; private set; }

    /// <summary>
    /// When false, every dismiss coroutine ends at once without waiting or acting; Awake sets it to
    /// true.
    /// </summary>
    public                  bool                    DismissUI                           { get; set; }

    public                  AutomationStrategy      Strategy                            { get; set; }

    /// <summary>
    /// Length of the countdown that resolve_coroutine restarts whenever no popup or tutorial is
    /// active; with a value of 1.0 and the 0.2 poll, a check happens about every fifth poll.
    /// </summary>
    [SerializeField]        float                   m_delay_heartbeat;

    [SerializeField]        
    [Range(0.1f, 10.0f)]    float                   m_delay_popup_dismiss;

    [SerializeField]
    [Range(0.1f, 10.0f)]    float                   m_delay_screen_dismiss;

    [SerializeField] 
    [Range(0.1f, 10.0f)]    float                   m_delay_tutorial_dismiss;


    /// <summary>
    /// Seconds between polls, used both in the heartbeat loop and while a screen waits for popups
    /// to close.
    /// </summary>
    const float POLL_RATE = 0.2f;
    const int MAX_PURCHASE_ITERATIONS = 100;

    //--------------------------------------------------------------------------
    // public functions

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void start()
    {
        // Because of the Conditional attributes, the compiler removes calls to this method unless
        // DEBUG or UNITY_EDITOR is defined where it is called. Returning early while active keeps
        // the static event handlers from being added twice.
        if (true == Active)
        {
            return;
        }

        Active = true;

        // The object must be active before StartCoroutine, because Unity will not start coroutines
        // on an inactive GameObject.
        gameObject.SetActive(true);
        
        PopupBase.on_popup_show_event       += on_popup_show_listener;
        ScreenBase.on_screen_show_event     += on_screen_show_listener;
        TutorialBase.on_tutorial_show_event += on_tutorial_show_listener;
        SessionManager.OnApplicationQuitEvent += on_application_quit_listener;
        
        StartCoroutine(resolve_coroutine());
    }

    [Conditional("DEBUG")]
    [Conditional("UNITY_EDITOR")]
    public void stop()
    {
        Active = false;

        // Deactivating the GameObject also stops resolve_coroutine and any pending dismiss
        // coroutines.
        gameObject.SetActive(false);

        PopupBase.on_popup_show_event       -= on_popup_show_listener;
        ScreenBase.on_screen_show_event     -= on_screen_show_listener;
        TutorialBase.on_tutorial_show_event -= on_tutorial_show_listener;
        SessionManager.OnApplicationQuitEvent -= on_application_quit_listener;
    }

    //--------------------------------------------------------------------------
    // private functions

    void on_application_quit_listener()
    {
    }

    void on_popup_show_listener(PopupBase popup)
    {
        StartCoroutine(ui_dismiss_coroutine(popup, m_delay_popup_dismiss));
    }

    void on_screen_show_listener(ScreenBase screen)
    {
        StartCoroutine(ui_dismiss_coroutine(screen, m_delay_screen_dismiss));
    }

    void on_tutorial_show_listener(TutorialBase tutorial)
    {
        StartCoroutine(ui_dismiss_coroutine(tutorial, m_delay_tutorial_dismiss));
        StartCoroutine(ui_dismiss_coroutine(null, m_delay_tutorial_dismiss + m_delay_screen_dismiss));
    }

    /// <summary>
    /// Waits the given delay and then waits until the UI accepts input. A products popup gets a
    /// purchase click on its first product widget. A screen waits until no popup is active, and the
    /// home screen is never dismissed. Anything else is dismissed.
    /// </summary>
    IEnumerator ui_dismiss_coroutine(UIBase ui, float delay)
    {

        if (null == ui || false == DismissUI)
        {
            yield break;
        }

        yield return new WaitForSeconds(delay);

        while (ui.InputDisabled)
        {
            yield return null;
        }

        // A products popup with no product widget falls through and is dismissed like any other
        // UI.
        if (ui is PopupProducts)
        {
            var widget = ui.GetComponentInChildren<WidgetProductBase>();

            if (null != widget)
            {
                widget.on_purchase_click();
                yield break;
            }
        }
        else if (ui is ScreenBase)
        {
            while (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active())
            {
                yield return new WaitForSeconds(POLL_RATE);
            }

            if (ui is ScreenHome)
            {
                yield break;
            }
        }

        ui.dismiss();
    }

    IEnumerator resolve_coroutine()
    {
        // Yielding on the nested coroutine makes the polling loop start only after the UI that was
        // on top at start has been handled.
        yield return StartCoroutine(ui_dismiss_coroutine(MonoBehaviourSingleton<UIManager>.Instance.debug_get_top_ui(), m_delay_screen_dismiss));

        float heartbeat_time_remaining = 0.0f;

        while (true == Active)
        {
            yield return new WaitForSeconds(POLL_RATE);

            heartbeat_time_remaining -= POLL_RATE;

            if (0 < heartbeat_time_remaining)
            {
                continue;
            }

            // While any popup or tutorial is showing, the countdown stays expired, so this check
            // repeats on every poll until both managers report none.
            if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active() || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
            {
                continue;
            }

            heartbeat_time_remaining = m_delay_heartbeat;
        }
    }

    //--------------------------------------------------------------------------
    // others
    
    void on_android_back_button_listener()
    {
    }

    void on_application_pause_listener(bool new_session)
    {
    }

    //--------------------------------------------------------------------------
    // MonoBehaviourSingleton

    void Awake()
    {
        // Registers the instance, enables dismissing by default and hides the object, so nothing
        // runs until start. The back-button and pause handlers added here stay subscribed across
        // start and stop.
        MonoBehaviourSingleton<GameplayAutomation>.Instance = this;

        DismissUI = true;

        gameObject.SetActive(false);
        
        InputHandler.on_android_back_button_event               += on_android_back_button_listener;
        SessionManager.OnApplicationPauseEvent                  += on_application_pause_listener;
    }
}
