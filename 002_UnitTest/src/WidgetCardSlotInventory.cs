/*
 * Shows one card in an inventory-style slot and keeps its level, rarity, copy count, upgrade
 * progress bar and upgrade button in step with the player's card inventory. The widgets live on a
 * per-slot-type controller, which the Controller getter creates from a prefab on first access and
 * parents under an anchor. Its info and use buttons call back into this slot, which raises the
 * static events with itself as argument. The inventory entry is looked up by the card's BaseID,
 * cached, and cleared on detach and reset; refresh redraws everything from it. While enabled, the
 * slot listens for clicks on other slots, so it can deselect itself, and for inventory updates, so
 * it can redraw.
 */
using UnityEngine;

public class WidgetCardSlotInventory : WidgetCardSlot
{
	/// <summary>
	/// Static, so one subscriber hears every slot; raised by on_use_button_click only when a card
	/// is present and TutorialLocked is false.
	/// </summary>
	public static event System.Action<WidgetCardSlotInventory> on_use_button_clicked_event;
	/// <summary>
	/// Raised by on_card_info_clicked whenever a card is present, even while TutorialLocked is set.
	/// </summary>
	public static event System.Action<WidgetCardSlotInventory> on_card_info_clicked_event;

	/*********\
	|* Enums *|
	\*********/
	private enum CardSlotInventoryType
	{
		/// <summary>
		/// Invalid marks a slot whose controller is already a child found in Awake rather than
		/// built from a prefab; reset keeps that controller instead of returning it to the pool.
		/// </summary>
		Invalid = 0,
		Deck,
		DeckTower,
		Inventory,
		ReplacementCard,
		Shop = 7,
	}

	/***********\
	|* Inspector *|
	\***********/
	#region Inspector

	[SerializeField] Transform m_controller_anchor;
	[SerializeField] bool m_is_card_drag_destination;
	/// <summary>
	/// set_selected moves a selected slot to this z and an unselected one to
	/// m_position_z_unselected, which is 0 unless set in the inspector.
	/// </summary>
	[SerializeField] float m_position_z_selected = -100.0f;
	[SerializeField] float m_position_z_unselected;
	[SerializeField] string m_progress_bar_icon_sprite_name = "Arrow02";
	[SerializeField] string m_progress_bar_icon_sprite_name_max_level = "IconCardCount";
	[SerializeField] string m_progress_bar_icon_sprite_name_upgrade_ready = "Arrow03";
	/// <summary>
	/// Pixel width at full progress; refresh scales it by UpgradeProgress, so progress 0.5 gives
	/// (int)Mathf.Lerp(0, 222, 0.5) = 111.
	/// </summary>
	[SerializeField] float m_progress_bar_max_width = 222.0f;
	[SerializeField] string m_progress_bar_sprite_name = "Fill01";
	[SerializeField] string m_progress_bar_sprite_name_max_level = "Fill04";
	[SerializeField] string m_progress_bar_sprite_name_upgrade_ready = "Fill00";
	/// <summary>
	/// When false, clicks on other slots leave this slot selected; see
	/// on_card_slot_selected_listener.
	/// </summary>
	[SerializeField] bool m_select_enabled;
	[SerializeField] CardSlotInventoryType m_slot_type;
	#endregion


	/***********\
	|* Members *|
	\***********/
	#region Members

	Transform m_button_upgrade_transform;
	/// <summary>
	/// Cached inventory entry for the current card; stays null while there is no card or no entry
	/// is found.
	/// </summary>
	CardInventory m_card_inventory;
	BoxCollider2D m_collider;
	WidgetCardSlotInventoryController m_controller;
	bool m_is_controller_enabled = true;
	bool m_is_selected;
	Transform m_transform;
	TweenRotation m_tween_rotation;

	#endregion


	/**************\
	|* Properties *|
	\**************/
	#region Properties

	public bool TutorialLocked { get; set; }

