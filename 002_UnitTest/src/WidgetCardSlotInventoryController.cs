/*
 * Holds the widget references for one card slot's inventory display, which WidgetCardSlotInventory
 * reads through the getters and fills in refresh. Info and use button presses are forwarded to
 * callbacks assigned by the owning slot. It also switches the selected and unselected groups and
 * the upgrade-available objects and tweens on request. Awake caches the UIButton of the upgrade
 * button for ButtonUpgradeComponent.
 */
using UnityEngine;
using System;

public class WidgetCardSlotInventoryController : ResourceBase
{
	/***********\
	|* Inspector *|
	\***********/
	#region Inspector

	[SerializeField] GameObject m_button_info;
	[SerializeField] GameObject m_group_card_unselected;
	[SerializeField] GameObject m_group_card_selected;
	[SerializeField] GameObject m_button_upgrade;
	[SerializeField] UILabel m_label_card_count;
	/// <summary>
	/// These are arrays so the slot can write level and rarity text to several labels at once.
	/// </summary>
	[SerializeField] UILabel[] m_label_card_level;
	[SerializeField] UILabel[] m_label_card_rarity;
	[SerializeField] UILabel m_label_upgrade_cost;
	/// <summary>
	/// These objects are shown, and the tweens below played, only while set_upgrade_available is
	/// called with true.
	/// </summary>
	[SerializeField] GameObject[] m_objects_upgrade_available;
	[SerializeField] UIPanel m_panel_selected;
	[SerializeField] UISprite m_sprite_card_count_icon;
	[SerializeField] UISprite m_sprite_card_count_progress_bar;	
	[SerializeField] UITweener[] m_tweens_upgrade_available;

	#endregion

	/***********\
	|* Members *|
	\***********/
	#region Members

	UIButton m_button_upgrade_component;

	#endregion


	/***************\
	|* Public Events *|
	\***************/
	#region Public Events

	public Action OnCardInfoClickedCallback { get; set; }	
	public Action OnUseClickedCallback { get; set; }

	#endregion

	/**************\
	|* Properties *|
	\**************/
	#region Properties

	public GameObject ButtonInfo 
	{ 
		get 
		{ 
			return m_button_info; 
		} 
	}

	public GameObject ButtonUpgrade
	{
		get
		{
			return m_button_upgrade;
		}
	}

	public UIButton ButtonUpgradeComponent
	{
		get
		{
			return m_button_upgrade_component;
		}
	}

	public UILabel LabelCardCount
	{
		get
		{
			return m_label_card_count;
		}
	}

	public UILabel[] LabelCardLevel
	{
		get
		{
			return m_label_card_level;
		}
	}

	public UILabel[] LabelCardRarity
	{
		get
		{
			return m_label_card_rarity;
		}
	}

	public UILabel LabelUpgradeCost
	{
		get
		{
			return m_label_upgrade_cost;
		}
	}

	public UIPanel PanelSelected
	{
		get
		{
			return m_panel_selected;
		}
	}

	public UISprite SpriteCardCountIcon
	{
		get
		{
			return m_sprite_card_count_icon;
		}
	}

	public UISprite SpriteCardCountProgressBar
	{
		get
		{
			return m_sprite_card_count_progress_bar;
		}
	}

	#endregion


	/*****************\
	|* Public Method *|
	\*****************/
	#region Public Method

	public void set_upgrade_available(bool available)
	{
		if (available)
		{
			// When unavailable, the tweens are reset rather than left playing, and the objects are
			// hidden in both cases by the call below.
			UIHelper.play_tweens(m_tweens_upgrade_available, true, true);			
		}
		else
		{
			UIHelper.reset_tweens(m_tweens_upgrade_available);
		}
		NGUITools.SetActive(m_objects_upgrade_available, available);
	}

	public void set_card_selected_objects(bool selected, bool unselected)
	{
		// The two flags are independent: the slot passes opposite values when selecting, both
		// false to hide both groups, and false/true when resetting an Invalid slot.
		NGUITools.SetActive(m_group_card_selected, selected);
		NGUITools.SetActive(m_group_card_unselected, unselected);
	}

	public void on_card_info_clicked()
	{
		// A press with no callback assigned does nothing.
		if(OnCardInfoClickedCallback != null)
		{					
			OnCardInfoClickedCallback();		
		}
	}

	public void on_use_button_click()
	{
		if (OnUseClickedCallback != null)
		{
			OnUseClickedCallback();
		}
	}

	#endregion
		
	/************************\
	|* MonoBehaviour Methods *|
	\************************/		
	#region MonoBehaviour Methods

	void Awake()
	{
		// ButtonUpgradeComponent stays null when no upgrade button is assigned; the slot only
		// reads it after checking ButtonUpgrade.
		if (m_button_upgrade != null)
		{
			m_button_upgrade_component = m_button_upgrade.GetComponent<UIButton>();
		}
	}

	#endregion
}
