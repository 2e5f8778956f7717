/*
 * Holds one card widget for a card reference and keeps it in line with the slot's settings.
 * set_card updates the level and rarity labels, then either creates the widget at once or defers
 * creation through a coroutine. The coroutine waits for the end of the frame and for the slot's
 * UIWidget to be visible. OnEnable starts that deferral again when a card is set but its widget
 * was never made. refresh_widget_card pushes drag, scale, mana-cost and lock settings onto a
 * widget whether it came from create_card or attach_card. reset returns the widget to its pool,
 * whereas detach_card hands it over without pooling. Clicks are broadcast through a static event.
 */
using System;
using System.Collections;
using UnityEngine;

public class WidgetCardSlot : MonoBehaviour
{
    [SerializeField] protected GameObject[] m_active_objects;
    [SerializeField] protected Vector3 m_card_size = new Vector3(0.3f, 0.3f, 0.3f);
    [SerializeField] protected Transform m_card_anchor;
    [SerializeField] protected bool m_create_card_when_visible;
    [SerializeField] protected bool m_enable_clipping;
    [SerializeField] protected bool m_is_card_locked;
    [SerializeField] protected bool m_is_drag_enabled;
    [SerializeField] protected UILabel[] m_label_card_level;
    [SerializeField] protected UILabel[] m_label_card_rarity;
    [SerializeField] protected float m_retract_duration = 0.4f;
    [SerializeField] protected bool m_show_detailed_cards;
    [SerializeField] protected bool m_show_mana_cost = true;

    public CardReferenceBase CardReference { get; private set; }
    public Vector3 CardAnchorPosition
    {
        get { return m_card_anchor.position; }
    }
    public Vector3 CardSize
    {
        get { return m_card_size; }
    }
    public bool IsCardLocked
    {
        get
        {
            return m_is_card_locked;
        }
        set
        {
            // Setting the lock also applies it to the current widget straight away.
            m_is_card_locked = value;
            update_locked_state();
        }
    }
    public bool IsDragEnabled
    {
        get
        {
            return m_is_drag_enabled;
        }
        set
        {
            // Assigning the current value does nothing, so the card is not reset again.
            if (m_is_drag_enabled == value)
            {
                return;
            }

            m_is_drag_enabled = value;
            if (m_widget_card == null)
            {
                return;
            }
            
            // The collider and the drag flag follow the slot together, so a card that cannot be
            // dragged cannot be picked either.
            m_widget_card.ColliderEnabled = value;
            m_widget_card.IsDragEnabled = value;

            // Turning drag off snaps a card that may be mid-drag back to its position.
            if (!value)
            {
                m_widget_card.reset_position();
            }
        }
    }

    private Coroutine m_create_card_coroutine;
    private UIWidget m_ui_widget;
    private WidgetCardExternalBase m_widget_card;

    public static event Action<WidgetCardSlot> on_card_slot_clicked_event;

    public void reset_size()
    {
        if (m_widget_card != null)
        {
            m_widget_card.resize(m_card_size);
        }
    }

    public void resize(Vector3 size)
    {
        if (m_widget_card != null)
        {
            m_widget_card.resize(size);
        }
    }

    /// <summary>
    /// Smoothly retract the card to the center of the card slot.
    /// </summary>
    /// <returns>Duration of the retraction animation</returns>
    public float retract_card()
    {
        // An empty slot reports a duration of 0 and starts no animation.
        if (m_widget_card == null)
        {
            return 0.0f;
        }

        StartCoroutine(retract_card_coroutine());
        // The configured duration is returned (0.4 s by default) rather than measured, and callers
        // can wait for it.
        return m_retract_duration;
    }

    public virtual void attach_card(WidgetCardExternalBase card)
    {
        m_widget_card = card;
        // The slot takes its reference from the attached card and re-applies its own settings to
        // it after reparenting.
        CardReference = m_widget_card.CardReference;

        UIHelper.reparent(m_widget_card, m_card_anchor, false);
        refresh_widget_card();
    }

    public virtual WidgetCardExternalBase detach_card()
    {
        // The caller now owns the returned widget; the slot neither pools it nor touches it again.
        WidgetCardExternalBase card = m_widget_card;
        m_widget_card = null;
        CardReference = null;

        return card;
    }

