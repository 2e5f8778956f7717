/*
 * Shows a pooled label with a card's level and name, and keeps it above that card each frame. show
 * stores the card, activates the label, writes the text and plays the show tween. dismiss clears
 * the card so Update stops following it. It then either waits and dismisses again, or plays the
 * tween in reverse and returns to the pool once the tween ends. m_is_showing lets OnDisable send a
 * label that was still showing back to the pool.
 */
using UnityEngine;

public class WidgetCardName : ResourceBase
{
    [SerializeField] private UILabel m_label;
    [SerializeField] private UITweener m_tween_show;
    [SerializeField] private float m_dismiss_delay_played = 0.3f;

    private bool m_is_showing;
    private Transform m_transform;
    private WidgetCardExternalBase m_widget_card;

    public override void return_to_pool()
    {
        m_is_showing = false;
        base.return_to_pool();
    }

    public void show(WidgetCardExternalBase widget_card)
    {
        m_widget_card = widget_card;
        // A null card leaves the label hidden and m_is_showing unchanged.
        if (m_widget_card == null)
        {
            return;
        }

        m_is_showing = true;
        NGUITools.SetActive(this, true);

        CardReferenceBase card_reference = m_widget_card.CardReference;
        m_label.text = Localization.Format("LABEL_CARD_LVL_NAME", card_reference.Level, card_reference.DisplayName);
        UIHelper.play_tween(m_tween_show);
    }

    public void dismiss(bool was_played = false)
    {
        // Coroutines on this component are stopped before a new delayed call is scheduled.
        StopAllCoroutines();
        m_widget_card = null;

        if (was_played)
        {
            // After a card is played, the label holds in place for m_dismiss_delay_played (0.3 s
            // by default). It then reruns dismiss with was_played false, which starts the hide
            // tween.
            GameHelper.wait_to_call(this, () => dismiss(), m_dismiss_delay_played);
        }
        else
        {
            // Playing the tween backwards returns its length, so the return to the pool waits
            // until the hide animation has finished.
            float duration = UIHelper.play_tween(m_tween_show, false);
            GameHelper.wait_to_call(this, return_to_pool, duration);
        }
    }

    private void Update()
    {
        if (m_widget_card != null)
        {
            // The label sits half a card height above the card's position; a card with Height 200
            // puts it 100 units up.
            Vector3 offset = new Vector3(0, m_widget_card.Height / 2, 0);
            m_transform.position = m_widget_card.Position + offset;
        }
    }

    private void OnDisable()
    {
        if (m_is_showing)
        {
            return_to_pool();
        }
    }

    private void Awake()
    {
        m_transform = transform;
    }
}
