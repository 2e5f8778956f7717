/*
 * Shows one scrollable shop entry from a WidgetData group of products by pooling a row widget
 * whose type follows the first product. populate tears down the previous row, instantiates the
 * matching row under this transform and hands it the data. The other public methods forward to
 * that row. WidgetData collects products and keeps their smallest SortWeight as its sort key and
 * names.
 */
using UnityEngine;
using System.Collections.Generic;

public class WidgetScrollableShop : WidgetScrollable
{
    public const int MAX_PRODUCTS = 6;

    [SerializeField] private GameObject m_display_incent_available;
    [SerializeField] private GameObject m_display_incent_unavailable;
    [SerializeField] private GameObject m_display_special_offer;

    public override ISortable Data { get { return m_data; } }
    private WidgetData m_data;

    private Transform m_transform;

    private WidgetShopRowBase m_widget_row;

    /// <summary>
    /// Chests and standard player resources allow 3 products per row; every other product type
    /// allows MAX_PRODUCTS.
    /// </summary>
    public static int get_max_products<T>() where T : ProductBase
    {
        if (typeof(T) == typeof(ProductChest) || typeof(T) == typeof(ProductStandardPlayerResource))
        {
            return 3;
        }

        return MAX_PRODUCTS;
    }

    public override void populate(object data)
    {
        // Passing the same data object again does nothing, so the row is not rebuilt.
        if (m_data == data)
        {
            return;
        }

        // need to clean up before getting new data so our anchors
        // are freed if needed
        if (m_widget_row != null)
        {
            m_widget_row.return_to_pool();
            m_widget_row = null;
        }
        m_data = data as WidgetData;

        // A null, wrongly typed or empty group hides the entry.
        if (m_data == null || m_data.Products.Count == 0)
        {
            NGUITools.SetActive(gameObject, false);
            return;
        }

        NGUITools.SetActive(gameObject, true);
        NGUITools.SetActive(m_display_incent_available, false);
        NGUITools.SetActive(m_display_incent_unavailable, false);
        NGUITools.SetActive(m_display_special_offer, false);
        // With fewer than MAX_PRODUCTS products the unavailable indicator shows, and the other two
        // displays stay off.
        if (m_data.Products.Count < MAX_PRODUCTS)
        {
            NGUITools.SetActive(m_display_incent_unavailable, true);
        }

        // The first product decides the row type. Any type other than card, chest or premium
        // currency gets the soft-currency row.
        ProductBase representative = m_data.Products[0];

        // instantiate the right type of row
        if (representative is ProductCard)
        {
            m_widget_row = UIPrefabReferences.instantiate<WidgetShopRowCards>(false, m_transform, true);
        }
        else if (representative is ProductChest)
        {
            m_widget_row = UIPrefabReferences.instantiate<WidgetShopRowChests>(false, m_transform, true);
        }
        else if (representative is ProductIAPCurrencyPremium)
        {
            m_widget_row = UIPrefabReferences.instantiate<WidgetShopRowCurrencyPremium>(false, m_transform, true);
        }
        else
        {
            m_widget_row = UIPrefabReferences.instantiate<WidgetShopRowCurrencySoft>(false, m_transform, true);
        }

        // this should never happen..
        if (m_widget_row != null)
        {
            m_widget_row.populate(m_data);
        }
    }

    public override void refresh()
    {
        // only the row has any dynamic state
        if (m_widget_row != null)
        {
            m_widget_row.refresh();
        }
    }

    public void on_products_updated()
    {
        if (m_widget_row != null)
        {
            m_widget_row.on_products_updated();
        }
    }

    public void on_show_new_products()
    {
        if (m_widget_row != null)
        {
            m_widget_row.on_show_new_products();
        }
    }

    public WidgetProductBase fetch_widget(ProductBase product)
    {
        if (m_widget_row != null)
        {
            return m_widget_row.fetch_widget(product);
        }

        return null;
    }

    //--------------------------------------------------------------------------
    // unity messages

    private void Awake()
    {
        m_transform = transform;
    }

    //--------------------------------------------------------------------------
    //--------------------------------------------------------------------------

    public class WidgetData : ISortable
    {
        public List<ProductBase> Products { get; private set; }
        public string DisplayName { get; private set; }
        public string ObjectName { get; private set; }
        public int SortWeight { get; private set; }

        public WidgetData()
        {
            // Starting at int.MaxValue lets the first added product set the weight.
            SortWeight = int.MaxValue;
        }

        public void add_product(ProductBase product)
        {
            if (Products == null)
            {
                // The list is created on the first add with capacity 3 (MAX_PRODUCTS / 2), so
                // Products is null until then.
                Products = new List<ProductBase>(MAX_PRODUCTS / 2);
            }

            Products.Add(product);
            // SortWeight ends as the minimum over all added products. Adding weights 5 then 3
            // gives 3, and DisplayName and ObjectName both become "3".
            for (int i = 0; i < Products.Count; ++i)
            {
                SortWeight = Mathf.Min(SortWeight, product.SortWeight);
            }

            DisplayName = ObjectName = SortWeight.ToString();
        }
    }
}
