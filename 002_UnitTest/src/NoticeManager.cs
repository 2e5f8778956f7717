/*
 * Tracks which UI notice badges are on, keeping one bool per NoticeType in m_notices and raising
 * on_notice_active_event only when a value flips. Two sources refresh that state. Listeners wired
 * in setup (achievements, card inventory, VIP, screen and tutorial events) call the matching
 * update method or the full update_notices pass. A polling coroutine revisits the timer-driven
 * notices with steps one second apart. Awake assigns the singleton, setup starts listening and
 * polling, and update_notices does nothing until Main.IsServerDataLoaded is true. The last-notice
 * timestamps are read and written through SaveSystem rather than kept in fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class NoticeManager : MonoBehaviourSingleton<NoticeManager>
{
    /// <summary>
    /// Delay between polling steps; the loop waits five times per cycle, so one full cycle takes 5
    /// seconds, or 4 while the offer wall is suppressed.
    /// </summary>
    private const float POLL_RATE = 1f; // in seconds
    private const string SAVE_KEY_SHOP_CARDS_NOTICE_TIME = "NoticeManager::ShopCardsNoticeTime";
    private const string SAVE_KEY_SALE_NOTICE_TIME = "NoticeManager::SaleNoticeTime";
    private const string SAVE_KEY_OFFER_WALL_NOTICE_TIME = "NoticeManager::OfferWallNoticeTime";

    public static event Action<NoticeType, bool> on_notice_active_event;

    private bool m_is_offer_wall_suppressed = false;
    private bool m_is_vip_suppressed = false;
    /// <summary>
    /// A type with no entry counts as inactive, and set_notice_active never adds an entry just to
    /// store false, so only types that were switched on at some point appear here.
    /// </summary>
    private Dictionary<NoticeType, bool> m_notices = new Dictionary<NoticeType, bool>(8);

    private UnityEngine.Coroutine m_update_card_collection_notice_coroutine;
    
    /// <summary>
    /// Timestamps share the units of Main.CurrentTime; each get and set goes straight to SaveSystem
    /// on every access.
    /// </summary>
    public double LastOfferWallTime
    {
        get { return SaveSystem.get_double(SAVE_KEY_OFFER_WALL_NOTICE_TIME); }
        set { SaveSystem.set_double(SAVE_KEY_OFFER_WALL_NOTICE_TIME, value); }
    }

    public double LastSaleNoticeTime
    {
        get { return SaveSystem.get_double(SAVE_KEY_SALE_NOTICE_TIME); }
        set { SaveSystem.set_double(SAVE_KEY_SALE_NOTICE_TIME, value); }
    }

    public double LastShopCardsNoticeTime
    {
        get { return SaveSystem.get_double(SAVE_KEY_SHOP_CARDS_NOTICE_TIME); }
        set { SaveSystem.set_double(SAVE_KEY_SHOP_CARDS_NOTICE_TIME, value); }
    }

    /// <summary>
    /// Current time minus the stored timestamp, narrowed to float; e.g. CurrentTime 5000 and a
    /// stored 3800 gives 1200.
    /// </summary>
    public float SecondsSinceLastOfferWallNotice
    {
        get { return (float)(Main.CurrentTime - LastOfferWallTime); }
    }

    public float SecondsSinceLastSaleNotice
    {
        get { return (float)(Main.CurrentTime - LastSaleNoticeTime); }
    }

    public bool IsOfferWallSuppressed
    {
        get { return m_is_offer_wall_suppressed; }
        set { m_is_offer_wall_suppressed = value; update_offer_wall_notice(); }
    }

    public bool IsVIPSuppressed
    {
        get { return m_is_vip_suppressed; }
        // Unlike IsOfferWallSuppressed, this setter re-evaluates the VIP notice only when the
        // value actually changes.
        set { if (value != m_is_vip_suppressed) { m_is_vip_suppressed = value; update_vip_notice(); } }
    }

    /// <summary>
    /// Subscribes, evaluates all notices once, then starts the endless poll; a second call would
    /// subscribe and poll a second time, since += adds the handlers again.
    /// </summary>
    public void setup()
    {
        add_listeners();
        update_notices();

        StartCoroutine(poll_notice_coroutine());
    }

    /// <summary>
    /// Returns on the first active type; a null or empty array gives false.
    /// </summary>
    public bool is_any_notice_active(NoticeType[] notice_types)
    {
        if (notice_types == null)
        {
            return false;
        }

        for (int i = 0, count = notice_types.Length; i < count; ++i)
        {
            if (is_notice_active(notice_types[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Sums counts rather than flags. CardCollection adds every inventory entry that can buy an
    /// upgrade and Achievements adds the unclaimed count, both read live instead of from m_notices,
    /// while any other type adds 1 if active. E.g. [CardCollection, ShopSale] with 3 upgradable
    /// cards and an active sale returns 4; a type listed twice is counted twice.
    /// </summary>
    public int num_notice_active(NoticeType[] notice_types)
    {
        if (notice_types == null)
        {
            return 0;
        }

        int num_notice = 0;
        for (int i = 0, count = notice_types.Length; i < count; ++i)
        {
            switch (notice_types[i])
            {
                case NoticeType.CardCollection:
                    num_notice += (Main.CardManager.Inventory.Where((x) => x.Value.CanPurchaseUpgrade).Count()); // NOTE - this is an IEnumerable, so count gets reset each valuation
                    break;
                case NoticeType.Achievements:
                    num_notice += (Main.AchievementManager.NumUnclaimedAchievements);
                    break;
                default:
                    if (is_notice_active(notice_types[i]))
                    {
                        ++num_notice;
                    }
                    break;
            }
        }

        return num_notice;
    }

    /// <summary>
    /// Invalid is always inactive; any other type without an entry is inactive too.
    /// </summary>
    public bool is_notice_active(NoticeType notice_type)
    {
        if (notice_type == NoticeType.Invalid)
        {
            return false;
        }

        bool active = false;
        return m_notices.TryGetValue(notice_type, out active) && active;
    }

    private void add_listeners()
    {
        Main.AchievementManager.on_num_unclaimed_achievements_updated_event += on_num_unclaimed_achievements_updated_listener;
        AchievementGroup.on_achievement_tier_complete_event += on_achievement_tier_complete_listener;
        CardInventory.on_inventory_updated_event += on_inventory_updated_listener;
        PlayerResource.on_vip_changed_event += on_vip_changed_listener;
        ScreenBase.on_screen_dismiss_event += on_screen_dismiss_listener;
        ScreenBase.on_screen_show_event += on_screen_show_listener;
        TutorialBase.on_tutorial_show_event += on_tutorial_show_listener;
    }

    /// <summary>
    /// Full re-evaluation run from setup and on every screen show, screen dismiss and tutorial
    /// show; before server data loads it returns early and earlier states stay as they were.
    /// </summary>
    private void update_notices()
    {
        if (!Main.IsServerDataLoaded)
        {
            return;
        }

        update_achievement_notice();
        update_card_collection_notice();
        update_offer_wall_notice();
        update_offer_wall_rewards_notice();
        update_sale_notice();
        update_shop_card_notice();
        update_social_notice();
        update_vip_notice();
    }

    private void update_achievement_notice()
    {
        // Forced off while the achievements screen is locked, even with unclaimed achievements.
        set_notice_active(NoticeType.Achievements, !ScreenAchievements.IsLocked && Main.AchievementManager.NumUnclaimedAchievements > 0);
    }

    private void update_card_collection_notice()
    {
        // Until the card manager is set up, the previous card-collection state is kept rather than
        // cleared.
        if (Main.CardManager.IsSetup)
        {
            set_notice_active(NoticeType.CardCollection, Main.CardManager.Inventory.Any((x) => x.Value.CanPurchaseUpgrade));
        }
    }

    private void update_shop_card_notice()
    {
        // On when the saved notice time is older than the shop's last card reset, meaning a reset
        // happened after the timestamp was last stored.
        bool active = LastShopCardsNoticeTime < ProductManager.Instance.LastCardsResetTime;
        set_notice_active(NoticeType.ShopCards, active);
    }

    private void update_social_notice()
    {
    }

    private void update_offer_wall_notice()
    {
    }

    private void update_offer_wall_rewards_notice()
    {
    }

    private void update_sale_notice()
    {
        bool active = false;
        if (ABVariables.MENU_SALE_ENABLED.Value)
        {
            // The timestamp is refreshed only when the cooldown has elapsed, so the notice turns
            // on once per cooldown.
            active = SecondsSinceLastSaleNotice >= ABVariables.MENU_SALE_COOLDOWN.Value;
            if (active)
            {
                // Example with a cooldown of 3600: stored 0 and now 4000 turns the notice on and
                // stores 4000; a call at 4010 finds 10 < 3600 and turns it off again, so it stays
                // on only until the next update.
                LastSaleNoticeTime = Main.CurrentTime;
            }
        }

        set_notice_active(NoticeType.ShopSale, active);
    }

    private void update_vip_notice()
    {
        bool active = false;
        if (!IsVIPSuppressed && VIPManager.Instance.Level > 0)
        {
            // 4.0 * 3600 is 14400 seconds, four hours: the notice shows when remaining VIP time is
            // at most four hours or IsNewLevel is set, and only for a level above 0 while not
            // suppressed.
            active = VIPManager.Instance.SecondsRemaining <= 4.0 * 3600 || VIPManager.Instance.IsNewLevel;
        }

        set_notice_active(NoticeType.VIP, active);
    }

    /// <summary>
    /// Stores and raises the event only on a real change, so listeners never receive a repeated
    /// state; Invalid is ignored.
    /// </summary>
    private void set_notice_active(NoticeType notice_type, bool active)
    {
        if (notice_type == NoticeType.Invalid || is_notice_active(notice_type) == active)
        {
            return;
        }

        m_notices[notice_type] = active;

        if (on_notice_active_event != null)
        {
            on_notice_active_event(notice_type, active);
        }
    }

    /// <summary>
    /// The first update runs two seconds after setup, because the initial wait is followed by the
    /// loop's own wait; the shop-card notice is then refreshed every 4 or 5 seconds.
    /// </summary>
    private IEnumerator poll_notice_coroutine()
    {
        // Wait initially a bit
        yield return new UnityEngine.WaitForSeconds(POLL_RATE);

        while (true)
        {
            yield return new UnityEngine.WaitForSeconds(POLL_RATE);

            if (!IsOfferWallSuppressed)
            {
                update_offer_wall_notice();
                yield return new UnityEngine.WaitForSeconds(POLL_RATE);
            }

            update_social_notice();
            yield return new UnityEngine.WaitForSeconds(POLL_RATE);
            update_offer_wall_rewards_notice();
            yield return new UnityEngine.WaitForSeconds(POLL_RATE);
            update_shop_card_notice();
            yield return new UnityEngine.WaitForSeconds(POLL_RATE);
        }
    }

    private void on_inventory_updated_listener(CardInventory inventory)
    {
        // This event is fired many times consecutively on login. Start a coroutine to batch all these events
        // together (as it is possible the Inventory will be in a corrupted state while it is updated)
        if (m_update_card_collection_notice_coroutine == null)
        {
            // Holding the handle marks a batch as pending, so further events before it runs hit
            // the null check and start nothing.
            m_update_card_collection_notice_coroutine = StartCoroutine(update_card_collection_notice_coroutine());
        }
    }

    private IEnumerator update_card_collection_notice_coroutine()
    {
        // We are only interested in the last event in the sequence
        yield return null;

        update_card_collection_notice();
        // Clearing the handle after the update lets the next inventory event start a new batch.
        m_update_card_collection_notice_coroutine = null;
    }

    private void on_num_unclaimed_achievements_updated_listener()
    {
        update_achievement_notice();
    }

    private void on_achievement_tier_complete_listener(AchievementGroup achievement_group, int tier)
    {
        update_achievement_notice();
    }

    private void on_vip_changed_listener(int amount, int delta, PlayerResourceSource source)
    {
        // If the flag was already false the setter does nothing, so the explicit update below
        // still re-evaluates; if it was true the notice is evaluated twice, and set_notice_active
        // ignores the unchanged second result.
        IsVIPSuppressed = false;
        update_vip_notice();
    }

    private void on_screen_dismiss_listener(ScreenBase screen)
    {
        update_notices();
    }

    private void on_screen_show_listener(ScreenBase screen)
    {
        update_notices();
    }
    
    private void on_tutorial_show_listener(TutorialBase tutorial)
    {
        update_notices();
    }

    private void Awake()
    {
        MonoBehaviourSingleton<NoticeManager>.Instance = this;
    }
}