    public virtual bool set_card(CardReferenceBase card)
    {
        // The slot's active objects are shown only while it holds a card.
        NGUITools.SetActive(m_active_objects, card != null);

        if (card == null)
        {
            reset();
            return false;
        }

        // Setting the same reference again keeps the existing widget and labels and still reports
        // success.
        if (CardReference != null && CardReference == card)
        {
            // Card has already been set
            return true;
        }
        
        // reset clears CardReference, so the new reference is assigned only after it.
        reset();
        CardReference = card;

        UIHelper.set_text(m_label_card_level, StringDefinitions.build_card_level(CardReference));
        // Rarity is used as an index into the display-name table and must lie within it.
        UIHelper.set_text(m_label_card_rarity, StringDefinitions.DISPLAY_NAMES_CARD_RARITY[CardReference.Rarity]);

        if (m_create_card_when_visible)
        {
            // An inactive slot starts no coroutine here; OnEnable starts one later, because the
            // reference is set and no widget exists.
            if (gameObject.activeInHierarchy)
            {
                m_create_card_coroutine = StartCoroutine(create_card_coroutine());
            }
        }
        else
        {
            create_card(CardReference);
        }
        
        return true;
    }

    protected virtual void reset()
    {
        CardReference = null;
        
        if (m_widget_card != null)
        {
            m_widget_card.return_to_pool();
            m_widget_card = null;
        }

        if (m_create_card_coroutine != null)
        {
            StopCoroutine(m_create_card_coroutine);
            m_create_card_coroutine = null;
        }
    }

    protected virtual void OnClick()
    {
        if (on_card_slot_clicked_event != null)
        {
            on_card_slot_clicked_event(this);
        }
    }

    protected virtual void create_card(CardReferenceBase card)
    {
        if (card == null)
        {
            return;
        }

        // The widget is built from the CardReference property. In the calls shown here it matches
        // the argument, and a null result is passed safely through refresh_widget_card.
        m_widget_card = WidgetCardExternalBase.create(CardReference, m_card_anchor, m_show_detailed_cards, m_enable_clipping);
        refresh_widget_card();
    }

    protected virtual void OnEnable()
    {
        if (m_create_card_when_visible && m_create_card_coroutine == null && CardReference != null && m_widget_card == null)
        {
            m_create_card_coroutine = StartCoroutine(create_card_coroutine());
        }

        if (m_widget_card != null)
        {
            // A card that is already present is re-centred on the anchor each time the slot is
            // enabled.
            m_widget_card.LocalPosition = MathHelper.VECTOR3_ZERO;
        }
    }

    protected virtual void OnDisable()
    {
        // Clearing the handle allows OnEnable to start a fresh creation coroutine.
        m_create_card_coroutine = null;
    }

    protected virtual void Awake()
    {
        m_ui_widget = GetComponent<UIWidget>();
    }

    private IEnumerator retract_card_coroutine()
    {
        float time_start = Time.time;
        float t = 0.0f;
        Vector3 end_position = MathHelper.VECTOR3_ZERO;
        WidgetCardExternalBase card = m_widget_card;
        // The card eases from its current local position back to the origin while keeping its z.
        // With a 0.4 s duration, 0.2 s in gives t of 0.5, the halfway point.
        Vector3 start_position = m_widget_card.LocalPosition;
        end_position.z = start_position.z;

        while (t < 1f)
        {
            // When the slot's widget is replaced or removed mid-animation, the retraction stops
            // without moving the new card.
            if (m_widget_card != card)
            {
                yield break;
            }

            t = Mathf.Clamp01((Time.time - time_start) / m_retract_duration);
            m_widget_card.LocalPosition = Vector3.Lerp(start_position, end_position, t);
            yield return null;
        }

        if (m_widget_card == card)
        {
            // The final snap puts the card exactly at zero, including z.
            m_widget_card.LocalPosition = MathHelper.VECTOR3_ZERO;
        }
    }

    private IEnumerator create_card_coroutine()
    {
        yield return new WaitForEndOfFrame();
        // This relies on m_ui_widget having been set in Awake, so the slot needs a UIWidget
        // component.
        yield return new WaitUntil(() => m_ui_widget.isVisible);
        create_card(CardReference);
    }

    private void refresh_widget_card()
    {
        if (m_widget_card != null)
        {
            m_widget_card.ColliderEnabled = m_is_drag_enabled;
            m_widget_card.IsDragEnabled = m_is_drag_enabled;
            m_widget_card.LocalScale = m_card_size;
            m_widget_card.set_mana_cost_display_active(m_show_mana_cost);
            update_locked_state();
        }
    }

    private void update_locked_state()
    {
        if (m_widget_card == null)
        {
            return;
        }

        m_widget_card.set_card_locked(m_is_card_locked);
    }
}
