/*
 * Extends the IAP widget for pack offers. refresh requires a Pack gift and switches between the
 * starter-pack and default displays. It then hides every sub-widget before filling one shop widget
 * per gifted product and one resource widget per gift resource. It refreshes the info widget and
 * repositions the grid. set_price_text mirrors the price into a bubble.
 */
using UnityEngine;

public class WidgetProductPack : WidgetProductIAP
{
	[SerializeField] private UILabel m_label_price_bubble;
	[SerializeField] private UILabel m_label_timer;
	
	[SerializeField] private GameObject m_display_default;
	[SerializeField] private GameObject m_display_starter_pack;
	[SerializeField] private GameObject m_speech_bubble;
		
	[SerializeField] private UIGrid m_grid;

	[SerializeField] private WidgetProductInfo m_widget_product_info;
	[SerializeField] private WidgetPlayerResourceChangeData[] m_widget_player_resource_change_data;
	[SerializeField] private WidgetProductShop[] m_widget_product_shop;

	public override void refresh()
	{
		// base.refresh hides the widget and returns on a null Product, but this method still runs,
		// so it checks again.
		base.refresh();

		if (Product == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		var gift = Product.Gifts.Find(x => x.GiftWithPurchaseType == GiftWithPurchaseType.Pack);
		if (gift == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		ProductIAPCurrencyPremium product = Product as ProductIAPCurrencyPremium;
		// Only premium currency products flagged IsStarterPack count as starter packs.
		bool starter_pack = (product != null) && product.IsStarterPack;

		NGUITools.SetActive(m_display_starter_pack, starter_pack);
		// The default display shows when there is no starter display or when the starter display
		// is not active itself.
		NGUITools.SetActive(m_display_default, (m_display_starter_pack == null) || !m_display_starter_pack.activeSelf);
		// Every entry is hidden first so that entries beyond this pack's contents do not keep
		// showing earlier data.
		NGUITools.SetActive(m_widget_player_resource_change_data, false);
		NGUITools.SetActive(m_widget_product_shop, false);
		NGUITools.SetActive(gameObject, true);

		if (m_label_timer != null)
		{
			// Starter packs count down their own time; other packs use the shared pack time.
			m_label_timer.text = StringDefinitions.build_timer(starter_pack ? StarterPack.SecondsRemaining : MonoBehaviourSingleton<ProductManager>.Instance.SecondsRemainingPacks);
		}

		// for each product in this pack, assign values
		int cur_index = 0;
		// There is no length check here, so m_widget_product_shop needs at least as many entries
		// as the pack has products.
		foreach (var pair in gift.Products)
		{
			m_widget_product_shop[cur_index++].populate(pair.Key);
		}

		// Bounded by both counts, so resources beyond the available widgets are not shown.
		for (int i = 0; i < gift.PlayerResources.Count && i < m_widget_player_resource_change_data.Length; i++)
		{
			m_widget_player_resource_change_data[i].populate(gift.PlayerResources[i], false);
		}
		
		// refresh product info
		if (m_widget_product_info != null)
		{
			// Dismissed before repopulating; the Pack gift is known to exist here, so populate
			// fills the label.
			m_widget_product_info.dismiss();
			m_widget_product_info.populate(Product);
		}

		// reposition grid
		if (m_grid != null)
		{
			m_grid.Reposition();
		}
	}

	protected override void set_price_text()
	{
		base.set_price_text();

		if (m_label_price_bubble != null)
		{
			// Copies the text that the IAP override just took from DisplayPrice.
			m_label_price_bubble.text = m_label_price.text;
		}

		if (m_label_appraisal != null)
		{
			// The speech bubble is visible only when the appraisal text is non-empty.
			NGUITools.SetActive(m_speech_bubble, !string.IsNullOrEmpty(m_label_appraisal.text));
		}
		else
		{
			NGUITools.SetActive(m_speech_bubble, false);
		}
	}
}
