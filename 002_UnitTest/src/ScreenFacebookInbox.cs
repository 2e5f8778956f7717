/*
 * Facebook inbox screen built on the shared Facebook list. On show it uses an A/B variable to pick
 * which of two crate-key resource widgets to display. Its data fetch hands an empty list to the
 * base whether or not the screen is showing.
 */
using System;
using UnityEngine;

public class ScreenFacebookInbox : ScreenFacebookScrollable {
	private const string AGREEMENT = "Agreement";

	//====================================
	// Variables
	//====================================
	[SerializeField] private WidgetPlayerResource m_widget_crate_key_a;
	[SerializeField] private WidgetPlayerResource m_widget_crate_key_b;

	public static Action<int> on_facebook_requests_accepted_event = null;

	//====================================
	// ScreenFacebookInbox
	//====================================
	public void on_add_keys_click() {
	}

	public void on_accept_click() {
	}

	/*==================================
	/* ScreenFacebookScrollable
	/*==================================*/
	protected override void on_show_start() {
		base.on_show_start();

		NGUITools.SetActive(m_widget_crate_key_a, ABVariables.SOCIAL_CRATE_KEY_PRODUCT_AVAILABLE.Value);
		// Reads key A's activeSelf right after it was set, so key B is shown exactly when key A is
		// hidden. Reversing these two lines would base B on A's previous state.
		NGUITools.SetActive(m_widget_crate_key_b, !m_widget_crate_key_a.gameObject.activeSelf);
	}

	/*==================================
	/* ScreenFacebookScrollable
	/*==================================*/
	protected override void fetch_data() {
		if(!IsShowing) {
			on_data_available(new ISortable[0]);
			return;
		}

		on_data_available(new ISortable[0]);
	}
}
