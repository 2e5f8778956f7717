/*
 * Shows one shop product inside a scrollable list, and is the base for every product widget type.
 * populate casts the data to ProductBase and hides the whole GameObject when the cast fails.
 * Otherwise it attaches the product's widget, finds the parent UIBase, sets the title and badges,
 * then calls refresh. refresh clears coroutines, re-enables the purchase button and calls
 * set_price_text, which subclasses override. purchase locks the button and buys one unit;
 * confirm_purchase opens a premium confirmation popup that calls purchase when confirmed.
 */
using UnityEngine;

public abstract class WidgetProductBase : WidgetScrollable
{
	/// <summary>
	/// Passed to the product's purchase call as the purchase source; stays Invalid unless set in
	/// the inspector.
	/// </summary>
	[SerializeField]       protected ProductSource m_product_source = ProductSource.Invalid;

	[SerializeField]       protected Transform     m_widget_attach;

	[SerializeField]       protected GameObject    m_display_best_deal;
	[SerializeField]       protected GameObject    m_display_most_popular;
	[SerializeField]       protected GameObject    m_display_sale;

	[SerializeField]       protected UILabel       m_label_title;
	[SerializeField]       protected UILabel       m_label_price;
	[SerializeField]       protected UILabel       m_label_amount;
	[SerializeField]       protected UIButton      m_button_purchase;

	/// <summary>
	/// Looked up again on every populate from the nearest UIBase ancestor; the IAP subclass uses it
	/// to block and restore input.
	/// </summary>
	protected              UIBase                  m_parent_ui;

	/// <summary>
	/// Private, so subclasses reach the product only through Data and cast it to their own type.
	/// </summary>
	ProductBase m_data;
	/// <summary>
	/// Taken from the price label in Awake; null when that label has no UITweener, and then the
	/// unaffordable tween is skipped.
	/// </summary>
	protected UITweener m_tween_unaffordable;

	public virtual UIShowSource ProductShowSource
	{
		get
		{
			return UIShowSource.Untracked;
		}
	}

	public override ISortable Data { get { return m_data; } }
	public Transform TransformPurchase { get { return m_button_purchase.transform; } }
	public Transform TransformWidgetAttach { get { return m_widget_attach; } }

	/// <summary>
	/// Each subclass returns true only for the product type it knows how to render.
	/// </summary>
	public abstract bool is_product_valid(ProductBase product);
	public abstract void on_purchase_click();

	public override void populate(object data)
	{
		// The `as` cast gives null both for null input and for data that is not a ProductBase, so
		// both cases hide the widget.
		m_data = data as ProductBase;
		if (m_data == null)
		{
			// technically this is just for ranking customization
			// we need to disable all widgets, including the base container, which is typically handled by poolManager
			NGUITools.SetActive(gameObject, false);
			return;
		}

		NGUITools.SetActive(gameObject, true);

		UIHelper.attach_widget(m_data.WidgetID, m_widget_attach);
		m_parent_ui = NGUITools.FindInParents<UIBase>(gameObject);

		if (m_label_title != null)
		{
			m_label_title.text = m_data.DisplayName;
		}

		NGUITools.SetActive(m_display_best_deal, m_data.IsBestDeal);
		NGUITools.SetActive(m_display_most_popular, m_data.IsPopular);

		// refresh is virtual, so a subclass's refresh override runs here, before that subclass's
		// own populate code after base.populate.
		refresh();
	}

	public override void refresh()
	{
		// Stops any coroutine started on this behaviour before the state is redrawn.
		StopAllCoroutines();

		if (m_button_purchase != null)
		{
			// Resets availability on each refresh; subclass overrides may overwrite it after
			// calling base.refresh.
			m_button_purchase.IsAvailable = true;
		}

		set_price_text();
	}

	protected virtual void purchase()
	{

		if (m_button_purchase != null)
		{
			m_button_purchase.IsAvailable = false;
			// The button is re-enabled 5 seconds later whatever the purchase outcome, so it cannot
			// start a second purchase in that window.
			GameHelper.wait_to_call(this, () => { m_button_purchase.IsAvailable = true; }, 5f, false);
		}

		// Always buys a quantity of 1.
		m_data.purchase(m_product_source, 1);
	}

	protected virtual void confirm_purchase(PlayerResourceChangeData price)
	{
		string description = Localization.Format("DESCRIPTION_CONFIRM_PURCHASE",
			m_data.DisplayName,
			StringDefinitions.build_string(price));

		// purchase is the confirm callback, so the buy happens only after the player confirms.
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmationPremium>().show(
			Localization.Get("TITLE_PURCHASE"), description, purchase, null, ProductShowSource);
	}

	protected virtual void set_price_text()
	{
		// Only ProductStandard exposes Price here; for other product types the price label is left
		// untouched.
		var product_standard = m_data as ProductStandard;
		if (product_standard == null)
		{
			return;
		}

		// "N0" adds group separators and drops decimals, e.g. 1500 becomes "1,500" under an en-US
		// culture.
		m_label_price.text = product_standard.Price.Amount.ToString("N0");

		if (m_tween_unaffordable != null)
		{
			UIHelper.play_tween(m_tween_unaffordable, !MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(product_standard.Price), false);
		}
	}

	void Awake()
	{
		// m_label_price must be assigned in the inspector because it is dereferenced here.
		m_tween_unaffordable = m_label_price.GetComponent<UITweener>();
	}
}
