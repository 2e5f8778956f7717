/*
 * Base for Facebook list screens. On show it calls the subclass's fetch_data and then syncs the
 * accept button and the select-all toggle with the items' IsSelected flags. When there are no
 * items it shows an empty label in place of the toggle. Data passed to on_data_available is sorted
 * by weight before it reaches the list.
 */
using UnityEngine;

public abstract class ScreenFacebookScrollable : ScreenScrollable {

	protected ScreenFacebookScrollable() {}
	//====================================
	// Variables
	//====================================
	[SerializeField] protected UIButton m_button_accept;
	[SerializeField] private UILabel m_label_empty;
	[SerializeField] private UIToggle m_toggle_select_all;

	//====================================
	// ScreenFacebookScrollable
	//====================================
	public void on_select_all_click() {
		// Every item takes the toggle's value, and the accept button follows the toggle directly
		// instead of recounting selections.
		for(int i=0; i<m_scrollable_base.Data.Length; i++) {
			WidgetScrollableFacebook.WidgetData facebook_data = m_scrollable_base.Data[i] as WidgetScrollableFacebook.WidgetData;
			facebook_data.IsSelected = m_toggle_select_all.value;
		}

		m_button_accept.IsAvailable = m_toggle_select_all.value;
		m_scrollable_base.refresh();
	}

	public void on_widget_toggle() {
		refresh_buttons();
	}

	/*==================================
	/* ScreenFacebookScrollable
	/*==================================*/
	protected override void on_data_available(ISortable[] data) {
		SortingHelper.sort(data, SortType.Weight, false);

		base.on_data_available(data);
	}

	/*==================================
	/* Screen
	/*==================================*/
	protected override void on_show_start() {
		base.on_show_start();

		// fetch_data runs first, and the subclasses here call on_data_available inside it. The
		// list therefore holds its data before the button refresh and the empty check read it.
		fetch_data();
		refresh_buttons();

		bool is_empty = m_scrollable_base.Data.Length == 0;
		NGUITools.SetActive(m_label_empty, is_empty);
		NGUITools.SetActive(m_toggle_select_all, !is_empty);
	}

	private void refresh_buttons() {
		int count = 0;
		for(int i=0; i<m_scrollable_base.Data.Length; i++) {
			WidgetScrollableFacebook.WidgetData facebook_data = m_scrollable_base.Data[i] as WidgetScrollableFacebook.WidgetData;
			if(facebook_data.IsSelected) {
				count++;
			}
		}

		m_button_accept.IsAvailable = count > 0;
		// With zero items, count and length are both 0, so the toggle is set on. In that case
		// on_show_start hides the toggle.
		m_toggle_select_all.value = count == m_scrollable_base.Data.Length;
	}
}
