/*
 * Card shop row that adds a countdown label for the card reset. It also has a set of "new cards"
 * tweens, played once when the product manager reports unseen cards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WidgetShopRowCards : WidgetShopRowBase
{
    [SerializeField] private UILabel m_label_card_timer;

    private UITweener[] m_tweens_new_cards;

    public override void populate(WidgetScrollableShop.WidgetData data)
    {
        base.populate(data);

        // Coroutines cannot start on an inactive object, so the timer starts only when the row is
        // active.
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(card_timer_coroutine());
        }

        UIHelper.reset_tweens(m_tweens_new_cards, !MonoBehaviourSingleton<ProductManager>.Instance.HasNewCardsToView);
    }

    public override void on_products_updated()
    {
        try_show_new_cards();
    }

    public override void on_show_new_products()
    {
        try_show_new_cards();
    }

    private void try_show_new_cards()
    {
        // Playing the tweens also marks the new cards as viewed, so a repeated call does nothing
        // while HasNewCardsToView stays false.
        if (MonoBehaviourSingleton<ProductManager>.Instance.HasNewCardsToView)
        {
            UIHelper.play_tweens(m_tweens_new_cards, true);
            MonoBehaviourSingleton<ProductManager>.Instance.set_player_viewed_new_cards();
        }
    }

    private IEnumerator card_timer_coroutine()
    {
        // Runs until the object is disabled or destroyed, refreshing the label every
        // WAIT_FOR_TIMER.
        while (true)
        {
            m_label_card_timer.text = StringDefinitions.build_timer(MonoBehaviourSingleton<ProductManager>.Instance.SecondsUntilCardsReset, 2);
            yield return UIManager.WAIT_FOR_TIMER;
        }
    }

    //--------------------------------------------------------------------------
    // unity messages

    override protected void Awake()
    {
        base.Awake();

        List<UITweener> tweens_new_card = new List<UITweener>();
        foreach (WidgetProductBase widget in m_widgets_product)
        {
            Transform t = widget.transform;
            if (t == null || t.childCount == 0)
            {
                continue;
            }

            // Only tweens on each product widget's first child are collected; widgets with no
            // children are skipped.
            tweens_new_card.AddRange(t.GetChild(0).GetComponents<UITweener>());
        }

        m_tweens_new_cards = tweens_new_card.ToArray();
    }
}
