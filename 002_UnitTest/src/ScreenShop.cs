/*
 * Shows the shop. Products from ProductManager are grouped into scrollable entries, sorted by
 * weight and listed, or a locked view is shown instead when IsLocked is set. refresh chooses
 * between a refetch and a plain redraw using a dirty flag, which is set by each show, by timer
 * completion, by product updates and by purchases. The show overloads record one target (a
 * substring, an IAP variant or a player-resource variant), and snap_to_target resolves it to an
 * entry and then clears it. A purchase remembers the bought product's entry so the next refresh
 * keeps the view there, and standard purchases play resource flyoffs while input is disabled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Zoo;

public class ScreenShop : ScreenScrollable
{
	#region Static Properties

	/// <summary>
	/// Static, so every shop instance shows the locked or unlocked parent from the same flag; it is
	/// read on each refresh and in snap_to_target.
	/// </summary>
	public static bool IsLocked { get; set; }

	#endregion

	[SerializeField]
	private GameObject m_parent_locked;

	[SerializeField]
	private GameObject m_parent_unlocked;

	/// <summary>
	/// True when the next refresh must refetch products instead of only redrawing; cleared in
	/// on_data_available.
	/// </summary>
	private bool m_is_data_dirty = false;
	/// <summary>
	/// Entry to return to on the next refresh, set when a product is bought and consumed once Data
	/// exists.
	/// </summary>
	private ISortable m_snap_data = null;
	/// <summary>
	/// The show overloads set at most one of these three targets; Invalid or an empty string means
	/// no target.
	/// </summary>
	private ProductIAPCurrencyPremium.Variant m_target_variant_iap = ProductIAPCurrencyPremium.Variant.Invalid;
	private ProductStandardPlayerResource.Variant m_target_variant_player_resource = ProductStandardPlayerResource.Variant.Invalid;
	private string m_target_sub_string = string.Empty;

	#region Base Overrides

	public override bool navigate_backwards()
	{
		// Backward navigation is refused while input is disabled.
		return !InputDisabled;
	}

	public override void on_offer_wall_click()
	{
		dismiss();
		base.on_offer_wall_click();
	}

	/// <summary>
	/// Shows screen and snaps to target product.
	/// </summary>
	public void show(string product_sub_string, UIShowSource source)
	{
		m_target_sub_string = product_sub_string;
		m_target_variant_iap = ProductIAPCurrencyPremium.Variant.Invalid;
		m_target_variant_player_resource = ProductStandardPlayerResource.Variant.Invalid;

		// A null or empty substring dismisses the screen instead of showing it.
		if (string.IsNullOrEmpty(m_target_sub_string))
		{
			dismiss();
			return;
		}

		// need to refresh instead
		if (IsShowing)
		{
			// Already visible: only snap, because on_show_start, which also snaps, will not run
			// again.
			snap_to_target();
		}
		else
		{
			show(source);
		}
	}

	/// <summary>
	/// Shows screen and snaps to target product.
	/// </summary>
	public void show(ProductIAPCurrencyPremium.Variant variant, UIShowSource source)
	{
		m_target_sub_string = string.Empty;
		m_target_variant_iap = variant;
		m_target_variant_player_resource = ProductStandardPlayerResource.Variant.Invalid;

		// need to refresh instead
		if (IsShowing)
		{
			snap_to_target();
		}
		else
		{
			show(source);
		}
	}

	/// <summary>
	/// Shows screen and snaps to target product.
	/// </summary>
	public void show(ProductStandardPlayerResource.Variant variant, UIShowSource source)
	{
		m_target_sub_string = string.Empty;
		m_target_variant_player_resource = variant;
		m_target_variant_iap = ProductIAPCurrencyPremium.Variant.Invalid;

		// need to refresh instead
		if (IsShowing)
		{
			snap_to_target();
		}
		else
		{
			show(source);
		}
	}

	public override void refresh()
	{
		// The locked and unlocked views are toggled first; nothing else happens while locked.
		NGUITools.SetActive(m_parent_locked, IsLocked);
		NGUITools.SetActive(m_parent_unlocked, !IsLocked);

		if (!IsLocked) // only refresh when not locked
		{
			int snap_index = -1;

			if (m_scrollable_base.Data != null)
			{
				// Picks the position to restore: the purchased entry if there is one, else the
				// entry nearest the view. IndexOf gives -1 when nothing is found, which turns off
				// the later snap.
				snap_index = Array.IndexOf(m_scrollable_base.Data, m_snap_data ?? m_scrollable_base.ClosestData);
				m_snap_data = null;
			}

			// 'm_is_data_dirty' flag helps to determine whether the offers need to be fetched or not
			// there is the situation where the dirty flag is false despite a change in the offers, this catches those cases too
			if (m_is_data_dirty || m_scrollable_base.Data == null || m_scrollable_base.Data.Length == 0)
			{
				// A refetch can finish later, so the index is also passed along to snap after the
				// new data arrives.
				fetch_data(snap_index);
			}
			else
			{
				m_scrollable_base.refresh();
			}

			// Starts the countdown when no seconds remain.
			if (m_seconds <= 0)
			{
				start_timer();
			}

			// if there is a closest data set or has become dirty, snap to the index
			if (ListExtensions.is_index_valid(m_scrollable_base.Data, snap_index))
			{
				// Snaps against whatever Data holds now, so the view keeps its place even before a
				// pending fetch finishes.
				m_scrollable_base.snap_to_data(m_scrollable_base.Data[snap_index]);
			}
		}
	}

	protected override void on_data_available(ISortable[] data)
	{
		base.on_data_available(data);
		// Cleared after the rebuild, so refreshes only redraw until something marks the data dirty
		// again.
		m_is_data_dirty = false;

		if (m_seconds <= 0)
		{
			start_timer();
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();

		// Each show forces a refetch, and the snap follows refresh so targets are looked up in the
		// current data.
		m_is_data_dirty = true;
		refresh();
		snap_to_target();

		// hax : present the new products after all screen transitions have completed
		GameHelper.wait_to_call_while(this, on_show_new_products, () => MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning);

		MonoBehaviourSingleton<NoticeManager>.Instance.LastShopCardsNoticeTime = Main.CurrentTime;
	}

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();

		// Clears the variant targets so a later show without a target does not snap to an old one.
		m_target_variant_iap = ProductIAPCurrencyPremium.Variant.Invalid;
		m_target_variant_player_resource = ProductStandardPlayerResource.Variant.Invalid;

		//mark all the products as available
		if (m_scrollable_base.Data == null)
		{
			return;
		}
		
		// sets WasAvailable to true for currently available products
		for (int i = 0; i < m_scrollable_base.Data.Length; ++i)
		{
			// Marks every ProductShop in the current entries as WasAvailable; other product types
			// are left unchanged.
			var data = m_scrollable_base.Data[i] as WidgetScrollableShop.WidgetData;
			for (int j = 0; j < data.Products.Count; ++j)
			{
				var product = data.Products[j] as ProductShop;
				if (product != null)
				{
					product.WasAvailable = true;
				}
			}
		}
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		ProductManager.on_products_updated_event += on_products_updated_listener;
		PlayerResource.on_currency_premium_changed_event += on_currency_premium_changed_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		ProductManager.on_products_updated_event -= on_products_updated_listener;
		PlayerResource.on_currency_premium_changed_event -= on_currency_premium_changed_listener;
	}

	protected override void Awake()
	{
		base.Awake();
		// Subscribed in Awake rather than in add_listeners, so the listener also runs while the
		// screen is hidden, where it only records the snap entry.
		ProductBase.on_purchased_event += on_purchased_listener;
	}

	#endregion

	#region Timer

	protected override void on_timer_changed()
	{
		base.on_timer_changed();

		// Each timer change refetches only if something marked the data dirty since the last
		// fetch.
		if (m_is_data_dirty)
		{
			refresh();
		}
	}

	protected override void fetch_seconds()
	{
		// The countdown follows the pack seconds remaining in ProductManager.
		m_seconds = MonoBehaviourSingleton<ProductManager>.Instance.SecondsRemainingPacks;
	}

	protected override void on_timer_complete()
	{
		base.on_timer_complete();
		// When the countdown ends, the offers are refetched.
		m_is_data_dirty = true;
		refresh();
	}

	#endregion

	#region Fetch View Data

	protected override void fetch_data()
	{
		StartCoroutine(fetch_data_coroutine());
	}

	private void fetch_data(int snap_index)
	{
		StartCoroutine(fetch_data_coroutine(snap_index));
	}

	/// <summary>
	/// Groups the available products of one type, in list order, into entries holding at most
	/// get_max_products&lt;T&gt;() each and appends them to data. Example: 5 available products
	/// with a maximum of 2 give entries of 2, 2 and 1. Unavailable products are skipped, and no
	/// entry is made when none are available.
	/// </summary>
	private void fetch_data<T>(List<T> products, List<WidgetScrollableShop.WidgetData> data) where T : ProductStandard
	{
		WidgetScrollableShop.WidgetData widget_data = null;

		for (int i = products.Count, j = 0; j < i; ++j)
		{
			var product = products[j];

			if (!product.IsAvailable)
			{
				continue;
			}

			if (widget_data == null)
			{
				widget_data = new WidgetScrollableShop.WidgetData();
			}

			widget_data.add_product(product);

			// check if widget is full
			if (widget_data.Products.Count == WidgetScrollableShop.get_max_products<T>())
			{
				data.Add(widget_data);
				widget_data = null;
			}
		}

		// add the last, maybe, non-full widget
		if (widget_data != null)
		{
			data.Add(widget_data);
		}
	}

	#endregion

	#region Callbacks

	private void on_show_new_products()
	{
		for (int i = 0; i < m_scrollable_base.Widgets.Length; ++i)
		{
			var widget = m_scrollable_base.Widgets[i] as WidgetScrollableShop;
			widget.on_show_new_products();
		}
	}

	/// <summary>
	/// Resolves the stored target to an entry, clears all targets so each applies once, and snaps
	/// on the next frame. The substring wins over the IAP variant, which wins over the resource
	/// variant; with no match, target_data stays null and that is what reaches snap_to_data.
	/// </summary>
	private void snap_to_target()
	{
		if (IsLocked)
		{
			return;
		}

		WidgetScrollableShop.WidgetData target_data = null;

		if (!string.IsNullOrEmpty(m_target_sub_string))
		{
			target_data = get_data(m_target_sub_string);
		}
		else if (m_target_variant_iap != ProductIAPCurrencyPremium.Variant.Invalid)
		{
			target_data = get_data(m_target_variant_iap);
		}
		else if (m_target_variant_player_resource != ProductStandardPlayerResource.Variant.Invalid)
		{
			target_data = get_data(m_target_variant_player_resource);
		}

		m_target_sub_string = string.Empty;
		m_target_variant_iap = ProductIAPCurrencyPremium.Variant.Invalid;
		m_target_variant_player_resource = ProductStandardPlayerResource.Variant.Invalid;

		// bypass a Unity bug where snapping needs to occur on a new frame.
		GameHelper.wait_to_call(this, () =>
		{
			m_scrollable_base.snap_to_data(target_data);
		});
	}

	/// <summary>
	/// Matches by reference: returns the first entry holding this exact product instance, or null.
	/// </summary>
	private WidgetScrollableShop.WidgetData get_data(ProductBase product)
	{
		if (m_scrollable_base.Data == null)
		{
			return null;
		}

		for (int i = 0; i < m_scrollable_base.Data.Length; ++i)
		{
			var data = m_scrollable_base.Data[i] as WidgetScrollableShop.WidgetData;

			for (int j = 0; j < data.Products.Count; ++j)
			{
				if (data.Products[j] == product)
				{
					return data;
				}
			}
		}
		return null;
	}

	private WidgetScrollableShop.WidgetData get_data(ProductIAPCurrencyPremium.Variant variant)
	{
		if (m_scrollable_base.Data == null)
		{
			return null;
		}
		
		for (int i = 0; i < m_scrollable_base.Data.Length; ++i)
		{
			var data = m_scrollable_base.Data[i] as WidgetScrollableShop.WidgetData;
			
			for (int j = 0; j < data.Products.Count; ++j)
			{
				var product = data.Products[j] as ProductIAPCurrencyPremium;
				if (product != null && product.ProductVariant == variant)
				{
					return data;
				}
			}
		}
		return null;
	}

	private WidgetScrollableShop.WidgetData get_data(ProductStandardPlayerResource.Variant variant)
	{
		if (m_scrollable_base.Data == null)
		{
			return null;
		}
		
		for (int i = 0; i < m_scrollable_base.Data.Length; ++i)
		{
			var data = m_scrollable_base.Data[i] as WidgetScrollableShop.WidgetData;
			
			for (int j = 0; j < data.Products.Count; ++j)
			{
				var product = data.Products[j] as ProductStandardPlayerResource;
				if (product != null && product.ProductVariant == variant)
				{
					return data;
				}
			}
		}
		return null;
	}

	private WidgetScrollableShop.WidgetData get_data(string sub_string)
	{
		if (m_scrollable_base.Data == null)
		{
			return null;
		}

		for (int i = 0; i < m_scrollable_base.Data.Length; ++i)
		{
			var data = m_scrollable_base.Data[i] as WidgetScrollableShop.WidgetData;

			for (int j = 0; j < data.Products.Count; ++j)
			{
				var product_iap = data.Products[j] as ProductIAPCurrencyPremium;
				if (product_iap != null)
				{
					// Matches when the substring appears in the variant's EnumCache string, the
					// offer name or the offer ID; string.Contains compares case-sensitively.
					if (EnumCache.PRODUCT_IAP_CURRENCY_PREMIUM_VARIANT[product_iap.ProductVariant].Contains(sub_string) ||
					    product_iap.Offer.Name.Contains(sub_string) ||
					    product_iap.Offer.OfferID.Contains(sub_string))
					{
						return data;
					}
				}

				var product_player_resource = data.Products[j] as ProductStandardPlayerResource;
				if (product_player_resource != null &&
					EnumCache.PRODUCT_STANDARD_PLAYER_RESOURCE[product_player_resource.ProductVariant].Contains(sub_string))
				{
					return data;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Asks each widget for the product's widget and returns the first one found, or null.
	/// </summary>
	private WidgetProductBase fetch_widget(ProductBase product)
	{
		for (int i = 0; i < m_scrollable_base.Widgets.Length; ++i)
		{
			var widget = m_scrollable_base.Widgets[i] as WidgetScrollableShop;
			var result = widget.fetch_widget(product);

			if (result != null)
			{
				return result;
			}
		}

		return null;
	}

	private IEnumerator fetch_data_coroutine(int snap_index = -1)
	{
		// The loading displays stay on while ProductManager finishes setup; on_data_available
		// hides them.
		if (!MonoBehaviourSingleton<ProductManager>.Instance.IsSetup)
		{
			show_loading(true);

			while (!MonoBehaviourSingleton<ProductManager>.Instance.IsSetup)
			{
				yield return null;
			}
		}

		var products_card = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_card();
		var products_chest = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_chest();
		var products_currency_soft = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products(PlayerResourceType.CurrencySoft);
		var products_iap = MonoBehaviourSingleton<ProductManager>.Instance.get_available_products_iap_currency_premium();

		// The capacity is only an initial size; the list grows as entries are added.
		var data = new List<WidgetScrollableShop.WidgetData>(products_iap.Count + products_currency_soft.Count);

		// Cards, chests and soft-currency products are grouped first; the weight sort below
		// decides the final order.
		fetch_data(products_card, data);
		fetch_data(products_chest, data);
		fetch_data(products_currency_soft, data);

		WidgetScrollableShop.WidgetData widget_data = null;

		// Premium-currency IAP products are grouped like the others, except that a pack or starter
		// pack closes its entry at once. Example: a normal product followed by a pack end up
		// together in one entry, and the next product starts a new one.
		for (int i = 0, j = products_iap.Count; i < j; ++i)
		{
			var product = products_iap[i];

			if (!product.IsAvailable) // skip non-available product
			{
				continue;
			}

			if (widget_data == null) // create new widget data
			{
				widget_data = new WidgetScrollableShop.WidgetData();
			}

			widget_data.add_product(product);

			// if the widget data's info card is full or this is a pack product, add it to the data collection
			if (widget_data.Products.Count == WidgetScrollableShop.get_max_products<ProductIAPCurrencyPremium>() ||
				product.IsPack ||
				product.IsStarterPack)
			{
				data.Add(widget_data);
				widget_data = null;
			}
		}

		// Entries are sorted by SortType.Weight before reaching the scrollable, so snap indices
		// refer to the sorted order.
		SortingHelper.sort(data, SortType.Weight, true);

		on_data_available(data.ToArray());

		// if there is a closest data set or has become dirty, snap to the index
		if (ListExtensions.is_index_valid(m_scrollable_base.Data, snap_index))
		{
			m_scrollable_base.snap_to_data(m_scrollable_base.Data[snap_index]);
		}
	}

	/// <summary>
	/// Waits a frame on each side of the standard-product flyoff, then forces a refetch so the
	/// purchase shows in the list.
	/// </summary>
	private IEnumerator on_purchased_coroutine(ProductBase product)
	{
		// wait for the transaction to complete
		yield return null;

		if (product is ProductStandard)
		{
			yield return StartCoroutine(product_standard_coroutine(product as ProductStandard));
		}

		// wait for the transaction to complete
		yield return null;

		m_is_data_dirty = true;
		refresh();
	}

	// pass the memory reference in attempt to avoid a deferred product change
	private IEnumerator product_standard_coroutine(ProductStandard product_standard)
	{
		if (product_standard == null)
		{
			yield break;
		}

		// We need to keep a ref to the WidgetProductInfo, since the product will get removed from our scrollable
		// when on_products_updated_event fires. Collect it here before the event.
		WidgetProductBase widget_product = fetch_widget(product_standard);

		// Without a widget for the product there is no flyoff anchor, so nothing is shown.
		if (widget_product == null)
		{
			yield break;
		}

		ProductShop product_shop = product_standard as ProductShop;
		var product_standard_player_resource = product_standard as ProductStandardPlayerResource;

		PlayerResourceType player_resource_type;
		double amount;

		// ProductShop gives the resource type and amount directly, while
		// ProductStandardPlayerResource holds them in its Amount; any other standard product gets
		// no flyoff.
		if (product_shop != null)
		{
			player_resource_type = product_shop.PlayerResourceType;
			amount = product_shop.Amount;
		}
		else if (product_standard_player_resource != null)
		{
			player_resource_type = product_standard_player_resource.Amount.PlayerResourceType;
			amount = product_standard_player_resource.Amount.Amount;
		}
		else
		{
			yield break;
		}

		// we have to block any input, by now it is possible that the products have been updated
		float delay = MonoBehaviourSingleton<FlyoffManager>.Instance
			.show_popup_resource_flyoffs(this, player_resource_type, amount, 0f, widget_product.TransformWidgetAttach);

		// Input stays disabled for the flyoff delay returned by FlyoffManager, then is enabled
		// again.
		disable_input(this);

		yield return new WaitForSeconds(delay);

		enable_input(this);
	}

	private void on_products_updated_listener()
	{
		// Product updates always refetch, then let each widget react.
		m_is_data_dirty = true;
		refresh();

		for (int i = 0; i < m_scrollable_base.Widgets.Length; ++i)
		{
			var widget = m_scrollable_base.Widgets[i] as WidgetScrollableShop;
			widget.on_products_updated();
		}
	}

	private void on_currency_premium_changed_listener(int amount, int delta, PlayerResourceSource source)
	{
		// Premium currency changes only call refresh and do not set the dirty flag themselves.
		refresh();
	}

	private void on_purchased_listener(ProductBase product, ProductSource source)
	{
		// Stored before the IsShowing check, so a purchase made while hidden still selects the
		// snap entry for the next refresh.
		m_snap_data = get_data(product);

		if (!IsShowing)
		{
			return;
		}

		StartCoroutine(on_purchased_coroutine(product));
	}

	#endregion
}
