/*
 * Base for popups. On show it runs the registered show callback and turns on a faded background of
 * the configured type; on dismiss it stops particles and turns that background off. Once either
 * transition completes it raises a static event. It also gives subclasses a purchase confirmation
 * flow and optional dismissal when a press is released outside the popup.
 */
using System;
using UnityEngine;

public abstract class PopupBase : UIBase
{
    [SerializeField] protected bool m_dismiss_if_clicked_outside = false;
    [SerializeField] protected FadedBackgroundType m_faded_background_type = FadedBackgroundType._2D;

    private Transform m_transform;
    public FadedBackgroundType FadedBackgroundType
    {
        get { return m_faded_background_type; }
    }

    private static Action<PopupBase> on_show_start_callback = null;
    public static event Action<PopupBase> on_popup_show_event;
    public static event Action<PopupBase> on_popup_dismiss_event;

    /// <summary>
    /// Replaces rather than adds, so only the last callback is kept; it must be set before any
    /// popup shows, because on_show_start invokes it directly.
    /// </summary>
    public static void register_on_show(Action<PopupBase> callback)
    {
        on_show_start_callback = callback;
    }

    protected override void add_listeners()
    {
        base.add_listeners();
        UICamera.onPress += on_ui_press_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();
        UICamera.onPress -= on_ui_press_listener;
    }

    protected override void on_show_start()
    {
        base.on_show_start();

        on_show_start_callback(this);

        MonoBehaviourSingleton<UIManager>.Instance.enable_faded_background(this, FadedBackgroundType);
    }

    protected override void on_dismiss_start()
    {
        base.on_dismiss_start();

        UIHelper.stop_particles(m_particle_systems, true);

        MonoBehaviourSingleton<UIManager>.Instance.disable_faded_background(this, FadedBackgroundType);
    }

    protected sealed override void on_show_complete()
    {
        if (on_popup_show_event != null)
        {
            on_popup_show_event(this);
        }
    }
    
    protected sealed override void on_dismiss_complete()
    {
        base.on_dismiss_complete();

        if (on_popup_dismiss_event != null)
        {
            on_popup_dismiss_event(this);
        }
    }

    protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
    {
        // Only PopupManager is accepted as a tombstone requester.
        return requester is PopupManager;
    }

    protected virtual void purchase()
    {
    }

    /// <summary>
    /// Dismisses this popup first, then opens the premium confirmation for premium-currency prices
    /// and the plain one for anything else; both call the overridable purchase on confirm.
    /// </summary>
    protected virtual void confirm_purchase(string product, PlayerResourceChangeData price, UIShowSource source)
    {
        dismiss();

        string confirm_purchase_text = Localization.Format("DESCRIPTION_CONFIRM_PURCHASE",
            product,
            StringDefinitions.build_string(price));
        if (price.PlayerResourceType == PlayerResourceType.CurrencyPremium)
        {
            MonoBehaviourSingleton<PopupManager>.Instance.@get<PopupConfirmationPremium>().show(
                Localization.Get("TITLE_PURCHASE"),
                confirm_purchase_text,
                new Action(purchase),
                source: source);
        }
        else
        {
            MonoBehaviourSingleton<PopupManager>.Instance.@get<PopupConfirmation>().show(
                Localization.Get("TITLE_PURCHASE"),
                confirm_purchase_text,
                new Action(purchase),
                source: source);
        }
    }

    protected virtual void on_ui_press_listener(GameObject game_object, bool is_pressed)
    {
        // Reacts only to releases, and only when m_dismiss_if_clicked_outside is set.
        if (!m_dismiss_if_clicked_outside || is_pressed)
        {
            return;
        }

        // IsChildOf is also true for the popup's own transform, so releasing on the popup or any
        // of its children keeps it open.
        if (!game_object.transform.IsChildOf(m_transform))
        {
            dismiss();
        }
    }
    
    protected override void Awake()
    {
        base.Awake();

        m_transform = transform;
    }
}
