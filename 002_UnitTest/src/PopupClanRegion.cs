/// <summary>
/// Lists the clan regions to pick from; picking one closes the popup.
/// </summary>
public class PopupClanRegion : PopupScrollable
{
	protected override void fetch_data()
	{
		// Without loaded regions the request is sent and the list fills on its answer.
		if (MonoBehaviourSingleton<ClanManager>.Instance.load_clan_locations())
		{
			on_data_available(MonoBehaviourSingleton<ClanManager>.Instance.ClanRegions);
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		show_loading(true);
		fetch_data();
	}

	protected override void add_listeners()
	{
		base.add_listeners();

		ClanManager.on_clan_regions_loaded_event += on_clan_regions_loaded_listener;
		WidgetScrollableClanRegion.on_clan_region_clicked_event += on_clan_region_clicked_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();

		ClanManager.on_clan_regions_loaded_event -= on_clan_regions_loaded_listener;
		WidgetScrollableClanRegion.on_clan_region_clicked_event -= on_clan_region_clicked_listener;
	}

	private void on_clan_regions_loaded_listener()
	{
		on_data_available(MonoBehaviourSingleton<ClanManager>.Instance.ClanRegions);
	}

	private void on_clan_region_clicked_listener(ClanRegion region)
	{
		dismiss();
	}
}
