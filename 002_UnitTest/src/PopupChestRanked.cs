using UnityEngine;

/// <summary>
/// A locked ranked chest: start its unlock timer, or open it at once for premium currency.
/// </summary>
public class PopupChestRanked : PopupChestBase
{
	[SerializeField] private Transform m_anchor;
	[SerializeField] private GameObject m_display_unlock_available;
	[SerializeField] private GameObject m_display_unlock_unavailable;
	[SerializeField] private UILabel[] m_label_unlock_cost;

	private ChestRanked m_chest = null;

	/// <summary>
	/// Where a tutorial points while this popup is up.
	/// </summary>
	public Transform Anchor { get { return m_anchor; } }

	public GameObject DisplayUnlockAvailable { get { return m_display_unlock_available; } }

	/// <summary>
	/// Set by a tutorial that leads through the free unlock: back and premium unlock are refused
	/// until the popup is dismissed.
	/// </summary>
	public bool TutorialLocked { get; set; }

	public void show(ChestRanked chest)
	{
		if (chest == null)
		{
			return;
		}

		m_chest = chest;
		m_chest_definition = chest.Definition;

		show();
	}

	public void on_start_unlock_click()
	{
		m_chest.start_unlock_timer();
		dismiss();
	}

	public void on_unlock_premium_click()
	{
		if (TutorialLocked)
		{
			return;
		}

		PlayerResourceChangeData price = new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, m_chest.UnlockCost);
		if (!MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(price))
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().show(price, PlayerResourceSource.Invalid, null, UIShowSource.Untracked, on_unlock_premium_click);
			return;
		}

		m_chest.unlock_premium();
		dismiss();
	}

	public override bool navigate_backwards()
	{
		if (TutorialLocked)
		{
			return false;
		}
		return base.navigate_backwards();
	}

	protected override void refresh()
	{
		base.refresh();

		// Only one ranked chest may unlock at a time.
		bool can_unlock = !MonoBehaviourSingleton<ChestManager>.Instance.IsUnlockingRankedChest;
		NGUITools.SetActive(m_display_unlock_available, can_unlock);
		NGUITools.SetActive(m_display_unlock_unavailable, !can_unlock);
		UIHelper.set_text(m_label_unlock_cost, m_chest.UnlockCost.ToString());
		start_timer();
	}

	protected override void fetch_seconds()
	{
		m_seconds = m_chest.UnlockSecondsRemaining;
	}

	protected override void on_timer_changed()
	{
		UIHelper.set_text(m_label_unlock_cost, m_chest.UnlockCost.ToString());
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		TutorialLocked = false;
	}
}
