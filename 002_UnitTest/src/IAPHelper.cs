/// <summary>
/// Static facade over the IAPManager singleton. The first access through IAPManagerInstance fetches
/// the manager and subscribes private listeners to its events. Those listeners record state in
/// PluginInitialized and IsSaleActive and re-raise each event as a static event for other code. The
/// lookup helpers wrap the manager's offer queries and log an error when a requested offer is not
/// found.
/// </summary>
public static class IAPHelper
{
    public static event System.Action on_initialized_event;

    public static event System.Action<IAPOffer> on_purchase_successful_event;

    public static event System.Action<string> on_purchase_failed_event;

    public static event System.Action<string> on_purchase_initiated_event;

    public static event System.Action <IIAPSale, IIAPSale> on_active_sale_changed_event;

    public static bool PluginInitialized { get; private set; }

    public static bool IsSaleActive {get; private set;}

    /// <summary>
    /// Caches the manager on first use and calls init in the same step; while the cache holds a
    /// manager, init is not called again, so the forwarding listeners are added once.
    /// </summary>
    private static IAPManager IAPManagerInstance 
    {
        get
        {
            if (null == m_iap_manager_instance)
            {
                m_iap_manager_instance = IAPManager.Instance;
                init(m_iap_manager_instance);
            }

            return m_iap_manager_instance; 
        }
    }

    private static IAPManager m_iap_manager_instance = null;

    #region Restore Transactions Success/Failure Events

    /// <summary>
    /// Both accessors ignore the handler, so adding or removing does nothing and subscribers are
    /// never called.
    /// </summary>
    public static event System.Action<string> OnRestoreTransactionsFailedEvent
    {
        add { } remove { }
    }

    public static event System.Action OnRestoreTransactionsFinishedEvent
    {
        add { } remove { }
    }

    #endregion

    //--------------------------------------------------------------------------
    // public functions

    public static bool PurchaseInProgress { get { return IAPManagerInstance.PurchaseInProgress; } }

    private static void init(IAPManager iap_manager)
    {
        iap_manager.on_initialized_event        += on_initialized_listener;    
        iap_manager.on_purchase_successful_event+= on_purchase_successful_listener;
        iap_manager.on_purchase_failed_event    += on_purchase_failed_listener;
        iap_manager.on_purchase_initiated_event += on_purchase_initiated_listener;
        iap_manager.on_active_sale_changed_event+= on_active_sale_changed_listener;
    }
    
    public static void process_sales() 
    {
        IAPManagerInstance.process_sales(); 
    }
    public static void restore_transactions()
    {
        IAPManagerInstance.restore_transactions();
    }

    public static IAPOffer get_offer_by_id(string offer_id)
    {
        var offer = IAPManagerInstance.get_offer_by_offer_id(offer_id);

        if (null == offer)
        {
            UnityEngine.Debug.LogError(string.Format("No offer for {0} in IAPManagerInstance", offer_id));

            return null;
        }

        return offer;
    }

    /// <summary>
    /// The override offer is looked up only when the named offer exists but is disabled and a
    /// non-empty override name is given; its result is returned as is, even null, with no log.
    /// </summary>
    public static IAPOffer get_offer_by_name(string offer_name, string override_name = null)
    {
        var offer = IAPManagerInstance.get_offer_by_name(offer_name);

        if (null == offer)
        {
            UnityEngine.Debug.LogError(string.Format("No offer for {0} in IAPManagerInstance", offer_name));

            return null;
        }

        if (false == offer.OfferEnabled && false == System.String.IsNullOrEmpty(override_name))
        {
            offer = IAPManagerInstance.get_offer_by_name(override_name);
        }

        return offer;
    }
        
    /// <summary>
    /// True only when the regular offer exists and is disabled and the sale offer exists and is
    /// enabled. For example, a disabled base with an enabled sale gives true, while an enabled base
    /// gives false whatever the sale is.
    /// </summary>
    public static bool is_on_sale(string offer_name, string sale_name)
    {
        var offer = IAPManagerInstance.get_offer_by_name(offer_name);

        if (null == offer || true == offer.OfferEnabled)
        {
            return false;
        }

        offer = IAPManagerInstance.get_offer_by_name(sale_name);

        if (null != offer && true == offer.OfferEnabled)
        {
            return true;
        }

        return false;
    }

    //--------------------------------------------------------------------------
    // private functions

    private static void on_initialized_listener()
    {
        // Set before raising the event, so handlers already see the plugin as initialized.
        PluginInitialized = true;

        // Each forwarder checks for subscribers first, because invoking a null event delegate
        // would throw.
        if (null != on_initialized_event)
        {
            on_initialized_event();
        }
    }

    private static void on_purchase_successful_listener(IAPOffer offer)
    {
        if (null != on_purchase_successful_event)
        {
            on_purchase_successful_event(offer);
        }
    }

    private static void on_purchase_failed_listener(string reason)
    {
        if (null != on_purchase_failed_event)
        {
            on_purchase_failed_event(reason);
        }
    }

    private static void on_purchase_initiated_listener(string sku)
    {
        if (null != on_purchase_initiated_event)
        {
            on_purchase_initiated_event(sku);
        }
    }

    private static void on_active_sale_changed_listener(IIAPSale old_sale, IIAPSale new_sale)
    {
        // A non-null new sale marks a sale as active; the flag is set before forwarding so
        // handlers read the updated value.
        IsSaleActive = new_sale == null ? false : true;

        if (null != on_active_sale_changed_event)
        {
            on_active_sale_changed_event(old_sale, new_sale);
        }
    }
}
