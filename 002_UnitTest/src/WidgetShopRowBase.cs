/*
 * Base for pooled shop rows. Awake gathers the product widgets under m_grid, populate fills them
 * from a product group and clears the rest, and refresh and fetch_widget walk the same array.
 */
using UnityEngine;

public abstract class WidgetShopRowBase : ResourceBase
{
    [SerializeField] private UIGrid m_grid;

    /// <summary>
    /// Filled in Awake in the sorted order from get_sorted_components_in_direct_children; widget i
    /// shows product i.
    /// </summary>
    protected WidgetProductBase[] m_widgets_product;

    public virtual void populate (WidgetScrollableShop.WidgetData data)
    {
        if (data == null || data.Products.Count == 0)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }

        NGUITools.SetActive(gameObject, true);
        int products_count = data.Products.Count;
        // Products.Count must not exceed the widget count, since widget i receives product i.
        for (int i = 0; i < products_count; ++i)
        {
            ProductBase product = data.Products[i];
            m_widgets_product[i].populate(product);
        }

        int widgets_count = m_widgets_product.Length;
        // Leftover widgets are given null.
        for (int i = products_count; i < widgets_count; ++i)
        {
            m_widgets_product[i].populate(null);
        }
    }

    public virtual void refresh()
    {
        int count = m_widgets_product.Length;
        for (int i = 0; i < count; ++i)
        {
            m_widgets_product[i].refresh();
        }
    }

    public WidgetProductBase fetch_widget(ProductBase product)
    {
        int count = m_widgets_product.Length;
        for (int i = 0; i < count; ++i)
        {
            // Products are matched by reference. The first widget holding this product is
            // returned, or null if none matches.
            if (m_widgets_product[i].Data as ProductBase == product)
            {
                return m_widgets_product[i];
            }
        }

        return null;
    }

    public virtual void on_products_updated()
    {

    }

    public virtual void on_show_new_products()
    {

    }

    //--------------------------------------------------------------------------
    // unity messages

    protected virtual void Awake()
    {
        m_widgets_product = GameHelperVelrerio.get_sorted_components_in_direct_children<WidgetProductBase>(m_grid, true);
    }
}