	public WidgetCardSlotInventoryController Controller
	{
		get
		{
			// The controller is built lazily, so slots that are never shown never take one from
			// the prefab references.
			if (m_controller == null)
			{
				switch (m_slot_type)
				{
					case CardSlotInventoryType.Deck:
					{
						m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerDeck>(false);
						break;
					}
					case CardSlotInventoryType.DeckTower:
					{
						m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerDeckTower>(false);
						break;
					}
					case CardSlotInventoryType.Inventory:
					{
						m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerInventory>(false);
						break;
					}						
					case CardSlotInventoryType.ReplacementCard:
					{
						m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerReplacementCard>(false);
						break;
					}
					case CardSlotInventoryType.Shop:
					{
						m_controller = UIPrefabReferences.instantiate<WidgetCardSlotInventoryControllerShop>(false);
						break;
					}
				}
				// With no anchor assigned in the inspector, the controller is parented directly
				// under the slot.
				Transform anchor = m_controller_anchor != null ? m_controller_anchor : m_transform;
				GameHelper.add_child_to_parent(m_controller.transform, anchor);
				// Routing the controller's buttons through this slot applies the card and
				// TutorialLocked checks before the static events fire.
				m_controller.OnCardInfoClickedCallback = on_card_info_clicked;
				m_controller.OnUseClickedCallback = on_use_button_click;
				NGUITools.SetActive(m_controller, true);
			}
			return m_controller;
		}
	}

	public Vector3 ButtonUpgradePosition
	{
		get
		{
			// Returns the zero vector when the controller has no upgrade button, so callers get a
			// position either way.
			if (Controller.ButtonUpgrade != null)
			{
				if (m_button_upgrade_transform == null)
				{
					m_button_upgrade_transform = Controller.ButtonUpgrade.transform;
				}
				return m_button_upgrade_transform.position;
			}
			return MathHelper.VECTOR3_ZERO;
		}
	}

	public bool IsCardShakeEnabled
	{
		get
		{
			if (m_tween_rotation == null)
			{
				return false;
			}
			return m_tween_rotation.enabled;
		}
		set
		{
			if (m_tween_rotation == null)
			{
				return;
			}
			// Turning the shake off also snaps the rotation back to identity, so the card is not
			// left tilted mid-shake.
			if (!value)
			{
				m_tween_rotation.transform.localRotation = Quaternion.identity;
			}
			m_tween_rotation.enabled = value;
		}
	}

	public bool IsControllerEnabled
	{
		get
		{
			return m_is_controller_enabled;
		}
		set
		{
			// Setting the current value again does nothing, which avoids a redundant deselect.
			if (m_is_controller_enabled == value)
			{
				return;
			}
			m_is_controller_enabled = value;
			if (!m_is_controller_enabled)
			{
				// Disabling the controller also deselects the slot, so a disabled slot never stays
				// raised.
				set_selected(false);
			}
		}
	}

	public bool IsCardDragDestination
	{
		get
		{
			return m_is_card_drag_destination;
		}
	}

	CardInventory Inventory
	{
		get
		{
			// The lookup only runs once a card is set, and its result is kept until detach_card or
			// reset clears it.
			if (m_card_inventory == null && CardReference != null)
			{
				Main.CardManager.Inventory.TryGetValue(CardReference.BaseID, out m_card_inventory);
			}
			return m_card_inventory;
		}
	}

	#endregion

	/*****************\
	|* Public Method *|
	\*****************/
	#region Public Method

	public override WidgetCardExternalBase detach_card()
	{			
		// The cached entry is cleared first so the next card gets its own lookup instead of the
		// old card's counts.
		m_card_inventory = null;
		return base.detach_card();
	}

	public override bool set_card(CardReferenceBase card)
	{
		if (!base.set_card(card))
		{
			// When the base rejects the card, both selection groups are hidden and the flag is
			// cleared before refresh redraws the empty state.
			if (m_controller != null)
			{
				m_controller.set_card_selected_objects(false, false);
			}
			m_is_selected = false;
			refresh();
			return false;
		}
		refresh();
		return true;
	}

	protected override void create_card(CardReferenceBase card)
	{
		base.create_card(card);
		// A null card leaves the slot as it is; otherwise the previous selection state is
		// reapplied to the new card.
		if (card == null)
		{
			return;
		}
		refresh();
		set_selected(m_is_selected);
	}

	public void on_card_info_clicked()
	{		
		if (CardReference == null)
		{
			return;
		}

		if (on_card_info_clicked_event != null)
		{
			on_card_info_clicked_event(this);
		}
	}

