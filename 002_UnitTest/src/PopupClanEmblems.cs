/// <summary>
/// Lists the clan emblems to pick from; picking one closes the popup.
/// </summary>
public class PopupClanEmblems : PopupScrollable
{
	/// <summary>
	/// Emblems come straight from ClanManager with no request, so the list fills in the same call
	/// that shows the popup.
	/// </summary>
	protected override void fetch_data()
	{
		on_data_available(MonoBehaviourSingleton<ClanManager>.Instance.ClanEmblems);
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		fetch_data();
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		// The event is static, and remove_listeners takes off this same handler, so each add is
		// matched by a removal.
		WidgetScrollableClanEmblem.on_clan_emblem_clicked_event += on_clan_emblem_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		WidgetScrollableClanEmblem.on_clan_emblem_clicked_event -= on_clan_emblem_clicked_listener;
	}

	private void on_clan_emblem_clicked_listener(ClanEmblem emblem)
	{
		dismiss();
	}
}
