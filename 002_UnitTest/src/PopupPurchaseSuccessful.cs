/*
 * Shows a completed premium-currency IAP. A caller sets Pending, and show_if_pending shows it once
 * the loading screen and tutorials are gone; it drops Pending if no premium currency is pending.
 * show fills the amount label, the product widget and at most one of two pack-gift widgets. After
 * the show tweens, input is blocked and flyoffs start, delayed by the tween duration. Pending
 * currency is then consumed, and input returns when the flyoffs end. Dismissing also consumes
 * pending currency.
 */
using UnityEngine;

/// <summary>
/// Description of PopupPurchaseSuccessful.
/// </summary>
public class PopupPurchaseSuccessful : PopupBase
{
	/*============================================================================*/
	/* PUBLIC PROPERTIES                                                          */
	/*============================================================================*/

	public static ProductIAPCurrencyPremium Pending { get; set; }

	/*============================================================================*/
	/* PUBLIC                                                                     */
	/*============================================================================*/

	/// <summary>
	/// If this popup is pending and we can show it, go ahead and do so.
	/// </summary>
	/// <returns>Whether this popup was or will be shown.</returns>
	public static bool show_if_pending()
	{
		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>() == true)
		{
			return false;
		}
		else if (Pending == null || TutorialManager.Instance.is_any_active() == true)
		{
			return false;
		}
		else if (ProductManager.PendingCurrencyPremium == 0)
		{
			Pending = null;
			return false;
		}

		// Pending is passed to show before being cleared, because show needs the product.
		MonoBehaviourSingleton<PopupManager>.Instance.@get<PopupPurchaseSuccessful>().show(Pending);
		Pending = null;

		return true;
	}

	public void show(ProductIAPCurrencyPremium product)
	{
		if (product == null || ProductManager.PendingCurrencyPremium == 0)
		{
			dismiss();
			return;
		}

		m_product_iap = product;

		// Both pack widgets start hidden; a product without a pack gift leaves them that way.
		NGUITools.SetActive(m_widget_pack_02, false);
		NGUITools.SetActive(m_widget_pack_03, false);

		m_label_currency_premium.text = StringDefinitions.build_string(PlayerResourceType.CurrencyPremium, ProductManager.PendingCurrencyPremium, 0, 2);
		m_widget_product_iap.populate(m_product_iap);

		GiftWithPurchase gift = m_product_iap.Gifts.Find(x => x.GiftWithPurchaseType == GiftWithPurchaseType.Pack);

		if (gift != null)
		{
			// NumItems 1 fills the 02 widget and 2 fills the 03 widget; any other count gives both
			// null.
			int num_items = m_product_iap.Gifts.Find(x => x.GiftWithPurchaseType == GiftWithPurchaseType.Pack).NumItems;

			m_widget_pack_02.populate((num_items == 1) ? m_product_iap : null);
			m_widget_pack_03.populate((num_items == 2) ? m_product_iap : null);
		}

		show();
	}

	/*============================================================================*/
	/* PROTECTED                                                                  */
	/*============================================================================*/

	protected override void on_show_tweens_complete()
	{
		base.on_show_tweens_complete();

		m_widget_pack_02.refresh();
		m_widget_pack_03.refresh();

		disable_input(this);

		float delay = UIHelper.get_tween_duration(m_show_tweens);
		// The flyoffs receive the pending amount, which is read here before
		// consume_pending_currency_premium below.
		float flyoff_duration = MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, PlayerResourceType.CurrencyPremium, ProductManager.PendingCurrencyPremium, delay, m_flyoff_origin_currency_premium);

		ProductManager.Instance.consume_pending_currency_premium();

		// Input returns after the duration returned by the flyoff call.
		enable_input(this, flyoff_duration);
	}

	/// <summary>
	/// Called when closing
	/// </summary>
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		m_widget_product_iap.populate(null);
		m_widget_pack_02.populate(null);
		m_widget_pack_03.populate(null);

		// Consuming here too means pending currency is cleared even if the popup closes before
		// on_show_tweens_complete runs.
		ProductManager.Instance.consume_pending_currency_premium();
	}

	/*============================================================================*/
	/* PRIVATE VARIABLES                                                          */
	/*============================================================================*/

	[SerializeField] private WidgetProductIAP m_widget_product_iap = null;
	[SerializeField] private WidgetProductPack m_widget_pack_02 = null;
	[SerializeField] private WidgetProductPack m_widget_pack_03 = null;

	[SerializeField] private UILabel m_label_currency_premium = null;

	[SerializeField] private Transform m_flyoff_origin_currency_premium = null;

	private ProductIAPCurrencyPremium m_product_iap = null;
}