	public void on_use_button_click()
	{
		if (CardReference == null || TutorialLocked)
		{
			return;
		}
		if (on_use_button_clicked_event != null)
		{
			on_use_button_clicked_event(this);
		}
	}

	public void set_selected(bool is_pressed)
	{
		// A slot without a card or an inventory entry cannot be selected: both groups are hidden
		// and m_is_selected keeps its old value.
		if (Inventory == null || CardReference == null)
		{
			if(m_controller != null)
			{
				m_controller.set_card_selected_objects(false, false);
			}
			return;
		}

		m_is_selected = is_pressed;
		// The selected and unselected groups are always set opposite here.
		Controller.set_card_selected_objects(m_is_selected, !m_is_selected);

		Vector3 local_position = m_transform.localPosition;
		local_position.z = is_pressed ? m_position_z_selected : m_position_z_unselected;
		m_transform.localPosition = local_position;		
	}

	#endregion

	protected override void reset()
	{
		base.reset();
		if (m_controller != null)
		{
			// An Invalid slot owns its controller as a scene child, so it only shows the
			// unselected group. Other slots return the controller to the pool and drop the cached
			// button transform, so the next Controller read builds a fresh one.
			if (m_slot_type == CardSlotInventoryType.Invalid)
			{
				Controller.set_card_selected_objects(false, true);
			}
			else
			{
				m_controller.return_to_pool();
				m_controller = null;
				m_button_upgrade_transform = null;
			}
		}
		m_card_inventory = null;
	}

	/************************\
	|* MonoBehaviour Methods *|
	\************************/
	#region MonoBehaviour Methods

	protected override void OnClick()
	{
		if (Inventory != null && m_is_controller_enabled)
		{		
			// Toggles the selection, but a click on a slot with no card always deselects it.
			set_selected(!m_is_selected && CardReference != null);
			refresh();
		}
		base.OnClick();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		refresh();
		// Subscribing here and unsubscribing in OnDisable means only enabled slots react to the
		// static events.
		WidgetCardSlot.on_card_slot_clicked_event += on_card_slot_selected_listener;
		CardInventory.on_inventory_updated_event += on_inventory_updated_listener;
	}

	protected override void OnDisable()
	{
		base.OnDisable();
		WidgetCardSlot.on_card_slot_clicked_event -= on_card_slot_selected_listener;
		CardInventory.on_inventory_updated_event -= on_inventory_updated_listener;
		// Disabling the slot also pools its controller and clears the cached inventory entry.
		reset();
	}

	protected override void Awake()
	{
		base.Awake();

		m_transform = transform;
		// Passing true also finds the collider when it sits on an inactive child.
		m_collider = GetComponentInChildren<BoxCollider2D>(true);
		m_tween_rotation = m_card_anchor.GetComponent<TweenRotation>();
		
		if (m_slot_type == CardSlotInventoryType.Invalid)
		{
			m_controller = GetComponentInChildren<WidgetCardSlotInventoryController>();
		}
	}

	#endregion

	/*******************\
	|* Private Methods *|
	\*******************/
	#region Private Methods

