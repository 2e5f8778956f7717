/*
 * Facebook request screen on the shared Facebook list. It remembers which player resource the
 * request is for and supplies an empty list as its data.
 */
using UnityEngine;

public class ScreenFacebookRequest : ScreenFacebookScrollable {

	private PlayerResourceType m_player_resource_type = PlayerResourceType.Invalid;

	//====================================
	// ScreenFacebookRequest
	//====================================
	public void show(PlayerResourceType player_resource_type) {
		// Stored before base.show, so the type is already set while the show steps run.
		m_player_resource_type = player_resource_type;

		base.show();
	}
	
	public void on_request_click() {
		dismiss();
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
