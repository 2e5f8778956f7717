/*
 * Instance loads the store configuration lazily, and initialize subscribes to the billing plugin
 * and receipt events before starting billing setup. Once billing is supported, inventory is
 * queried for every offer id. The first successful answer fills offer prices, turns held purchases
 * into receipts, applies the sale state and raises on_initialized_event. Purchases run one at a
 * time: PurchaseInProgress refuses a second until the plugin reports success or failure. An offer
 * unlocks and is consumed only when IAPReceiptManager reports its receipt validated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Prime31;
using UnityEngine;

/// <summary>
/// The store: offers (from this asset in Resources), purchases through Google Play billing, and
/// the receipts those purchases leave until the game server consumes them.
/// </summary>
public class IAPManager : ScriptableObject
{
	public const string ASSET_FILE_NAME = "IAPManager";

	[SerializeField] private string m_public_key = string.Empty;
	[SerializeField] private List<IAPOffer> m_offers = new List<IAPOffer>();

	public event Action on_initialized_event = null;
	public event Action<IAPOffer> on_purchase_successful_event = null;
	public event Action<string> on_purchase_failed_event = null;
	public event Action<string> on_purchase_initiated_event = null;
	public event Action<IIAPSale, IIAPSale> on_active_sale_changed_event = null;

	private static IAPManager s_instance = null;

	/// <summary>
	/// Kept apart from IsInitialized, which becomes true only after the first successful inventory
	/// query, so a repeated call before that still returns early.
	/// </summary>
	private bool m_is_initialize_called = false;
	/// <summary>
	/// The sale last applied by process_sales, compared by reference to notice a change.
	/// </summary>
	private IIAPSale m_active_sale = null;

	/// <summary>
	/// Without the asset the store has no offers.
	/// </summary>
	public static IAPManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				s_instance = Resources.Load(ASSET_FILE_NAME) as IAPManager;
				if (s_instance == null)
				{
					// Fallback with an empty offer list, so lookups return null and inventory
					// queries carry no ids.
					s_instance = new IAPManager();
				}
			}
			return s_instance;
		}
	}

	public bool IsInitialized { get; private set; }
	public bool PurchaseInProgress { get; private set; }

	public List<string> all_valid_unconsumed_receipt_ids
	{
		get { return Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts.Select(x => x.receipt_id).ToList(); }
	}

	/// <summary>
	/// Connects to the billing service; on_initialized_event follows once it has listed the
	/// products.
	/// </summary>
	public void initialize(bool debug_mode)
	{
		if (m_is_initialize_called)
		{
			return;
		}
		m_is_initialize_called = true;

		GoogleIABManager.billingSupportedEvent += on_billing_supported_listener;
		GoogleIABManager.billingNotSupportedEvent += on_billing_not_supported_listener;
		GoogleIABManager.queryInventorySucceededEvent += on_query_inventory_succeeded_listener;
		GoogleIABManager.queryInventoryFailedEvent += on_query_inventory_failed_listener;
		GoogleIABManager.purchaseSucceededEvent += on_purchase_succeeded_listener;
		GoogleIABManager.purchaseFailedEvent += on_purchase_failed_listener;
		// The validated-receipt listener is attached before pending receipts are checked, two
		// lines below.
		IAPReceiptManager.on_receipt_validated_event += on_receipt_validated_listener;

		GoogleIAB.init(m_public_key);
		Singleton<IAPReceiptManager>.Instance.validate_pending_receipts();
	}

	public IAPOffer get_offer_by_name(string offer_name)
	{
		return m_offers.Find(x => x.Name == offer_name);
	}

	public IAPOffer get_offer_by_offer_id(string offer_id)
	{
		return m_offers.Find(x => x.OfferID == offer_id);
	}

	public void purchase(IAPOffer offer, Dictionary<string, string> metric_parameters)
	{
		// A second purchase fails at once through on_purchase_failed_event; only the plugin's
		// success or failure callback clears the flag.
		if (PurchaseInProgress)
		{
			if (on_purchase_failed_event != null)
			{
				on_purchase_failed_event("Another purchase is in progress");
			}
			return;
		}
		PurchaseInProgress = true;
		if (on_purchase_initiated_event != null)
		{
			on_purchase_initiated_event(offer.OfferID);
		}
		// Metric parameters travel as the purchase's developer payload in JSON; null gives an
		// empty payload.
		string payload = metric_parameters == null ? string.Empty : ((IDictionary)metric_parameters).to_json();
		GoogleIAB.purchaseProduct(offer.OfferID, payload);
	}

	/// <summary>
	/// Purchases the store still holds come back as receipts.
	/// </summary>
	public void restore_transactions()
	{
		// This is the same query as at startup. Once initialized, its answer only refreshes prices
		// and adds receipts.
		GoogleIAB.queryInventory(m_offers.Select(x => x.OfferID).ToArray());
	}

	public void delete_receipts(List<string> receipt_ids)
	{
		Singleton<IAPReceiptManager>.Instance.delete_receipts(receipt_ids);
	}

	/// <summary>
	/// While the premium currency sale runs its sale offers are enabled and the regular offers they
	/// replace are disabled; the reverse when it ends.
	/// </summary>
	public void process_sales()
	{
		IIAPSale new_sale = CurrencyPremiumSale.IsAvailable ? CurrencyPremiumSale.Sale : null;
		for (int i = 0; i < m_offers.Count; ++i)
		{
			IAPOffer offer = m_offers[i];
			// Only offers whose SaleOf names another offer are sale offers. Other offers change
			// state only when a sale offer names them.
			if (string.IsNullOrEmpty(offer.SaleOf))
			{
				continue;
			}
			// Example: a sale offer with SaleOf "A" is enabled and the offer named "A" is disabled
			// while the sale is available, and both flip back when it is not.
			offer.OfferEnabled = new_sale != null;
			IAPOffer regular_offer = get_offer_by_name(offer.SaleOf);
			if (regular_offer != null)
			{
				regular_offer.OfferEnabled = new_sale == null;
			}
		}

		// Offer flags are reapplied on every call, but the start and change events fire only when
		// the sale object differs from the last one.
		if (new_sale == m_active_sale)
		{
			return;
		}
		IIAPSale old_sale = m_active_sale;
		m_active_sale = new_sale;
		if (new_sale != null)
		{
			CurrencyPremiumSale.invoke_sale_start();
		}
		if (on_active_sale_changed_event != null)
		{
			on_active_sale_changed_event(old_sale, new_sale);
		}
	}

	private void on_billing_supported_listener()
	{
		GoogleIAB.queryInventory(m_offers.Select(x => x.OfferID).ToArray());
	}

	private void on_billing_not_supported_listener(string error)
	{
		Debug.LogWarning("IAPManager: billing not supported: " + error);
	}

	private void on_query_inventory_succeeded_listener(List<GooglePurchase> purchases, List<GoogleSkuInfo> skus)
	{
		for (int i = 0; i < skus.Count; ++i)
		{
			IAPOffer offer = get_offer_by_offer_id(skus[i].productId);
			if (offer != null)
			{
				offer.Price = skus[i].price;
			}
		}
		for (int i = 0; i < purchases.Count; ++i)
		{
			add_receipt(purchases[i]);
		}

		// Only the first successful query completes initialization; later ones, such as from
		// restore_transactions, skip it.
		if (!IsInitialized)
		{
			IsInitialized = true;
			process_sales();
			if (on_initialized_event != null)
			{
				on_initialized_event();
			}
		}
	}

	private void on_query_inventory_failed_listener(string error)
	{
		Debug.LogWarning("IAPManager: query inventory failed: " + error);
	}

	private void on_purchase_succeeded_listener(GooglePurchase purchase)
	{
		// The lock is cleared before validation, so another purchase may start while this receipt
		// is still unchecked.
		PurchaseInProgress = false;
		add_receipt(purchase);
	}

	private void on_purchase_failed_listener(string error, int response)
	{
		PurchaseInProgress = false;
		if (on_purchase_failed_event != null)
		{
			on_purchase_failed_event(error);
		}
	}

	/// <summary>
	/// A checked receipt completes the purchase: the offer's actions unlock and the store item is
	/// consumed so it can be bought again.
	/// </summary>
	private void on_receipt_validated_listener(IAPReceipt receipt, IAPOffer offer)
	{
		// A receipt with no matching offer is ignored: nothing unlocks and no product is consumed.
		if (offer == null)
		{
			return;
		}
		offer.unlock_from_purchase();
		GoogleIAB.consumeProduct(offer.OfferID);
		if (on_purchase_successful_event != null)
		{
			on_purchase_successful_event(offer);
		}
	}

	private void add_receipt(GooglePurchase purchase)
	{
		Singleton<IAPReceiptManager>.Instance.add_receipt(new IAPReceipt(purchase.orderId, purchase.productId, purchase.purchaseToken, purchase.signature, purchase.originalJson));
	}
}
