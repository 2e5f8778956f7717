/*
 * Schedules toasts in two independent slots, left and right, each with one active toast, a pending
 * queue and a cooldown time. Awake registers each child ToastBase by its concrete type, and once
 * shown a coroutine polls fixed priority-sorted lists and passes them to request_toast.
 * request_toast shows a toast, queues it, or queues it and dismisses the active one. When a
 * toast's dismiss tweens finish, the listener frees its slot, restarts the cooldown and dequeues.
 * Popups dismiss and requeue toasts marked DismissByPopup, and closing a popup dequeues again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class Toaster : UIBase
{
    #region Constants
    private const float POLL_RATE = 2.0f;
    private const float DEBUG_TOAST_POLL_RATE = 4.0f;
    public const int NUM_TOAST_LEFT = 3;
    public const int NUM_TOAST_RIGHT = 10;
    private const string SAVE_KEY_DEBUG_TOAST = "Toaster::DebugToast";
    #endregion

    #region Enums
    public enum Side
    {
        Invalid = -1,
        Left = 0,
        Right = 1,
    }
    #endregion

    #region Inspector
    [SerializeField] private ToastMessage m_toast_message;
    [SerializeField] private TweenAlpha m_tween_alpha_background;
    [SerializeField] private UISprite m_faded_background;
    #endregion

    #region Properties
    private Dictionary<Type, ToastBase> m_toasts = new Dictionary<Type, ToastBase>();
    private List<ToastBase> m_toast_queue_lhs = new List<ToastBase>(NUM_TOAST_LEFT);
    private List<ToastBase> m_toast_queue_rhs = new List<ToastBase>(NUM_TOAST_LEFT);
    private ToastBase m_toast_active_lhs;
    private ToastBase m_toast_active_rhs;
    /// <summary>
    /// Earliest Main.CurrentTime at which a toast that does not ignore cooldown may show on that
    /// side. It is set when a toast shows and again when its dismissal finishes. Example: with a
    /// cooldown of 30, a toast dismissed at 100 blocks that side until 130.
    /// </summary>
    private double m_cooldown_lhs;
    private double m_cooldown_rhs;
    private List<string> m_debug_messages = new List<string>(20);

    /// <summary>
    /// Number of faded_background_on calls not yet matched by faded_background_off.
    /// </summary>
    private int m_faded_background_requests;

    public bool IsDebugToastEnabled
    {
        get { return SaveSystem.get_bool(SAVE_KEY_DEBUG_TOAST); }
        set { SaveSystem.set_bool(SAVE_KEY_DEBUG_TOAST, value); }
    }
    
    public ToastMessage ToastMessage
    {
        get { return m_toast_message; }
    }
    #endregion

    #region Public
    public bool is_active<T>() where T : ToastBase
    {
        T toast = get<T>();
        return (toast != null) && ((toast == m_toast_active_lhs) || (toast == m_toast_active_rhs)) && !toast.IsTweening && toast.is_relevant();
    }

    public T get<T>() where T : ToastBase
    {
        ToastBase toast = null;
        // Lookup is by exact registered type, so asking for a base type does not find a derived
        // toast, and an unregistered type gives null.
        m_toasts.TryGetValue(typeof(T), out toast);
        return toast as T;
    }

    public void faded_background_on()
    {
        m_faded_background_requests++;
        // Only the first request activates the background and fades it in. Example: on, on, off
        // keeps it visible, and the second off starts the fade out.
        if (m_faded_background_requests == 1)
        {
            NGUITools.SetActive(m_faded_background, true);
            m_tween_alpha_background.ResetToBeginning();
            m_tween_alpha_background.PlayForward();
        }
    }

    public void faded_background_off()
    {
        // Unmatched releases are ignored, so the count never drops below zero.
        if (m_faded_background_requests == 0)
            return;

        m_faded_background_requests--;
        if (m_faded_background_requests == 0)
        {
            m_tween_alpha_background.PlayReverse();
            GameHelper.wait_to_call(this, () =>
            {
                NGUITools.SetActive(m_faded_background, false);
            }, m_tween_alpha_background.duration);
        }
    }
    #endregion

    #region Private
    protected override void on_show_start()
    {
        base.on_show_start();

        if (Debug.isDebugBuild)
            StartCoroutine(debug_toast_coroutine());

        StartCoroutine(request_toast_coroutine());
    }

    protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
    {
        // Accepts the request only when it comes from a UIManager.
        return (requester is UIManager);
    }

    protected override void add_listeners()
    {
        base.add_listeners();

        AchievementGroup.on_achievement_tier_complete_event += on_achievement_complete_listener;
        PopupBase.on_popup_show_event += on_popup_show_listener;
        PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
        ToastBase.on_dismiss_tweens_finished_event += on_dismiss_tweens_finished_listener;

        // The network listener is added only in debug builds, matching its removal below.
        if (Debug.isDebugBuild)
            NetworkStateManager.OnConnectedEvent += on_network_connected_listener;
    }

    protected override void remove_listeners()
    {
        base.remove_listeners();

        AchievementGroup.on_achievement_tier_complete_event -= on_achievement_complete_listener;
        PopupBase.on_popup_show_event -= on_popup_show_listener;
        PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
        ToastBase.on_dismiss_tweens_finished_event -= on_dismiss_tweens_finished_listener;

        if (Debug.isDebugBuild)
            NetworkStateManager.OnConnectedEvent -= on_network_connected_listener;
    }

    private void enqueue_toast(ToastBase toast)
    {
        // Any Side other than Left, including Invalid, goes to the right queue.
        List<ToastBase> toast_queue = (toast.Side == Side.Left) ? m_toast_queue_lhs : m_toast_queue_rhs;
        toast_queue.add_unique(toast);
    }

    private bool dequeue_toast(Side side)
    {
        List<ToastBase> toast_queue = (side == Side.Left) ? m_toast_queue_lhs : m_toast_queue_rhs;

        // remove toast that are no longer relevant
        toast_queue.RemoveAll(x => !x.is_relevant());

        if (toast_queue.Count == 0)
            return false;

        // sort the queue by priority
        toast_queue.Sort((x, y) => y.Priority.CompareTo(x.Priority));
        // The popped toast goes back through request_toast, which shows it or, if it still cannot
        // show, queues it again.
        return request_toast(toast_queue.pop());
    }

    private bool can_show_toast(ToastBase toast)
    {
        if (toast == null)
            return false;

        ToastBase active_toast = (toast.Side == Side.Left) ? m_toast_active_lhs : m_toast_active_rhs;
        // An active toast of equal or higher priority on the same side blocks the request, so
        // displacing it needs a strictly higher priority.
        if ((active_toast != null) && (active_toast.Priority >= toast.Priority))
            return false;

        double cooldown = (toast.Side == Side.Left) ? m_cooldown_lhs : m_cooldown_rhs;
        // Toasts with IgnoreCooldown skip this check and can show right after another toast.
        if (!toast.IgnoreCooldown && (Main.CurrentTime < cooldown))
            return false;

        // Nothing shows while PopupManager or TutorialManager reports something active.
        if (MonoBehaviourSingleton<PopupManager>.Instance.is_any_active(false) ||
            MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
            return false;

        return toast.is_relevant();
    }

    private bool request_toast<T>() where T : ToastBase
    {
        return request_toast(get<T>() as ToastBase);
    }

    private bool request_toast(ToastBase toast)
    {
        ToastBase active_toast = (toast.Side == Side.Left) ? m_toast_active_lhs : m_toast_active_rhs;
        // Requesting the toast that already holds the slot counts as success, which makes the
        // polling loop stop scanning lower-priority toasts on that side.
        if (toast == active_toast)
            return true;

        // A toast that cannot show now waits in the queue until a slot frees or a popup closes.
        if (!can_show_toast(toast))
        {
            enqueue_toast(toast);
            return false;
        }

        List<ToastBase> toast_queue = (toast.Side == Side.Left) ? m_toast_queue_lhs : m_toast_queue_rhs;

        // is there a lesser priority toast active?
        if (active_toast != null)
        {
            // if the current toast no longer needs to be displayed, or has a lower priority, then dismiss it
            if ((active_toast.Priority < toast.Priority) || !active_toast.is_relevant())
            {
                // can_show_toast already rejected an active toast of equal or higher priority, so
                // any active toast reaching here has lower priority. The new toast is queued and
                // the active one dismissed, and the dismiss listener dequeues later.
                enqueue_toast(toast);
                active_toast.dismiss();
                return false;
            }
        }

        // the requested toast is already in the queue (but wasn't able to be displayed at the time)
        if (toast_queue.Contains(toast))
        {
            // Going through the queue purges irrelevant entries and re-sorts, so the toast popped
            // may differ from the one requested.
            return dequeue_toast(toast.Side);
        }

        // there isn't a toast active, display the requested toast
        else
        {
            if (toast.Side == Side.Left)
            {
                m_toast_active_lhs = toast;
                m_toast_active_lhs.show();
                m_cooldown_lhs = Main.CurrentTime + ABVariables.TOAST_GLOBAL_COOLDOWN.Value;
            }
            else
            {
                m_toast_active_rhs = toast;
                m_toast_active_rhs.show();
                m_cooldown_rhs = Main.CurrentTime + ABVariables.TOAST_GLOBAL_COOLDOWN.Value;
            }
        }
        return true;
    }

    private void on_ui_show()
    {
        // Toasts marked DismissByPopup are queued before dismissal so they can return once the
        // popup closes.
        if ((m_toast_active_lhs != null) && m_toast_active_lhs.DismissByPopup)
        {
            enqueue_toast(m_toast_active_lhs);
            m_toast_active_lhs.dismiss();
        }

        if ((m_toast_active_rhs != null) && m_toast_active_rhs.DismissByPopup)
        {
            enqueue_toast(m_toast_active_rhs);
            m_toast_active_rhs.dismiss();
        }
    }

    private void on_ui_dismiss()
    {
        if (!IsShowing)
            return;

        // we have to delay a bit to let the GameObjects turn back on
        if (m_toast_active_lhs == null)
        {
            GameHelper.wait_to_call(this, () =>
            {
                dequeue_toast(Side.Left);
            });
        }

        // we have to delay a bit to let the GameObjects turn back on
        if (m_toast_active_rhs == null)
        {
            GameHelper.wait_to_call(this, () =>
            {
                dequeue_toast(Side.Right);
            });
        }
    }

    private IEnumerator debug_toast_coroutine()
    {
        while (true)
        {
            yield return null;
            if (!IsShowing)
                continue;

            // Messages are shown oldest first, one at a time. Each shows for DEBUG_TOAST_POLL_RATE
            // seconds, and the loop pauses for the same time.
            if (m_debug_messages.Count > 0)
            {
                m_toast_message.request(m_debug_messages[0], DEBUG_TOAST_POLL_RATE);
                m_debug_messages.RemoveAt(0);
                yield return new WaitForSeconds(DEBUG_TOAST_POLL_RATE);
            }
        }
    }

    private IEnumerator request_toast_coroutine()
    {
        // Together with the wait at the top of the loop, the first requests come about four
        // seconds after showing.
        yield return new WaitForSeconds(POLL_RATE);

        ToastBase[] toast_left = new ToastBase[]
        {
            get<ToastCurrencyPremiumSubscriptionCollect>(),
            get<ToastInbox>(),
        };
        ToastBase[] toast_right = new ToastBase[]
        {
            get<ToastCurrencyPremiumSubscriptionOffer>(),
            get<ToastCrossPromo>(),
            get<ToastOfferWall>(),
            get<ToastProductCoupon>(),
            get<ToastShopOffer>(),
            get<ToastShopPackStatus>(),
            get<ToastStarterPack>(),
            get<ToastVIPStatus>(),
            get<ToastVIPVideo>(),
        };

        // Sorted once by descending Priority, so each poll tries higher-priority toasts first;
        // later changes to Priority do not reorder these arrays.
        Array.Sort(toast_left, (x, y) => y.Priority.CompareTo(x.Priority));
        Array.Sort(toast_right, (x, y) => y.Priority.CompareTo(x.Priority));

        int length_left = toast_left.Length;
        int length_right = toast_right.Length;

        while (true)
        {
            yield return new WaitForSeconds(POLL_RATE);
            for (int i = 0; i < length_left; ++i)
            {
                // The first toast that is shown or already active ends this side's scan and adds
                // an extra POLL_RATE pause before the next side is tried.
                if (request_toast(toast_left[i]))
                {
                    yield return new WaitForSeconds(POLL_RATE);
                    break;
                }
            }

            for (int i = 0; i < length_right; ++i)
            {
                if (request_toast(toast_right[i]))
                {
                    yield return new WaitForSeconds(POLL_RATE);
                    break;
                }
            }
        }
    }
    #endregion

    #region Listeners
    private void on_achievement_complete_listener(AchievementGroup achievement_group, int tier)
    {
        request_toast<ToastAchievement>();
    }

    private void on_network_connected_listener(bool is_connected)
    {
        if (IsDebugToastEnabled)
            m_toast_message.request((is_connected ? "Connected to Internet" : "Lost Internet Connection"), -1.0f);
    }

    private void on_dismiss_tweens_finished_listener(ToastBase toast)
    {
        // Clears whichever slot the finished toast held and restarts that side's cooldown from
        // now.
        if (toast == m_toast_active_lhs)
        {
            m_toast_active_lhs = null;
            m_cooldown_lhs = Main.CurrentTime + ABVariables.TOAST_GLOBAL_COOLDOWN.Value;
        }

        // Both slots are checked because the event fires for every toast. Afterwards, every side
        // left empty is dequeued, not only the one just freed.
        if (toast == m_toast_active_rhs)
        {
            m_toast_active_rhs = null;
            m_cooldown_rhs = Main.CurrentTime + ABVariables.TOAST_GLOBAL_COOLDOWN.Value;
        }

        // we have to delay a bit to let the GameObjects turn back on
        if (m_toast_active_lhs == null)
        {
            GameHelper.wait_to_call(this, () =>
            {
                dequeue_toast(Side.Left);
            });
        }

        // we have to delay a bit to let the GameObjects turn back on
        if (m_toast_active_rhs == null)
        {
            GameHelper.wait_to_call(this, () =>
            {
                dequeue_toast(Side.Right);
            });
        }
    }

    private void on_popup_show_listener(PopupBase popup)
    {
        on_ui_show();
    }

    private void on_popup_dismiss_listener(PopupBase popup)
    {
        on_ui_dismiss();
    }
    #endregion

    #region UIManager
    protected override void Awake()
    {
        base.Awake();

        // Inactive children are included, so disabled toasts are still registered. Each is set up
        // once here, and a second toast of the same type would replace the first in the
        // dictionary.
        ToastBase[] toasts = this.GetComponentsInChildren<ToastBase>(true);
        for (int i = 0, length = toasts.Length; i < length; ++i)
        {
            ToastBase toast = toasts[i];
            toast.setup();
            m_toasts[toast.GetType()] = toast;
        }
    }
    #endregion
}
