/*
 * Shows a real-money product. refresh computes the premium amount to show, toggles the VIP, sale
 * and coupon displays, and then calls base.refresh, which ends in this class's set_price_text.
 * on_purchase_click checks connectivity and overflow, subscribes to the IAPHelper events, starts
 * the purchase and raises a static event. The listeners block parent input when a purchase starts.
 * They restore input and unsubscribe on failure, or on success for this widget's offer.
 */
using System;
using UnityEngine;

public class WidgetProductIAP : WidgetProductBase
{
	[SerializeField] protected WidgetProductCoupon m_widget_coupon;
	[SerializeField] protected GameObject m_display_vip;
	[SerializeField] protected UILabel m_label_amount_vip;
	[SerializeField] protected UILabel m_label_appraisal;

	public ProductIAP Product { get { return Data as ProductIAP; } }

	/// <summary>
	/// Static, so subscribers hear clicks from every instance; it is raised only after the purchase
	/// has been started.
	/// </summary>
	public static event Action<WidgetProductIAP> on_purchase_click_event;

	public override bool is_product_valid(ProductBase product)
	{
		return product is ProductIAP;
	}

	public override void refresh()
	{
		// base.refresh runs last here, so the coupon and amount state is set before the button
		// reset and the price text.
		if (Product == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		double amount = 0;

		// current premium currency amount (considering discount gift if applicable)
		if (Product is ProductIAPSubscription)
		{
			// Subscriptions show 30 days' worth, e.g. 100 per day displays 3000.
			amount = CurrencyPremiumSubscription.AmountPerDay * 30;
		}
		else
		{
			amount = Product.get_amount(PlayerResourceType.CurrencyPremium);
		}

		GiftWithPurchase gift = Product.Gifts.Find(x => x.GiftWithPurchaseType == GiftWithPurchaseType.Sale);
		double discount = gift.get_amount(PlayerResourceType.CurrencyPremium);
		// The Sale gift's premium amount is subtracted, e.g. 500 with a sale gift of 100 displays
		// 400 and the sale badge shows 100.
		amount -= discount;

		// display default amount
		if (m_label_amount != null)
		{
			m_label_amount.text = StringDefinitions.build_string(PlayerResourceType.CurrencyPremium, amount);

			// Starts from the default label; the VIP branch below may swap it for the VIP label.
			NGUITools.SetActive(m_label_amount, true);
			NGUITools.SetActive(m_label_amount_vip, false);
		}

		// check VIP discount
		bool is_premium_boosted = MonoBehaviourSingleton<VIPManager>.Instance.CoefficientCurrencyPremium > 0;
		// Boosted whenever the VIP premium coefficient is positive.
		NGUITools.SetActive(m_display_vip, is_premium_boosted);

		// display boosted vip amount
		if (m_label_amount_vip != null && is_premium_boosted)
		{
			// Copies the same text with no multiplication; only which label is visible changes.
			m_label_amount_vip.text = m_label_amount.text;

			NGUITools.SetActive(m_label_amount, false);
			NGUITools.SetActive(m_label_amount_vip, true);
		}

		// display discount
		if (m_display_sale != null)
		{
			// The sale badge is shown only for a valid gift with a positive discount.
			NGUITools.SetActive(m_display_sale, (gift.IsValid && discount > 0));
			// Without includeInactive, GetComponentsInChildren skips inactive objects, so no
			// labels are found when the sale display was just hidden.
			UILabel[] m_labels_discount = m_display_sale.GetComponentsInChildren<UILabel>();
			UIHelper.set_text(m_labels_discount, StringDefinitions.double_to_string(discount));
		}

		// display coupon discount (if applicable)
		// hide buy button if a coupon offer is available -- it now functions as our buy button
		if (m_widget_coupon != null)
		{
			// The `as` cast gives null for non-premium products, so the coupon widget hides itself
			// and the purchase button stays visible.
			m_widget_coupon.populate(Product as ProductIAPCurrencyPremium);
			NGUITools.SetActive(m_button_purchase, m_widget_coupon.CouponType == CouponType.Invalid);
		}

		// StopAllCoroutines inside base.refresh affects only this behaviour, so the coupon's timer
		// keeps running.
		base.refresh();
	}

	public override void on_purchase_click()
	{
		// Offline clicks show the no-internet popup and never start a purchase.
		if (!NetworkStateManager.isConnected)
		{
			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNoInternet>().show(null, UIShowSource.Untracked);
			return;
		}

		// Blocks the purchase when adding the amount would pass int.MaxValue. For example, a
		// product of 1000 allows at most 2,147,482,647 held, so 2,147,483,000 held shows the
		// error.
		if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(Product.PlayerResourceType) >
			(int.MaxValue - Product.get_amount(PlayerResourceType.CurrencyPremium)))
		{
			string description = Localization.Format("DESCRIPTION_PLAYER_RESOURCE_OVERFLOW",
				StringDefinitions.DESCRIPTIONS_PLAYER_RESOURCE[PlayerResourceType.CurrencyPremium]);

			MonoBehaviourSingleton<PopupManager>.Instance.get<PopupGenericMessage>().show(
				Localization.Get("TITLE_ERROR"), description, null, UIShowSource.Untracked);
			return;
		}

		// Subscribes before purchase so that events raised while the purchase runs reach this
		// widget.
		add_listeners();
		purchase();

		if (on_purchase_click_event != null)
		{
			on_purchase_click_event(this);
		}
	}

