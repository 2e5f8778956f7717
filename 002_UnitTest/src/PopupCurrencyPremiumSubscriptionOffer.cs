using UnityEngine;

/// <summary>
/// Offers the premium currency subscription; the product widget in the prefab makes the purchase.
/// </summary>
public class PopupCurrencyPremiumSubscriptionOffer : PopupBase
{
	[SerializeField] private WidgetProductIAP m_widget_product;

	protected override void on_show_start()
	{
		base.on_show_start();

		m_widget_product.populate(MonoBehaviourSingleton<ProductManager>.Instance.get_product(ProductIAPSubscription.Variant.CurrencyPremiumA));
	}
}
