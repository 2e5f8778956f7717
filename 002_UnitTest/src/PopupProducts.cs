/*
 * Base for popups that fill a set of product widgets. On show and on timer completion, it re-reads
 * the widget children under the parent. It then calls the subclass's fetch_products, which must
 * fill m_products. Products are paired with widgets in order, and any widget left without a
 * product is hidden.
 */
using UnityEngine;

/// <summary>
/// Description of PopupProducts.
/// </summary>
public abstract class PopupProducts : PopupBase
{
	/*============================================================================*/
	/* PROTECTED                                                                  */
	/*============================================================================*/

	protected abstract void fetch_products();

	protected virtual void fetch_widgets_product()
	{
		// Widgets are re-read on every refresh, so the current direct children under the parent
		// are always used.
		m_widgets_product = m_widget_product_parent.get_sorted_components_in_direct_children<WidgetProductBase>();
	}

	protected virtual void refresh_widgets_product()
	{
		fetch_widgets_product();
		fetch_products();

		int product_index = 0;

		for (int widget_index = 0; widget_index < m_widgets_product.Length; ++widget_index)
		{
			// A widget that rejects the current product is hidden, and the same product is offered
			// to the next widget, because product_index advances only on a match. For example,
			// with products [A, B] and widgets [w1 rejects A, w2, w3], w1 is hidden, w2 gets A and
			// w3 gets B.
			bool is_product_valid = m_products.is_index_valid(product_index) == true && m_widgets_product[widget_index].is_product_valid(m_products[product_index]) == true;

			if (is_product_valid == true)
			{
				m_widgets_product[widget_index].populate(m_products[product_index++]);
			}
			else
			{
				NGUITools.SetActive(m_widgets_product[widget_index], false);
			}
		}
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		refresh_widgets_product();
	}

	protected override void on_timer_complete()
	{
		base.on_timer_complete();
		refresh_widgets_product();
	}

	/// <summary>
	/// Linear search comparing each widget's Data by reference; returns null when no widget holds
	/// the product.
	/// </summary>
	protected WidgetProductBase fetch_widget(ProductBase product)
	{
		for (int widget_index = 0; widget_index < m_widgets_product.Length; ++widget_index)
		{
			if (m_widgets_product[widget_index].Data == product)
			{
				return m_widgets_product[widget_index];
			}
		}

		return null;
	}

	/*============================================================================*/
	/* PRIVATE VARIABLES														  */
	/*============================================================================*/

	[SerializeField] private Transform m_widget_product_parent = null;

	protected ProductBase[] m_products = null;
	private WidgetProductBase[] m_widgets_product = null;
}
