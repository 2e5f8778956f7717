/*
 * Popup that schedules its own dismissal m_dismiss_delay after each show starts.
 */
using UnityEngine;
public class PopupTimed : PopupBase
{
    [SerializeField] private float m_dismiss_delay;

    protected override void on_show_start()
    {
        base.on_show_start();

        GameHelper.wait_to_call(this, dismiss, m_dismiss_delay, false);
    }
}
