/*
 * Toast that advertises currency premium packs with a countdown and opens the shop on click.
 * Relevance is gated by A/B values and player level, then follows one of two paths. Early in a
 * session it shows after a delay. Once the shop screen has been closed, it shows again only after
 * the pack expiry time recorded at that moment has passed. setup, the shop-dismiss listener and
 * the end of dismissal each refresh that expiry time from ProductManager.
 */
using UnityEngine;

public class ToastShopPackStatus : ToastBase
{
    #region Constants
    private const string SAVE_KEY_TIME_DISMISSED = "ToastShopPackStatus::TimeDismissed";
    #endregion

    #region Inspector
    [SerializeField] private UILabel m_label_timer;
    #endregion

    #region Properties
    private bool m_shop_viewed;
    private bool m_new_session;
    /// <summary>
    /// Expiry of the current packs in Main.CurrentTime terms. The huge start value keeps the
    /// shop-viewed path false until setup replaces it. Example: 3600 seconds remaining at time 1000
    /// gives 4600, so the path turns true only once time exceeds 4600.
    /// </summary>
    private double m_time_new_products = 1e+308;
    #endregion

    #region Public
    public override void on_click()
    {
        base.on_click();

        MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_TOAST_PACK_STATUS.Value, UIShowSource.ToastShopPackStatus);
    }

    public override bool is_relevant()
    {
        if (!ABVariables.SHOP_TOAST_PACK_STATUS_AVAILABLE.Value ||
            ABVariables.SHOP_TOAST_PACK_STATUS_REQUIRED_LEVEL.Value > Main.MetaGamePlayer.Level)
            return false;

        // A toast still counting down its on-screen time stays relevant, so it is not dropped
        // while visible even if pack availability below has changed.
        if (m_remaining_wait > 0.0f)
            return true;

        if (!MonoBehaviourSingleton<ProductManager>.Instance.IsCurrencyPremiumPackAvailable)
            return false;

        if (m_shop_viewed)
            return Main.CurrentTime > m_time_new_products;

        // True only before the first dismissal of this session, once session time reaches the
        // configured delay. on_dismiss_tweens_finished clears m_new_session, so afterwards the
        // toast can return only through the shop-viewed path.
        return m_new_session && (Main.SessionTimeSeconds >= ABVariables.SHOP_TOAST_PACK_STATUS_DELAY_TIME.Value);
    }

    public override void setup()
    {
        base.setup();

        m_new_session = true;
        m_shop_viewed = false;
        m_time_new_products = MonoBehaviourSingleton<ProductManager>.Instance.SecondsRemainingPacks + Main.CurrentTime;
    }
    #endregion

    #region Private
    public override void add_listeners()
    {
        base.add_listeners();

        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
    }

    protected override int fetch_priority()
    {
        return ABVariables.TOAST_PRIORITY_SHOP_PACK_STATUS.Value;
    }

    protected override void on_show_tweens_finished()
    {
        base.on_show_tweens_finished();

        m_remaining_wait = ABVariables.SHOP_TOAST_PACK_STATUS_TIME_ON.Value;
        StartCoroutine(waiting_coroutine());
    }

    protected override void on_dismiss_tweens_finished()
    {
        base.on_dismiss_tweens_finished();

        m_new_session = false;
        m_time_new_products = MonoBehaviourSingleton<ProductManager>.Instance.SecondsRemainingPacks + Main.CurrentTime;
    }

    protected override System.Collections.IEnumerator on_wait()
    {
        m_label_timer.text = StringDefinitions.build_timer(MonoBehaviourSingleton<ProductManager>.Instance.SecondsRemainingPacks, 2);
        yield break;
    }

    private void on_screen_dismiss_listener(ScreenBase screen)
    {
        if (!(screen is ScreenShop))
            return;

        m_shop_viewed = true;
        m_time_new_products = MonoBehaviourSingleton<ProductManager>.Instance.SecondsRemainingPacks + Main.CurrentTime;
    }

    private void OnEnable()
    {
        m_label_timer.text = StringDefinitions.build_timer(MonoBehaviourSingleton<ProductManager>.Instance.SecondsRemainingPacks, 2);
    }
    #endregion
}