	protected override void set_price_text()
	{
		if (Product == null)
		{
			return;
		}

		if (m_label_price != null)
		{
			m_label_price.text = Product.DisplayPrice;
		}

		if (m_label_appraisal == null) 
		{
			return;
		}
		
		m_label_appraisal.text = Product.Appraisal;
	}

	void add_listeners()
	{
		// Removing first keeps repeated clicks from subscribing the handlers twice; removing a
		// handler that is not subscribed does nothing.
		remove_listeners();
		
		IAPHelper.on_purchase_failed_event += on_purchase_failed_listener;
		IAPHelper.on_purchase_initiated_event += on_purchase_initiated_listener;
		IAPHelper.on_purchase_successful_event += on_purchase_successful_listener;
	}

	void remove_listeners()
	{
		IAPHelper.on_purchase_failed_event -= on_purchase_failed_listener;
		IAPHelper.on_purchase_initiated_event -= on_purchase_initiated_listener;
		IAPHelper.on_purchase_successful_event -= on_purchase_successful_listener;
	}

	void on_purchase_failed_listener(string sku)
	{
		// Any failure event while subscribed counts, since the sku is not checked.
		remove_listeners();
		m_parent_ui.enable_input(this);
	}

	void on_purchase_initiated_listener(string sku)
	{
		// m_parent_ui comes from populate, so populate must have run before a purchase starts.
		m_parent_ui.disable_input(this);
	}

	void on_purchase_successful_listener(IAPOffer offer)
	{
		// A success for another offer leaves this widget subscribed and its input still blocked.
		if (Product == null || Product.Offer != offer)
		{
			return;
		}

		remove_listeners();
		m_parent_ui.enable_input(this);

		// dismiss shop panel
		if (m_parent_ui is PopupBase)
		{
			// Only a parent that is a PopupBase is dismissed.
			m_parent_ui.dismiss();
		}
	}

	void on_initialized_listener()
	{
		// Unsubscribes itself so the price is refreshed only once, after the plugin becomes ready.
		IAPHelper.on_initialized_event -= on_initialized_listener;
		set_price_text();
	}

	void Awake()
	{
		// When the plugin is already ready, no hook is needed and refresh sets the price text.
		if (!IAPHelper.PluginInitialized)
		{
			IAPHelper.on_initialized_event += on_initialized_listener;
		}
	}
}
