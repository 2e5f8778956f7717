/*
 * Manages the in-game shop's product components: it fills them from the server's shop info, lists
 * the ones that are available, and consumes validated in-app purchase receipts. The flow starts
 * with setup(), which adds listeners and sets the cards reset time. Then load() asks for shop
 * info, and on_shop_info_result applies it, marks the manager set up and schedules the next
 * refresh at the reset time. The application-resume and receipt-validated events, plus each shop
 * info result, call consume_valid_iaps. That method sends unconsumed receipt ids to the server,
 * and on_consume_iap_result sorts the replies by status. It queues the premium currency earned,
 * which consume_pending_currency_premium later credits one batch at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;

public class ProductManager : MonoBehaviourSingleton<ProductManager>, IServerDataManager
{
	private void Awake()
	{
		// Registers this component as the shared singleton instance as soon as Unity wakes it.
		MonoBehaviourSingleton<ProductManager>.Instance = this;
	}

	public const string KEY_SHOP_INFO = "shop_info";

	private const string KEY_CURRENCY_TYPE = "currencyType";
	private const string KEY_CARDS = "cards";
	private const string KEY_CARDS_FLIPPED = "cards_flipped";
	private const string KEY_CHESTS = "chests";
	private const string KEY_CURRENCY_SOFT = "gold";
	private const string KEY_FORCE_SUNDAY = "force_sunday";
	private const string KEY_FORMULA_VALUES = "formula_values";
	private const string KEY_GUIDS = "guids";
	private const string KEY_IAP = "iap";
	private const string KEY_STATUS = "status";
	private const string KEY_UPDATE_CARD_PREFERENCE = "update_card_preference";
	private const string KEY_WEIGHTS = "weights";

	[SerializeField]
	[HideInInspector]
	private ProductCard[] m_products_card;

	[SerializeField]
	[HideInInspector]
	private ProductChest[] m_products_chest;

	[HideInInspector]
	[SerializeField]
	private ProductStandardPlayerResource[] m_products_standard_player_resource;

	[SerializeField]
	[HideInInspector]
	private ProductIAPSubscription[] m_products_iap_subscription;

	[HideInInspector]
	[SerializeField]
	private ProductIAPCurrencyPremium[] m_products_iap_currency_premium;

	/// <summary>
	/// Non-null only while consume_iap_coroutine is waiting to retry; SecondsUntilConsumeRetry and
	/// the retry-start checks read this to know whether a retry is already scheduled.
	/// </summary>
	private Coroutine m_coroutine_consume_iaps;

	/// <summary>
	/// Set when a consume request is sent and cleared first thing in on_consume_iap_result, so only
	/// one consume request is in flight at a time.
	/// </summary>
	private bool m_pending_iap_consumption;

	/// <summary>
	/// Unscaled time at which the scheduled consume retry fires; it is only meaningful while
	/// m_coroutine_consume_iaps is set.
	/// </summary>
	private float m_consume_retry_time;

	private static readonly YieldInstruction WAIT_FOR_CONSUME_RETRY = new WaitForSeconds(30f);

	/// <summary>
	/// Static, so queued amounts outlive any single manager instance. Each entry is the premium
	/// currency total of one consume response, waiting to be credited.
	/// </summary>
	private static readonly Queue<int> s_pending_currency_premium = new Queue<int>(2);

	private const float CONSUME_RETRY_DELAY = 30f;

	public bool HasNewCardsToView { get; private set; }

	public bool IsSetup { get; private set; }

	public double NextCardsResetTime { get; private set; }

	public Dictionary<string, Dictionary<string, object>> DebugCardFormulaValues { get; private set; }

	public Dictionary<string, Dictionary<string, object>> DebugCardWeights { get; private set; }

	public float SecondsUntilConsumeRetry
	{
		get
		{
			// For example, if a retry was scheduled at unscaled time 100 it fires at 130, so at
			// time 112 this returns 18. With no retry scheduled it returns 0.
			return (this.m_coroutine_consume_iaps != null) ? (this.m_consume_retry_time - Time.unscaledTime) : 0f;
		}
	}

	public static event Action on_products_updated_event;

	public static event Action<IAPReceipt> on_receipt_consume_succeeded_event;

	public static event Action<IAPReceipt> on_receipt_consume_failed_event;

	public static int PendingCurrencyPremium
	{
		get
		{
			// Peeks at the oldest queued amount without removing it; gives 0 when the queue is
			// empty.
			return ProductManager.s_pending_currency_premium.FirstOrDefault<int>();
		}
	}

	public bool IsReadyToLoad
	{
		get
		{
			// Shop data refers to cards and chests, so loading waits until both of those managers
			// report they are set up.
			return Main.CardManager.IsSetup && MonoBehaviourSingleton<ChestManager>.Instance.IsSetup;
		}
	}

	public bool IsCurrencyPremiumPackAvailable
	{
		get
		{
			return false;
		}
	}

	public event Action<IServerDataManager, bool> on_loaded_event;

	public double LastCardsResetTime
	{
		get
		{
			// 86400 seconds is one day, so this is the previous daily reset before
			// NextCardsResetTime.
			return this.NextCardsResetTime - 86400.0;
		}
	}

	public double SecondsRemainingPacks
	{
		get
		{
			return 0.0;
		}
	}

	public double SecondsUntilCardsReset
	{
		get
		{
			// Clamped at 0, so once the reset time has passed this stays 0 until a shop info
			// result sets a new NextCardsResetTime.
			return Math.Max(0.0, this.NextCardsResetTime - Main.CurrentTime);
		}
	}

	public bool HasPurchasedProductIAP
	{
		get
		{
			return false;
		}
		private set
		{
		}
	}

	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_fetch_card_weights(Action callback = null)
	{
		RESTfulServerCallManager.send(RESTfulActionType.DebugShopCardWeights, delegate(GCServerRelay x)
		{
			return;
		});
	}

	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_refresh_products(bool force_sunday = false)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary[ProductManager.KEY_FORCE_SUNDAY] = force_sunday;
		RESTfulServerCallManager.send(RESTfulActionType.DebugShopForceRefresh, dictionary, delegate(GCServerRelay x)
		{
			this.refresh_products();
		});
	}

	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_reset_purchase_history()
	{
	}

	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	public void debug_update_card_weights(Action callback = null)
	{
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary[ProductManager.KEY_UPDATE_CARD_PREFERENCE] = "true";
		RESTfulServerCallManager.send(RESTfulActionType.DebugShopForceRefresh, dictionary, delegate(GCServerRelay x)
		{
			this.refresh_products();
		});
	}

	[Conditional("UNITY_EDITOR")]
	public void editor_cache()
	{
		this.m_products_card = base.GetComponentsInChildren<ProductCard>();
		this.m_products_chest = base.GetComponentsInChildren<ProductChest>();
		this.m_products_standard_player_resource = base.GetComponentsInChildren<ProductStandardPlayerResource>();
		this.m_products_iap_currency_premium = base.GetComponentsInChildren<ProductIAPCurrencyPremium>();
		this.m_products_iap_subscription = base.GetComponentsInChildren<ProductIAPSubscription>();
	}

	public void load()
	{
		// Does nothing once set up, or while the card and chest managers are not ready; the caller
		// must call again later in that case.
		if (this.IsSetup || !this.IsReadyToLoad)
		{
			return;
		}
		RESTfulServerCallManager.send(RESTfulActionType.ShopInfo, new Action<GCServerRelay>(this.on_shop_info_result));
	}

	public void setup()
	{
		if (this.IsSetup)
		{
			return;
		}
		// setup() does not set IsSetup; that only happens after the first successful shop info
		// result.
		this.NextCardsResetTime = Main.Midnight;
		this.add_listeners();
	}

	public void shutdown()
	{
		this.remove_listeners();
		// Clearing the handle before stopping every coroutine lets a later consume failure
		// schedule a new retry. This also stops the daily refresh coroutine.
		this.IsSetup = false;
		this.m_coroutine_consume_iaps = null;
		base.StopAllCoroutines();
	}

	public void consume_pending_currency_premium()
	{
		// An empty queue is a no-op, so callers may call this freely.
		if (ProductManager.s_pending_currency_premium.Count == 0)
		{
			return;
		}
		// Only one queued batch is credited per call, oldest first; a second batch needs a second
		// call.
		int amount = ProductManager.s_pending_currency_premium.Dequeue();
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(PlayerResourceType.CurrencyPremium, amount, PlayerResourceSource.IAP);
	}

	private void consume_valid_iaps()
	{
		// A request is already waiting for its response, so this call does nothing and the
		// response handler's results stand.
		if (this.m_pending_iap_consumption)
		{
			return;
		}
		if (this.m_coroutine_consume_iaps != null)
		{
			// An immediate attempt replaces any scheduled retry, so the 30-second timer is
			// cancelled.
			base.StopCoroutine(this.m_coroutine_consume_iaps);
			this.m_coroutine_consume_iaps = null;
		}
		List<string> all_valid_unconsumed_receipt_ids = IAPManager.Instance.all_valid_unconsumed_receipt_ids;
		if (all_valid_unconsumed_receipt_ids == null || all_valid_unconsumed_receipt_ids.Count == 0)
		{
			return;
		}
		Dictionary<string, object> dictionary = new Dictionary<string, object>();
		dictionary[ProductManager.KEY_GUIDS] = all_valid_unconsumed_receipt_ids;
		// Flag is raised just before sending; on_consume_iap_result clears it whether or not the
		// response validates.
		this.m_pending_iap_consumption = true;
		RESTfulServerCallManager.send(RESTfulActionType.ShopConsumeIAP, dictionary, new Action<GCServerRelay>(this.on_consume_iap_result));
	}

	public void localize_strings()
	{
		// Walks all five product arrays, so each array must be non-null (filled by editor_cache).
		for (int i = 0; i < this.m_products_card.Length; i++)
		{
			this.m_products_card[i].localize_strings();
		}
		for (int j = 0; j < this.m_products_chest.Length; j++)
		{
			this.m_products_chest[j].localize_strings();
		}
		for (int k = 0; k < this.m_products_standard_player_resource.Length; k++)
		{
			this.m_products_standard_player_resource[k].localize_strings();
		}
		for (int l = 0; l < this.m_products_iap_currency_premium.Length; l++)
		{
			this.m_products_iap_currency_premium[l].localize_strings();
		}
		for (int m = 0; m < this.m_products_iap_subscription.Length; m++)
		{
			this.m_products_iap_subscription[m].localize_strings();
		}
	}

	public List<ProductIAPCurrencyPremium> get_vanilla_iap_currency_premium()
	{
		int count = this.m_products_iap_currency_premium.Length;
		List<ProductIAPCurrencyPremium> list = new List<ProductIAPCurrencyPremium>(count);
		for (int i = 0; i < count; i++)
		{
			// Each product is refreshed before IsAvailable is read. The get_available_* methods
			// below follow the same pattern, so calling them also updates each product's
			// WasAvailable.
			this.m_products_iap_currency_premium[i].refresh();
			if (this.m_products_iap_currency_premium[i].IsAvailable && this.m_products_iap_currency_premium[i].IsVanilla)
			{
				list.Add(this.m_products_iap_currency_premium[i]);
			}
		}
		return list;
	}

	public ProductIAPCurrencyPremium get_discounted_product(ProductIAPCurrencyPremium.Variant product_variant)
	{
		// Stays 0 if no product has the requested variant, in which case the second loop looks for
		// a discount product whose premium amount is 0.
		double amount = 0.0;
		for (int i = 0; i < this.m_products_iap_currency_premium.Length; i++)
		{
			ProductIAPCurrencyPremium product = this.m_products_iap_currency_premium[i];
			if (product.ProductVariant == product_variant)
			{
				amount = (double)product.get_amount(PlayerResourceType.CurrencyPremium, true);
				break;
			}
		}
		for (int j = 0; j < this.m_products_iap_currency_premium.Length; j++)
		{
			ProductIAPCurrencyPremium discounted_product = this.m_products_iap_currency_premium[j];
			// Returns the first discount product with the same premium amount as the requested
			// variant; the amounts are compared as doubles converted from ints, so the match is
			// exact.
			if (discounted_product.IsVanillaDiscount && (double)discounted_product.get_amount(PlayerResourceType.CurrencyPremium, true) == amount)
			{
				return discounted_product;
			}
		}
		return null;
	}

	public List<ProductCard> get_available_products_card()
	{
		int count = this.m_products_card.Length;
		List<ProductCard> list = new List<ProductCard>(count);
		for (int i = 0; i < count; i++)
		{
			this.m_products_card[i].refresh();
			if (this.m_products_card[i].IsAvailable)
			{
				list.Add(this.m_products_card[i]);
			}
		}
		return list;
	}

	public List<ProductChest> get_available_products_chest()
	{
		int count = this.m_products_chest.Length;
		List<ProductChest> list = new List<ProductChest>(count);
		for (int i = 0; i < count; i++)
		{
			this.m_products_chest[i].refresh();
			if (this.m_products_chest[i].IsAvailable)
			{
				list.Add(this.m_products_chest[i]);
			}
		}
		return list;
	}

	public List<ProductIAPCurrencyPremium> get_available_products_iap_currency_premium()
	{
		int count = this.m_products_iap_currency_premium.Length;
		List<ProductIAPCurrencyPremium> list = new List<ProductIAPCurrencyPremium>(count);
		for (int i = 0; i < count; i++)
		{
			this.m_products_iap_currency_premium[i].refresh();
			if (this.m_products_iap_currency_premium[i].IsAvailable)
			{
				list.Add(this.m_products_iap_currency_premium[i]);
			}
		}
		return list;
	}

	public List<ProductStandardPlayerResource> get_available_products(PlayerResourceType resource_type)
	{
		int count = this.m_products_standard_player_resource.Length;
		List<ProductStandardPlayerResource> list = new List<ProductStandardPlayerResource>(count);
		for (int i = 0; i < count; i++)
		{
			this.m_products_standard_player_resource[i].refresh();
			// Filters by the resource type of the product's Amount as well as availability, so
			// only products for the requested resource are returned.
			if (this.m_products_standard_player_resource[i].Amount.PlayerResourceType == resource_type && this.m_products_standard_player_resource[i].IsAvailable)
			{
				list.Add(this.m_products_standard_player_resource[i]);
			}
		}
		return list;
	}

	public ProductIAPCurrencyPremium get_product(ProductIAPCurrencyPremium.Variant variant)
	{
		// Array.Find returns the first match, or null when no product has that variant.
		return Array.Find<ProductIAPCurrencyPremium>(this.m_products_iap_currency_premium, (ProductIAPCurrencyPremium x) => x.ProductVariant == variant);
	}

	public ProductIAPSubscription get_product(ProductIAPSubscription.Variant variant)
	{
		return Array.Find<ProductIAPSubscription>(this.m_products_iap_subscription, (ProductIAPSubscription x) => x.ProductVariant == variant);
	}

	public double calculate_price_per_currency_premium()
	{
		// Uses the single-unit variant as the reference product for the per-unit price.
		ProductIAPCurrencyPremium product = this.get_product(ProductIAPCurrencyPremium.Variant.One);
		return this.calculate_price_per_product_iap(product);
	}

	public bool can_afford_any<T>() where T : ProductStandard
	{
		T[] array = this.get_products<T>();
		// Stops at the first product whose price the player can pay; an empty array gives false.
		for (int num = array.Length, i = 0; i < num; i++)
		{
			if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(array[i].Price))
			{
				return true;
			}
		}
		return false;
	}

	public void apply_data(Dictionary<string, object> data)
	{
		Dictionary<string, object> shop_info_data;
		// Without a shop_info object, nothing is changed and products keep their previous data.
		if (!DictHelper.try_get_object<Dictionary<string, object>>(data, ProductManager.KEY_SHOP_INFO, out shop_info_data, true))
		{
			return;
		}
		// Each array gets the server list under its own key. The subscription array is not passed
		// here.
		this.setup_products(this.m_products_card, ProductManager.KEY_CARDS, shop_info_data);
		this.setup_products(this.m_products_chest, ProductManager.KEY_CHESTS, shop_info_data);
		this.setup_products(this.m_products_standard_player_resource, ProductManager.KEY_CURRENCY_SOFT, shop_info_data);
		this.setup_products(this.m_products_iap_currency_premium, ProductManager.KEY_IAP, shop_info_data);
		// The cards_flipped entry must be present, because the dictionary indexer throws when it
		// is missing. New cards are shown until the server reports them as flipped.
		this.HasNewCardsToView = !Convert.ToBoolean(shop_info_data[ProductManager.KEY_CARDS_FLIPPED]);
	}

	public void refresh_products()
	{
		// Refreshing is ignored before the first successful load, so arena changes before then
		// trigger no request.
		if (!this.IsSetup)
		{
			return;
		}
		RESTfulServerCallManager.send(RESTfulActionType.ShopInfo, new Action<GCServerRelay>(this.on_shop_info_result));
	}

	public void set_player_viewed_new_cards()
	{
		// HasNewCardsToView is cleared only after the server confirms, in
		// on_player_viewed_new_cards_result.
		RESTfulServerCallManager.send(RESTfulActionType.ShopSetCardsFlipped, new Action<GCServerRelay>(this.on_player_viewed_new_cards_result));
	}

	private T[] get_products<T>() where T : ProductBase
	{
		// Matches the exact type only: a subclass or any other T gets null rather than an array.
		if (typeof(T) == typeof(ProductStandardPlayerResource))
		{
			return this.m_products_standard_player_resource as T[];
		}
		if (typeof(T) == typeof(ProductIAPCurrencyPremium))
		{
			return this.m_products_iap_currency_premium as T[];
		}
		if (typeof(T) == typeof(ProductIAPSubscription))
		{
			return this.m_products_iap_subscription as T[];
		}
		if (typeof(T) == typeof(ProductCard))
		{
			return this.m_products_card as T[];
		}
		if (typeof(T) == typeof(ProductChest))
		{
			return this.m_products_chest as T[];
		}
		return (T[])null;
	}

	private void add_listeners()
	{
		// Each subscription here must be matched by one in remove_listeners, which shutdown calls.
		SessionManager.OnApplicationResumeEvent += this.on_application_resume_listener;
		Main.PlayerProfileManager.on_arena_level_changed_event += this.on_arena_level_changed_listener;
		IAPReceiptManager.on_receipt_validated_event += this.on_receipt_validated_listener;
	}

	private void remove_listeners()
	{
		SessionManager.OnApplicationResumeEvent -= this.on_application_resume_listener;
		Main.PlayerProfileManager.on_arena_level_changed_event -= this.on_arena_level_changed_listener;
		IAPReceiptManager.on_receipt_validated_event -= this.on_receipt_validated_listener;
	}

	private double calculate_price_per_product_iap(ProductIAP product)
	{
		// A missing product, an empty display price or a zero premium amount all give 0 rather
		// than a division by zero.
		if (product == null || string.IsNullOrEmpty(product.DisplayPrice))
		{
			return 0.0;
		}
		double num = (double)product.get_amount(PlayerResourceType.CurrencyPremium, true);
		if (num == 0.0)
		{
			return 0.0;
		}
		// In the editor there is no store price, so the fixed price for tier One is used instead
		// of the product's own price.
		if (UnityEngine.Application.isEditor)
		{
			return ProductIAP.USD_PRICE[PriceTier.One] / num;
		}
		double num2 = 0.0;
		// Example: a display price amount of "4.99" for 500 premium currency gives 0.00998 per
		// unit; text that does not parse as a double gives 0.
		return (!double.TryParse(product.DisplayPriceAmount, out num2)) ? 0.0 : (num2 / num);
	}

	public IAPReceipt get_receipt_from_id(string receipt_id)
	{
		if (string.IsNullOrEmpty(receipt_id))
		{
			return null;
		}
		// Returns null when no valid unconsumed receipt has this id, so callers can receive null
		// entries.
		IAPReceipt iapreceipt = Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts.FirstOrDefault((IAPReceipt x) => x.receipt_id == receipt_id);
		return iapreceipt;
	}

	public ProductIAP get_product_from_receipt(IAPReceipt receipt)
	{
		if (receipt == null)
		{
			return null;
		}
		// The receipt's sku is matched to an offer, and the premium currency product holding that
		// offer is returned. Only the premium currency array is searched, so any other product
		// gives null.
		IAPOffer offer = IAPHelper.get_offer_by_id(receipt.sku);
		if (offer == null)
		{
			return null;
		}
		return Array.Find<ProductIAPCurrencyPremium>(this.m_products_iap_currency_premium, (ProductIAPCurrencyPremium x) => x.Offer == offer);
	}

	private void setup_products(ProductBase[] products, string key, Dictionary<string, object> shop_info_data)
	{
		List<object> list;
		// A missing or wrongly typed list leaves list null, and every product is then set up with
		// null data.
		DictHelper.try_get_object<List<object>>(shop_info_data, key, out list, false);
		for (int i = 0; i < products.Length; i++)
		{
			// Server entries are paired with products by array position; products past the end of
			// the list get null.
			Dictionary<string, object> product_data = (list != null && ListExtensions.is_index_valid<object>(list, i)) ? (list[i] as Dictionary<string, object>) : null;
			products[i].setup(product_data);
		}
		// The array is sorted in place by weight after setup, so the next apply_data pairs server
		// entries with this sorted order.
		SortingHelper.sort<ProductBase>(products, SortType.Weight, true);
	}

	private IEnumerator consume_iap_coroutine()
	{
		// Records when the retry fires, for SecondsUntilConsumeRetry; this matches the 30-second
		// wait below.
		this.m_consume_retry_time = Time.unscaledTime + 30f;
		yield return ProductManager.WAIT_FOR_CONSUME_RETRY;
		// The handle is cleared before retrying so consume_valid_iaps does not stop this running
		// coroutine, and a new failure can schedule another retry.
		this.m_coroutine_consume_iaps = null;
		this.consume_valid_iaps();
		yield break;
	}

	private IEnumerator refresh_products_coroutine()
	{
		// Polls each frame until the game clock reaches the reset time. The refresh's result then
		// sets a new reset time and starts another of these coroutines, so refreshes repeat daily.
		yield return new WaitWhile(() => Main.CurrentTime < this.NextCardsResetTime);
		this.refresh_products();
		yield break;
	}

	private void on_application_resume_listener(bool new_session)
	{
		this.consume_valid_iaps();
	}

	private void on_arena_level_changed_listener(int old_arena, int new_arena)
	{
		this.refresh_products();
	}

	private void on_receipt_validated_listener(IAPReceipt receipt, IAPOffer offer)
	{
		this.consume_valid_iaps();
	}

	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	private void DEBUG_on_consume_iap_result(List<string> receipt_ids, IAPConsumeStatus status)
	{
		// Follows the same status handling as on_consume_iap_result, but for a given list of ids
		// that all share one status.
		this.m_pending_iap_consumption = false;
		bool flag = false;
		List<string> list = new List<string>(receipt_ids.Count);
		List<IAPReceipt> list2 = new List<IAPReceipt>(receipt_ids.Count);
		List<IAPReceipt> list3 = new List<IAPReceipt>(receipt_ids.Count);
		List<PlayerResourceChangeData> list4 = new List<PlayerResourceChangeData>(receipt_ids.Count);
		foreach (string text in receipt_ids)
		{
			if (status == IAPConsumeStatus.Error)
			{
				flag = true;
			}
			else
			{
				if (status == IAPConsumeStatus.Bad)
				{
					list3.Add(this.get_receipt_from_id(text));
				}
				else if (status == IAPConsumeStatus.AlreadyConsumed)
				{
					list3.Add(this.get_receipt_from_id(text));
				}
				else
				{
					IAPReceipt receipt_from_id = this.get_receipt_from_id(text);
					ProductIAP product_from_receipt = this.get_product_from_receipt(receipt_from_id);
					// Here the credited amount comes from the matched product's own premium amount
					// rather than from server data.
					list4.Add(new PlayerResourceChangeData(PlayerResourceType.CurrencyPremium, product_from_receipt.get_amount(PlayerResourceType.CurrencyPremium, true)));
					list2.Add(receipt_from_id);
				}
				list.Add(text);
			}
		}
		if (list.Count > 0)
		{
			IAPManager.Instance.delete_receipts(list);
		}
		GameHelperVelrerio.consolidate(list4);
		int num = GameHelperVelrerio.total_change_amount(list4, PlayerResourceType.CurrencyPremium);
		if (num != 0)
		{
			ProductManager.s_pending_currency_premium.Enqueue(num);
		}
		for (int i = 0; i < list2.Count; i++)
		{
			if (ProductManager.on_receipt_consume_succeeded_event != null)
			{
				ProductManager.on_receipt_consume_succeeded_event(list2[i]);
			}
		}
		for (int j = 0; j < list3.Count; j++)
		{
			if (ProductManager.on_receipt_consume_failed_event != null)
			{
				ProductManager.on_receipt_consume_failed_event(list3[j]);
			}
		}
		if (flag && this.m_coroutine_consume_iaps == null)
		{
			this.m_coroutine_consume_iaps = base.StartCoroutine(this.consume_iap_coroutine());
		}
	}

	private void on_consume_iap_result(object obj)
	{
		// Cleared before any validation, so a bad or empty response still allows the next consume
		// attempt. No retry is scheduled in that case.
		this.m_pending_iap_consumption = false;
		RESTfulServerCallBase restfulServerCallBase = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(restfulServerCallBase, new string[]
		{
			ProductManager.KEY_GUIDS
		}))
		{
			return;
		}
		Dictionary<string, object> dictionary;
		// The guids object maps each receipt id to an entry holding that receipt's status and
		// currency change.
		if (!DictHelper.try_get_object<Dictionary<string, object>>(restfulServerCallBase.ResponseData, ProductManager.KEY_GUIDS, out dictionary, true) || dictionary.Count == 0)
		{
			return;
		}
		bool flag = false;
		List<string> list = new List<string>(dictionary.Count);
		List<IAPReceipt> list2 = new List<IAPReceipt>(dictionary.Count);
		List<IAPReceipt> list3 = new List<IAPReceipt>(dictionary.Count);
		List<PlayerResourceChangeData> list4 = new List<PlayerResourceChangeData>(dictionary.Count);
		foreach (KeyValuePair<string, object> keyValuePair in dictionary)
		{
			// Entries that are not dictionaries, or whose status cannot be read, are skipped and
			// their receipts are not deleted.
			IDictionary dictionary2 = keyValuePair.Value as IDictionary;
			if (dictionary2 != null)
			{
				IAPConsumeStatus status = IAPConsumeStatus.Error;
				if (DictHelper.try_get_enum<IAPConsumeStatus>(dictionary2, ProductManager.KEY_STATUS, out status, true))
				{
					if (status == IAPConsumeStatus.Error)
					{
						// An Error status keeps the receipt stored and only requests a retry after
						// the loop.
						flag = true;
					}
					else
					{
						// Bad and AlreadyConsumed receipts are reported as failed but still
						// deleted, since the server will not grant them.
						if (status == IAPConsumeStatus.Bad)
						{
							list3.Add(this.get_receipt_from_id(keyValuePair.Key));
						}
						else if (status == IAPConsumeStatus.AlreadyConsumed)
						{
							list3.Add(this.get_receipt_from_id(keyValuePair.Key));
						}
						else
						{
							// Any other status counts as success: the currency change is read from
							// the server entry itself.
							list4.Add(new PlayerResourceChangeData(dictionary2, ProductManager.KEY_CURRENCY_TYPE));
							list2.Add(this.get_receipt_from_id(keyValuePair.Key));
						}
						// Receipt ids are looked up above before this deletion list is used, so
						// the lookups still find them in the receipt store.
						list.Add(keyValuePair.Key);
					}
				}
			}
		}
		if (list.Count > 0)
		{
			IAPManager.Instance.delete_receipts(list);
		}
		GameHelperVelrerio.consolidate(list4);
		// All successful receipts in one response become a single queued amount; for example, two
		// receipts worth 100 each are queued as 200, and only if the total is non-zero.
		int num = GameHelperVelrerio.total_change_amount(list4, PlayerResourceType.CurrencyPremium);
		if (num != 0)
		{
			ProductManager.s_pending_currency_premium.Enqueue(num);
		}
		for (int i = 0; i < list2.Count; i++)
		{
			if (ProductManager.on_receipt_consume_succeeded_event != null)
			{
				ProductManager.on_receipt_consume_succeeded_event(list2[i]);
			}
		}
		for (int j = 0; j < list3.Count; j++)
		{
			if (ProductManager.on_receipt_consume_failed_event != null)
			{
				ProductManager.on_receipt_consume_failed_event(list3[j]);
			}
		}
		// A retry is scheduled only if one is not already waiting, so several Error responses
		// still give one timer.
		if (flag && this.m_coroutine_consume_iaps == null)
		{
			this.m_coroutine_consume_iaps = base.StartCoroutine(this.consume_iap_coroutine());
		}
	}

	[Conditional("DEBUG")]
	[Conditional("UNITY_EDITOR")]
	private void debug_on_card_weight_result(GCServerRelay obj, Action callback)
	{
		RESTfulServerCallBase restfulServerCallBase = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(restfulServerCallBase, new string[]
		{
			ProductManager.KEY_FORMULA_VALUES,
			ProductManager.KEY_WEIGHTS
		}))
		{
			return;
		}
		// Both debug dictionaries are reused across calls and emptied first, so stale entries
		// never survive a new result.
		if (this.DebugCardFormulaValues == null)
		{
			this.DebugCardFormulaValues = new Dictionary<string, Dictionary<string, object>>();
		}
		else
		{
			this.DebugCardFormulaValues.Clear();
		}
		if (this.DebugCardWeights == null)
		{
			this.DebugCardWeights = new Dictionary<string, Dictionary<string, object>>();
		}
		else
		{
			this.DebugCardWeights.Clear();
		}
		Dictionary<string, object> dictionary;
		// Each early return below still calls the callback, so callers are notified even when the
		// response lacks data.
		if (!DictHelper.try_get_object<Dictionary<string, object>>(restfulServerCallBase.ResponseData, ProductManager.KEY_WEIGHTS, out dictionary, false))
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}
		Dictionary<string, object> dictionary2;
		if (!DictHelper.try_get_object<Dictionary<string, object>>(restfulServerCallBase.ResponseData, ProductManager.KEY_FORMULA_VALUES, out dictionary2, true))
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}
		// The formula values are narrowed to their cards object, reusing the same variable.
		if (!DictHelper.try_get_object<Dictionary<string, object>>(dictionary2, ProductManager.KEY_CARDS, out dictionary2, true))
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}
		foreach (KeyValuePair<string, object> keyValuePair in dictionary2)
		{
			this.DebugCardFormulaValues[keyValuePair.Key] = (keyValuePair.Value as Dictionary<string, object>);
		}
		foreach (KeyValuePair<string, object> keyValuePair2 in dictionary)
		{
			this.DebugCardWeights[keyValuePair2.Key] = (keyValuePair2.Value as Dictionary<string, object>);
		}
		if (callback != null)
		{
			callback();
		}
	}

	private void on_shop_info_result(GCServerRelay obj)
	{
		RESTfulServerCallBase restfulServerCallBase = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(restfulServerCallBase, new string[]
		{
			ProductManager.KEY_SHOP_INFO
		}))
		{
			// Failure reports false every time, but a success reports true only on the first load.
			if (this.on_loaded_event != null)
			{
				this.on_loaded_event(this, false);
			}
			return;
		}
		this.apply_data(restfulServerCallBase.ResponseData);
		// Each successful result sets the next reset time to the next midnight and starts a new
		// waiting refresh.
		this.NextCardsResetTime = Main.Midnight;
		base.StartCoroutine(this.refresh_products_coroutine());
		this.consume_valid_iaps();
		if (ProductManager.on_products_updated_event != null)
		{
			ProductManager.on_products_updated_event();
		}
		// Later refreshes stop here, so on_loaded_event fires once per setup.
		if (this.IsSetup)
		{
			return;
		}
		this.IsSetup = true;
		if (this.on_loaded_event != null)
		{
			this.on_loaded_event(this, true);
		}
	}

	private void on_player_viewed_new_cards_result(GCServerRelay obj)
	{
		RESTfulServerCallBase restfulServerCallBase = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(restfulServerCallBase, new string[0]))
		{
			return;
		}
		// Cleared only after the server confirms the flip.
		this.HasNewCardsToView = false;
	}
}
