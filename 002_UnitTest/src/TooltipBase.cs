/*
 * Base for tooltips. show activates the tooltip, plays its tweens forward, moves it onto an
 * anchor's screen position and sets the label, optionally scheduling an automatic dismiss. dismiss
 * plays the tweens backward; when they end, it deactivates the object, raises the static dismiss
 * event and clears the anchor.
 */
using System;
using UnityEngine;

public abstract class TooltipBase : ResourceBase
{
    #region Events - static
    public static event Action<TooltipBase> on_tooltip_dismiss_event;
    #endregion

    #region Inspector
    [SerializeField] private UILabel m_label;
    #endregion

    #region Constants
    public const float DISMISS_DELAY = 6.0f;
    #endregion

    #region Cache
    private Transform m_transform;
    private UITweener[] m_tweens;
    #endregion

    #region Properties
    public TooltipAnchor Anchor { get; private set; }

    public bool IsShowing { get; private set; }

    public string Text
    {
        get { return m_label.text; }
    }
    #endregion

    #region Methods
    public void show(string text, TooltipAnchor anchor, float dismiss_delay = DISMISS_DELAY)
    {
        IsShowing = true;
        Anchor = anchor;

        NGUITools.SetActive(this, true);
        UIHelper.play_tweens(m_tweens, true, true);

        // update position
        Vector3 screen_position = anchor.ScreenPosition;
        // The tooltip keeps its own z and takes only x and y from the anchor.
        screen_position.z = m_transform.position.z;
        m_transform.position = screen_position;

        // update label
        if (m_label != null)
            m_label.text = text;

        // dismiss
        if (dismiss_delay > 0)
        {
            // A delay of zero or less leaves the tooltip up until dismiss is called.
            GameHelper.wait_to_call(this, () => 
            {
                dismiss();
            }, dismiss_delay);
        }
    }

    public void dismiss()
    {
        IsShowing = false;

        var dismiss_tween = UIHelper.play_tweens(m_tweens, false, false);
        if (dismiss_tween != null)
        {
            // Completion waits for the returned tween's delay plus duration, and with no tween
            // returned it completes at once.
            GameHelper.wait_to_call(this, () =>
            {
                on_dismiss_complete();
            }, dismiss_tween.delay + dismiss_tween.duration);
        }
        else
        {
            on_dismiss_complete();
        }        
    }

    private void on_dismiss_complete()
    {
        NGUITools.SetActive(this, false);

        if (on_tooltip_dismiss_event != null)
            on_tooltip_dismiss_event(this);

        Anchor = null;
    }
    #endregion

    #region MonoBehaviour
    private void Awake()
    {
        m_transform = transform;
        // Collects only tweeners on objects that are active at Awake time.
        m_tweens = GetComponentsInChildren<UITweener>();
    }
    #endregion
}
