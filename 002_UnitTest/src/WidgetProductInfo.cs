/*
 * Fills a label with one line per item in an IAP product's Pack gift: first the premium amount,
 * then each gift resource, then each gifted product's name. The label is left untouched when the
 * product has no Pack gift.
 */
using UnityEngine;

public class WidgetProductInfo : WidgetFeatureInfo
{
	[SerializeField]
	private UILabel m_label_product_info;

	public void populate(ProductIAP product)
	{
		// Only the first Pack gift in the list is used.
		var gift = product.Gifts.Find(x => x.GiftWithPurchaseType == GiftWithPurchaseType.Pack);
		if (gift == null)
		{
			return;
		}

		System.Text.StringBuilder product_info = new System.Text.StringBuilder();
		product_info.AppendLine(StringDefinitions.build_string(PlayerResourceType.CurrencyPremium, product.get_amount(PlayerResourceType.CurrencyPremium, true)));
		for (int i = 0; i < gift.PlayerResources.Count; i++)
		{
			product_info.AppendLine(StringDefinitions.build_string(gift.PlayerResources[i]));
		}
		foreach (var pair in gift.Products)
		{
			product_info.AppendLine(pair.Key.DisplayName);
		}
		// Trim drops the trailing newline that the last AppendLine leaves.
		m_label_product_info.text = product_info.ToString().Trim();
	}
}
