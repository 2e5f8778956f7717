/*
 * A toggle with three states: true, false and null for undetermined. Clicking flips it, with null
 * going to true, and fires the change delegates while Current points at the clicked toggle. set
 * shows one of the two sprites for true or false; for null it hides both and plays the tween in
 * reverse.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIToggleTriState : UIWidgetContainer
{
    [SerializeField] private UIWidget m_sprite_active;
    [SerializeField] private UIWidget m_sprite_inactive;
    [SerializeField] private UITweener m_tween;

    public static UIToggleTriState Current { get; private set; }
    public List<EventDelegate> OnChangeEvents { get { return m_on_change_events; } }
    public bool? State { get { return m_is_active; } set { set(value); } }
    public bool IsColliderEnabled
    {
        get
        {
            Collider collider_3d = GetComponent<Collider>();
            if (collider_3d != null)
            {
                return collider_3d.enabled;
            }

            Collider2D collider_2d = GetComponent<Collider2D>();
            return collider_2d != null && collider_2d.enabled;
        }
    }

    #region Private properties
    bool? m_is_active;
    #endregion

    #region UI Components
    [SerializeField] List<EventDelegate> m_on_change_events = new List<EventDelegate>();
    #endregion

    #region Callbacks
    private void OnClick()
    {
        // Clicks are ignored when the component or its collider is disabled, and for touch ID -2.
        if (!enabled || !IsColliderEnabled || UICamera.currentTouchID == -2)
        {
            return;
        }

        // Null and false both become true; only true becomes false.
        State = m_is_active != true;

        // Current stays set while the delegates run, so a toggle clicked from inside a handler
        // changes state but fires no delegates of its own.
        if (Current == null)
        {
            Current = this;
            if (EventDelegate.IsValid(m_on_change_events))
            {
                EventDelegate.Execute(m_on_change_events);
            }
            Current = null;
        }
    }
    #endregion

    #region Public methods
    public void set(bool? state)
    {
        // A repeated non-null state returns early, while null is always reapplied; a switch from
        // null first snaps the tween forward.
        if (m_is_active != null && m_is_active == state && state != null)
        {
            return;
        }

        bool? was_active = m_is_active;
        m_is_active = state;
        if (state != null)
        {
            if (was_active == null)
            {
                UIHelper.play_tween(m_tween, forward: true, animate: false);
            }

            NGUITools.SetActive(m_sprite_active, m_is_active.Value);
            NGUITools.SetActive(m_sprite_inactive, !m_is_active.Value);
        }
        else
        {
            NGUITools.SetActive(m_sprite_active, false);
            NGUITools.SetActive(m_sprite_inactive, false);
            UIHelper.play_tween(m_tween, forward: false, animate: false);
        }
    }

    #endregion
}