	void refresh()
	{
		if (m_collider != null)
		{
			// The collider is turned off on empty slots.
			m_collider.enabled = CardReference != null;
		}

		if (CardReference != null)
		{
			UIHelper.set_text(Controller.LabelCardLevel, StringDefinitions.build_card_level(CardReference));
			UIHelper.set_text(Controller.LabelCardRarity, StringDefinitions.DISPLAY_NAMES_CARD_RARITY[CardReference.Rarity]);

			MonoBehaviourSingleton<CardHelper>.Instance.set_color(CardReference.Rarity, Controller.LabelCardLevel);
			MonoBehaviourSingleton<CardHelper>.Instance.set_color(CardReference.Rarity, Controller.LabelCardRarity);
		}
		

		// These defaults are shown by a Shop slot with no inventory entry: count 0 of 2, not max
		// level, not upgradable, an empty bar and no cost.
		bool is_max_level = false;
		int count = 0;
		int count_required = 2;
		bool upgradable = false;
		float upgrade_amount = 0.0f;
		PlayerResourceChangeData upgrade_cost = null;

		// A non-Shop slot without an entry deselects and stops here; a Shop slot goes on and draws
		// the defaults.
		if (Inventory == null)
		{
			if (m_controller != null)
			{
				set_selected(false);
			}
			if (m_slot_type != CardSlotInventoryType.Shop)
			{
				return;				
			}
		}
		else
		{
			is_max_level = Inventory.Card.IsMaxLevel;
			count = Inventory.Count;
			count_required = Inventory.UpgradeRequirement;
			upgradable = Inventory.CanUpgrade;
			upgrade_amount = Inventory.UpgradeProgress;
			upgrade_cost = Inventory.Cost;
		}	

		if (Controller.LabelCardCount != null)
		{			
			// Shows the localized max label at max level; otherwise the text is built from count
			// and count_required.
			Controller.LabelCardCount.text = is_max_level ? Localization.Get("LABEL_MAX") : StringDefinitions.build_card_count(count, count_required);
		}
		if (Controller.SpriteCardCountIcon != null)
		{
			// The icon and bar sprites follow the same order: max level wins over upgrade ready,
			// which wins over the normal look.
			if (is_max_level)
			{
				Controller.SpriteCardCountIcon.spriteName = m_progress_bar_icon_sprite_name_max_level;
			}			
			else if (upgradable)
			{
				Controller.SpriteCardCountIcon.spriteName = m_progress_bar_icon_sprite_name_upgrade_ready;
			}
			else
			{
				Controller.SpriteCardCountIcon.spriteName = m_progress_bar_icon_sprite_name;
			}
			
		}
		if (Controller.SpriteCardCountProgressBar != null)
		{
			if (is_max_level)
			{
				Controller.SpriteCardCountProgressBar.spriteName = m_progress_bar_sprite_name_max_level;
			}			
			else if (upgradable)
			{
				Controller.SpriteCardCountProgressBar.spriteName = m_progress_bar_sprite_name_upgrade_ready;
			}
			else
			{
				Controller.SpriteCardCountProgressBar.spriteName = m_progress_bar_sprite_name;
			}
			Controller.set_upgrade_available(upgradable);
			// Mathf.Lerp clamps its factor to 0..1, so the bar never exceeds
			// m_progress_bar_max_width.
			Controller.SpriteCardCountProgressBar.width = (int)Mathf.Lerp(0.0f, m_progress_bar_max_width, upgrade_amount);
		}
		if (Controller.ButtonUpgrade != null)
		{
			Controller.ButtonUpgrade.SetActive(upgradable);
			// The upgrade button is shown whenever an upgrade is possible, but it is only marked
			// available when the player holds upgrade_cost.
			Controller.ButtonUpgradeComponent.IsAvailable = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(upgrade_cost);
		}
		if (Controller.ButtonInfo != null)
		{
			// The info and upgrade buttons are shown in turn: one is always hidden while the other
			// shows.
			Controller.ButtonInfo.SetActive(!upgradable);
		}
		// When there is no cost, the cost label keeps its previous text.
		if (Controller.LabelUpgradeCost != null && upgrade_cost != null)
		{
			Controller.LabelUpgradeCost.text = upgrade_cost.Amount.ToString();
		}
	}

	#endregion

	#region Callbacks

	void on_card_slot_selected_listener(WidgetCardSlot slot)
	{				
		// The slot ignores its own click; another slot's click deselects this one unless
		// m_select_enabled is false.
		if (slot == this || !m_select_enabled)
		{
			return;
		}
		set_selected(false);
	}

	void on_inventory_updated_listener(CardInventory inventory)
	{
		// Updates are ignored before the card manager is set up and on empty slots.
		if (!Main.CardManager.IsSetup || CardReference == null)
		{
			return;
		}

		// If no entry was found yet but the updated inventory has the same card definition, the
		// slot rebinds to the inventory's card. This lets a newly acquired card pick up its entry;
		// a rejected set_card ends here.
		if (Inventory == null && CardReference.CardDefinition == inventory.Card.CardDefinition)
		{
			if (!set_card(inventory.Card))
			{
				return;
			}
		}
		// Only an update to this slot's own entry causes a redraw.
		if (Inventory == null || Inventory != inventory)
		{
			return;
		}
		refresh();
	}

	#endregion

}
