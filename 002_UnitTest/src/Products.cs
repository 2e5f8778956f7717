/*
 * Defines the shop's product components and the static coupon state that rides on their purchases.
 * Every product is configured through setup, which reads an id and a title from a data dictionary,
 * calls the virtual refresh, and falls back to localize_strings when no title is set; subclasses
 * add their own parsing on top. IAP products resolve a store offer by name, derive a price tier
 * and base amount from it, and when a receipt for that offer is validated run
 * on_purchase_successful, which leads into finalize_purchase: valid gifts are activated and then
 * on_purchased_event fires. ProductCoupon subscribes to that event so IAP purchases can consume an
 * active coupon. Card and chest products apply card inventory data from a purchase response
 * dictionary and report the result through their own static events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for all product types.
/// </summary>
public abstract class ProductBase : MonoBehaviour, ISortable
{
	private const string KEY_PACKAGE_ID   = "packageID";
	private const string KEY_TITLE        = "title";
	
	/// <summary>
	/// Static, so a single handler list serves every product; finalize_purchase raises it after
	/// gifts are activated, and ProductCoupon.add_listeners subscribes to it.
	/// </summary>
	public static Action<ProductBase, ProductSource> on_purchased_event = null;
	public static Action<ProductBase, ProductSource> on_purchase_failed_event;

	[SerializeField]
	private ResourceID m_widget_id;
	[SerializeField]
	private string     m_display_name;
	[SerializeField]
	private int        m_sort_weight;
	[SerializeField]
	private bool       m_best_deal;
	[SerializeField]
	private bool       m_most_popular;

	/// <summary>
	/// Filled from the data title or by subclasses; DisplayName prefers it over the serialized name
	/// whenever it is non-empty.
	/// </summary>
	protected string m_display_name_localized;
	protected string m_product_id;

	private List<GiftWithPurchase> m_gifts;
	private string                 m_object_name;

	//
	// Properties:
	//
	[SerializeField]
	private ProductSpendingType m_spending_type = ProductSpendingType.Misc;
	public  ProductSpendingType ProductSpendingType { get { return m_spending_type; } }

	public virtual ResourceID WidgetID
	{
		get { return m_widget_id; }
	}
	
	public virtual string DisplayName
	{
		get { return string.IsNullOrEmpty(m_display_name_localized) ? m_display_name : m_display_name_localized; }
	}

	public bool IsBestDeal
	{
		get { return m_best_deal; }
		set { m_best_deal = value; }
	}

	public bool IsPopular
	{
		get { return m_most_popular; }
		set { m_most_popular = value; }
	}

	#region ISortable
	public int SortWeight
	{
		get { return m_sort_weight; }
		set { m_sort_weight = value; }
	}
	public string ObjectName
	{
		get
		{
			// ToString runs only on the first read; the cached text is returned from then on, even
			// if the object's name changes.
			m_object_name = m_object_name ?? ToString();
			return m_object_name;
		}
	}
	#endregion

	public List<GiftWithPurchase> Gifts
	{
		get
		{
			// Collected once from GiftWithPurchase components on the same GameObject, so gift
			// components added after the first read are not included.
			m_gifts = m_gifts ?? new List<GiftWithPurchase>(GetComponents<GiftWithPurchase>());
			return m_gifts;
		}
	}

	public virtual bool IsOnSale
	{
		get { return false; }
	}

	/// <summary>
	/// Transposes the product source.
	/// </summary>
	/// <returns>The converted source.</returns>
	/// <param name="product_source">Product source.</param>
	public static PlayerResourceSource transpose_source(ProductSource product_source)
	{
		switch (product_source)
		{
		case ProductSource.IAP:          return PlayerResourceSource.IAP;
		case ProductSource.Interstitial: return PlayerResourceSource.ProductInterstitial;
		case ProductSource.Shop:         return PlayerResourceSource.ProductShop;
		case ProductSource.Pack:         return PlayerResourceSource.Pack;
		}
		// Any other source, including ProductSource.Invalid, maps to PlayerResourceSource.Invalid.
		return PlayerResourceSource.Invalid;
	}
	
	// Apply product data if present
	public virtual void setup(Dictionary<string, object> product_data)
	{
		// Null data leaves the id and title untouched and skips refresh and localization.
		if (product_data == null)
			return;
		DictHelper.try_get_object(product_data, KEY_PACKAGE_ID, out m_product_id, false);
		DictHelper.try_get_object(product_data, KEY_TITLE,      out m_display_name_localized, false);
		// refresh may set the localized name itself (ProductChest does), so localize_strings runs
		// only if neither the data title nor refresh supplied one.
		refresh();
		if (string.IsNullOrEmpty(m_display_name_localized))
		{
			localize_strings();
		}
	}

	public virtual void refresh() {}
	public virtual void localize_strings() {}

	/// <summary>
	/// Purchase this instance.
	/// </summary>
	/// <param name="source">Product source to pass to gifts.</param>
	/// <param name="amount">Amount to purchase. Default is 1.</param>
	public abstract void purchase(ProductSource source, int amount = 1);

	/// <summary>
	/// Gifts are activated before the event fires, so listeners see the granted gifts; null or
	/// invalid gift entries are skipped.
	/// </summary>
	protected virtual void finalize_purchase(ProductSource source)
	{
		for (int i = 0; i < Gifts.Count; ++i)
		{
			if (Gifts[i] != null && Gifts[i].IsValid)
			{
				Gifts[i].activate(source);
			}
		}
		
		if(on_purchased_event != null)
		{
			on_purchased_event(this, source);
		}
	}

	protected void purchase_failed(ProductSource source)
	{
		if (on_purchase_failed_event != null)
			on_purchase_failed_event(this, source);
	}
}
public class ProductCard : ProductStandard
{
	private const string KEY_BULK_PRICE      = "bulk_price";
	private const string KEY_CARD_INVENTORY  = "cardInventory";
	private const string KEY_ID              = "id";
	private const string KEY_INVENTORY       = "inventory";
	private const string KEY_STARTING_INVENTORY = "startingInventory";

	public  static event Action<ProductCard, int>  on_shop_card_purchased_event;
	private PlayerResourceChangeData m_bulk_price;

	public enum Variant
	{
		Invalid = -1,

		CardOne,
		CardTwo,
		CardThree,
		CardFour,
		CardFive,
		CardSix
	}

	[SerializeField]
	private Variant m_variant = Variant.Invalid;

	public CardDefinitionExteneralBase CardDefinition { get; private set; }
	public int                         Inventory      { get; private set; }
	public int                         StartingInventory { get; private set; }

	public override string Category
	{ 
		get { return "Cards"; } 
	}

	public override bool IsAvailable
	{
		get { return CardDefinition != null; }
	}

	public CardReferenceBase CardReference
	{
		get
		{
			CardInventory card_inventory = null;
			// If the player's card inventory already holds this BaseID, the owned card is
			// returned; otherwise the card manager builds a reference, passing 1.
			return Main.CardManager.Inventory.TryGetValue(CardDefinition.BaseID, out card_inventory) ?
				card_inventory.Card : Main.CardManager.get_card_reference(CardDefinition.BaseID, 1);
		}
	}

	public PlayerResourceChangeData PriceBulk   { get { return m_bulk_price; } }
	public Variant                  ProductVariant { get { return m_variant; } }

	protected override bool finalize_purchase(Dictionary<string, object> data)
	{
		Dictionary<string, object> card_inventory_data = null;
		// Without cardInventory in the response nothing is applied, no event fires and false is
		// returned.
		if (!DictHelper.try_get_object(data, KEY_CARD_INVENTORY, out card_inventory_data, true))
			return false;
		
		// The returned count is passed to on_shop_card_purchased_event listeners.
		int amount_added = Main.CardManager.apply_inventory_data(card_inventory_data, null, false);
		
		if (on_shop_card_purchased_event != null)
		{
			on_shop_card_purchased_event(this, amount_added);
		}

		return true;
	}
	
	public override void setup(Dictionary<string, object> product_data)
	{
		// base.setup reads id and title and calls refresh first. CardDefinition is then cleared so
		// any failed check below leaves IsAvailable false.
		base.setup(product_data);
		
		CardDefinition = null;
		if (product_data == null)
			return;

		// All three keys must be present, otherwise setup stops with no card definition.
		if (!DictHelper.contains_all_keys(product_data, KEY_ID, KEY_INVENTORY, KEY_STARTING_INVENTORY))
			return;
		
		string id;
		if (!DictHelper.try_get_object(product_data, KEY_ID, out id, true))
			return;
		
		int inventory;
		if (!DictHelper.try_get_int(product_data, KEY_INVENTORY, out inventory, true))
			return;
		
		int starting_inventory;
		if (!DictHelper.try_get_int(product_data, KEY_STARTING_INVENTORY, out starting_inventory, true))
			return;

		int price_bulk;
		// The bulk price is optional; when it is missing it becomes int.MaxValue, in the same
		// resource type as m_price.
		if (!DictHelper.try_get_int(product_data, KEY_BULK_PRICE, out price_bulk, false))
			price_bulk = int.MaxValue;
		m_bulk_price = new PlayerResourceChangeData(m_price.PlayerResourceType, price_bulk);
		
		// An id unknown to the card manager stops setup here, before inventory counts and the
		// product id are set.
		CardDefinition = Main.CardManager.get_definition_external(id);
		if (CardDefinition == null)
			return;
		
		Inventory      = inventory;
		StartingInventory = starting_inventory;
		
		// The id becomes the variant's numeric value; because Invalid is -1, CardOne is 0, so
		// CardThree gives "2".
		m_product_id           = ProductVariant.ToString("D");
		// The card's own display name replaces any title from the data, and refresh runs again now
		// that the definition is known.
		m_display_name_localized = CardDefinition.DisplayName;
		
		refresh();
	}
}
public class ProductChest : ProductStandard
{
	private const string KEY_CARD_INVENTORY = "cardInventory";
	private const string KEY_ITEMS          = "items";
	private const string KEY_TYPE           = "type";

	public static event Action<ProductChest, ChestRewardData> on_product_chest_open_event;

	public enum Variant
	{
		Invalid = -1,

		ChestOne,
		ChestTwo,
		ChestThree
	}

	[SerializeField]
	private Variant   m_variant      = Variant.Invalid;
	private ChestType m_chest_type;

	public ChestDefinition Chest { get; private set; }

	public override string Category
	{ 
		get { return "Chest"; } 
	}

	public override bool IsAvailable
	{
		get { return Chest != null; }
	}

	public override ResourceID WidgetID
	{
		get { return ChestManager.Instance.get_chest_resource_id(Chest.ChestType); }
	}

	public        Variant ProductVariant { get { return m_variant; } }

	/// <summary>
	/// cardInventory and items must both be present; if either is missing, false is returned before
	/// any inventory is applied.
	/// </summary>
	protected override bool finalize_purchase(Dictionary<string, object> data)
	{
		Dictionary<string, object> card_inventory_data = null;
		if (!DictHelper.try_get_object(data, KEY_CARD_INVENTORY, out card_inventory_data, true))
			return false;
		
		Dictionary<string, object> items_data = null;
		if (!DictHelper.try_get_object(data, KEY_ITEMS, out items_data, true))
			return false;
		
		Main.CardManager.apply_inventory_data(card_inventory_data, Chest, true);

		// The reward data is built from the current Chest, so refresh must have resolved a
		// definition before a purchase completes.
		ChestRewardData reward_data = new ChestRewardData(Chest.ChestType, items_data);

		if (on_product_chest_open_event != null)
		{
			on_product_chest_open_event(this, reward_data);
		}

		return true;
	}
	
	/// <summary>
	/// Resolves the chest definition for the local profile's arena, using -1 when no profile
	/// exists. base.setup calls this before m_chest_type is parsed, so setup runs it again
	/// afterwards.
	/// </summary>
	public override void refresh()
	{
		base.refresh();

		int arena_id = -1;
		if (Main.PlayerProfileManager.LocalProfile != null)
		{
			arena_id = Main.PlayerProfileManager.LocalProfile.ArenaID;
		}

		Chest = ChestManager.Instance.get_chest_definition(arena_id, m_chest_type);
		if (Chest != null)
		{
			// A resolved chest's name overrides the data title.
			m_display_name_localized = Chest.DisplayName;
		}
	}

	public override void setup(Dictionary<string, object> product_data)
	{
		base.setup(product_data);
		
		// Cleared so the product reports unavailable until the refresh below finds a definition
		// for the parsed type.
		Chest = null;
		if (product_data == null)
			return;
		
		// The type string is matched against ChestBase.CHEST_TYPES.
		DictHelper.try_get_enum(product_data, KEY_TYPE, ChestBase.CHEST_TYPES, out m_chest_type, true);
		refresh();
	}
}
public static class ProductCoupon
{
	//
	// Class to allow one entry per coupon type
	//
	private class CouponWeight : IWeightedObject
	{
		public CouponType CouponType { get; set; }

		public int Weight
		{
			get
			{
				if (CouponType == CouponType.BuyOneGetOne)
				{
					return ABVariables.COUPON_AVAILABILITY_BOGO.Value ? ABVariables.COUPON_WEIGHT_BOGO.Value : 0;
				}
				else if (CouponType == CouponType.Discount)
				{
					return ABVariables.COUPON_AVAILABILITY_DISCOUNT.Value ? ABVariables.COUPON_WEIGHT_DISCOUNT.Value : 0;
				}
				return 0;
			}
		}
	}
	//
	//
	public static event Action on_product_coupon_start_event;
	public static event Action on_product_coupon_claimed_event;

	public static ProductIAPCurrencyPremium DiscountProduct { get; private set; }

	public static CouponSource                    CouponSource { get { return  CouponSource.Invalid; } private set { } }
	public static CouponType                               CouponType { get { return  CouponType.Invalid; }    private set { } }
	public static ProductIAPCurrencyPremium.Variant         Target     { get { return  ProductIAPCurrencyPremium.Variant.Invalid; }  private set { } }

	public static int                              NumIAP { get { return int.MaxValue; } private set { } }
	public static int                              NumRewardCrates { get { return int.MaxValue; } private set { } }
	public static int                              RemainingIAP { get { return int.MaxValue; } }
	public static int                              RemainingRewardCrates { get { return int.MaxValue; } }

	public static double                 EndTime { get { return 0; } private set { } }

    public static bool IsAvailable
    {
        get
        {
            // && binds tighter than ||, so this reads: no type, or a buy-one-get-one coupon
            // without a target, or a discount coupon without its product.
            if ((CouponType == CouponType.Invalid) ||
                (CouponType == CouponType.BuyOneGetOne) && (Target == ProductIAPCurrencyPremium.Variant.Invalid) ||
                (CouponType == CouponType.Discount) && (DiscountProduct == null))
            {
                return false;
            }

            // Reading SecondsRemaining can reset an expired coupon as a side effect.
            return SecondsRemaining > 0;
        }
    }

	public static double SecondsRemaining
	{
		get
		{
			// With EndTime 1000 and CurrentTime 900 this returns 100. Once time has passed, a
			// coupon that still has a type is cleared through reset.
			if (EndTime > Main.CurrentTime)
			{
				return EndTime - Main.CurrentTime;
			}
			else if (CouponType != CouponType.Invalid)
			{
				reset();
			}
			return 0;
		}
	}

	/// <summary>
	/// Calls to this method are compiled away unless DEBUG or UNITY_EDITOR is defined.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	public static void debug_end_early(double seconds)
	{
		EndTime = Main.CurrentTime + seconds;
	}

	//
	// If the app is closed while a coupon is active we need to create the product instance
	// again in order for parts of the UI to be activated. 
	//
	public static void setup()
	{
		// Registers the purchase listener first, so purchases are watched even when no coupon is
		// active.
		add_listeners();
		if (SecondsRemaining <= 0.0)
			return;
		
		// A buy-one-get-one coupon needs only its target variant, which is already stored; only
		// discount coupons need their product looked up again.
		if (CouponType == CouponType.BuyOneGetOne)
			return;
		
		DiscountProduct = ProductManager.Instance.get_discounted_product(Target);
		if (DiscountProduct == null)
		{
			// Product has been removed from list of purchasable items.
			// Clear all data as we can't track it.
			reset();
		}
	}
	
	public static void start(ProductIAPCurrencyPremium.Variant product_variant, CouponType coupon_type, CouponSource coupon_source)
	{
		DiscountProduct = null;

		CouponSource = coupon_source;
		CouponType    = coupon_type;	
		Target        = product_variant;
		// 24 × 60 × 60 = 86400 seconds, so with CurrentTime 1000 the coupon ends at 87400.
		EndTime       = Main.CurrentTime + 24.0 * 60.0 * 60.0; // A day from now.
		
		ProductIAPCurrencyPremium premium_product = ProductManager.Instance.get_product(Target);
		// A target with no matching product, or a discount coupon with no discounted product, is
		// reset at once, and no start event is raised.
		if (premium_product == null)
		{
			reset();
			return;
		}
		if (CouponType == CouponType.Discount)
		{
			DiscountProduct = ProductManager.Instance.get_discounted_product(Target);
			if (DiscountProduct == null)
			{
				reset();
				return;
			}
		}
		
		if (on_product_coupon_start_event != null)
		{
			on_product_coupon_start_event();
		}
	}
	
	/// <summary>
	/// Marks the discount product unavailable and sets EndTime to now, so SecondsRemaining then
	/// returns 0.
	/// </summary>
	private static void reset()
	{
		if (DiscountProduct != null)
		{
			DiscountProduct.IsAvailable = false;
		}
		CouponSource = CouponSource.Invalid;
		CouponType    = CouponType.Invalid;
		Target        = ProductIAPCurrencyPremium.Variant.Invalid;
		EndTime       = Main.CurrentTime;
	}

	private static void consume_coupon(ProductIAPCurrencyPremium product)
	{
		// This is Unity's object test, which is false both for null and for a destroyed component.
		if (!product)
			return;
		bool proceed = false;
		if (CouponType == CouponType.BuyOneGetOne && product.ProductVariant == Target)
		{
			// The bonus equals the product's full premium amount, VIP bonus and gifts included,
			// and is recorded as an IAP source.
			PlayerResourceManager.Instance.add_amount(PlayerResourceType.CurrencyPremium,
				product.get_amount(PlayerResourceType.CurrencyPremium, true), PlayerResourceSource.IAP);
			proceed = true;
		}
		else if (product == DiscountProduct)
		{
			proceed = true;
		}
		if (!proceed)
			return;

		if (on_product_coupon_start_event != null)
		{
			on_product_coupon_start_event();
		}
		reset();
	}

	private static void add_listeners()
	{
		ProductBase.on_purchased_event += on_product_purchase_listener;
	}

	private static void on_product_purchase_listener(ProductBase product, ProductSource source)
	{
		// Non-IAP purchases are ignored. The as cast yields null for other IAP types, and
		// consume_coupon returns early on null.
		if (!(product is ProductIAP))
			return;
		
		if (IsAvailable)
		{
			consume_coupon(product as ProductIAPCurrencyPremium);
		}
	}
}
/// <summary>
/// Base class for all IAP product types.
/// </summary>
[System.Serializable]
public abstract class ProductIAP : ProductBase
{
	/// <summary>
	/// For example, CurrencyPremium and Two fill this template as "CurrencyPremiumVariantTwo".
	/// </summary>
	protected const string OFFER_ID_TEMPLATE      = "{0}Variant{1}";
	protected const string OFFER_ID_PACK_TEMPLATE = "{0}{1}";
	protected const string OFFER_ID_SALE_TEMPLATE = "{0}Sale{1}";

	private const string SAVE_KEY_NUM_PURCHASES = "ProductIAP::NumPurchases";

	/// <summary>
	/// setup uses this table to bucket an offer's USD price into a PriceTier.
	/// </summary>
	public static readonly Dictionary<PriceTier, float> USD_PRICE = new Dictionary<PriceTier, float>()
	{
		{ PriceTier.One,        0.99f },
		{ PriceTier.Two,        1.99f },
		{ PriceTier.Five,       4.99f },
		{ PriceTier.Ten,        9.99f },
		{ PriceTier.Twenty,    19.99f },
		{ PriceTier.TwentyFive,24.99f },
		{ PriceTier.Fifty,     49.99f },
		{ PriceTier.Hundred,   99.99f }
	};

	//
	// Properties:
	//
	public PriceTier PriceTier { get; private set; }
	
	protected abstract string OfferKey  { get; } 
	protected abstract string OfferName { get; } // "CurrencyPremiumVariantTwo"
	protected abstract string SaleName  { get; } // "CurrencyPremiumSaleTwo"

	/// <summary>
	/// Set by purchase and read later when the receipt callback completes the purchase.
	/// </summary>
	private ProductSource m_product_source = ProductSource.Invalid;
	
	/// <summary>
	/// Read from the offer's consumable info under OfferKey in setup; it is the base of get_amount
	/// and Appraisal.
	/// </summary>
	private int m_base_amount;

	private string m_display_price_appraisal = string.Empty;
	private string m_display_price_amount    = string.Empty;
	private string m_display_price_prefix    = string.Empty;

    public static int NumPurchases
	{
		// Stored through SaveSystem, so the count persists; it starts at 0.
		get { return SaveSystem.get_int(SAVE_KEY_NUM_PURCHASES, 0); }
		private set { SaveSystem.set_int(SAVE_KEY_NUM_PURCHASES, value); }
	}

	public string DisplayPrice
	{
		get
		{
			// A space is added only when the prefix is longer than one character: "$" gives
			// "$0.99", while "US$" gives "US$ 0.99". An empty result shows the localized buy label
			// instead.
			var result = DisplayPricePrefix + (DisplayPricePrefix.Length > 1 ? " " : string.Empty) + DisplayPriceAmount;
			return string.IsNullOrEmpty(result) ? Localization.Get("LABEL_BUY") : result;
		}
	}

	public string DisplayPriceAmount
	{
		get
		{
			// When fetching yields an empty string, the fetch is attempted again on every read.
			if (string.IsNullOrEmpty(m_display_price_amount))
			{
				fetch_display_price();
			}
			return m_display_price_amount;
		}
	}

	public string DisplayPricePrefix
	{
		get
		{
			if (string.IsNullOrEmpty(m_display_price_prefix))
			{
				fetch_display_price();
			}
			return m_display_price_prefix;
		}
	}

	public string Appraisal
	{
		get
		{
			if (string.IsNullOrEmpty(m_display_price_appraisal))
			{
				// The base amount is valued at the manager's price per premium unit, and valid
				// gifts add their appraisals.
				double price = m_base_amount * ProductManager.Instance.calculate_price_per_currency_premium();
				for (int i = 0; i < Gifts.Count; ++i)
				{
					if (Gifts[i] != null && Gifts[i].IsValid)
					{
						price += Gifts[i].appraise();
					}
				}
				// Rounds up, then drops a cent: 7.30 becomes 8 and then 7.99. The value is cached
				// once computed.
				price = System.Math.Ceiling(price) - 0.01;
				m_display_price_appraisal = DisplayPricePrefix + (DisplayPricePrefix.Length > 1 ? " " : string.Empty) + price.ToString("0.00");
				// If the store price uses a comma, the decimal point is swapped to match, so
				// "7.99" becomes "7,99".
				if(DisplayPrice.Contains(","))
				{
					m_display_price_appraisal = m_display_price_appraisal.Replace('.', ',');
				}
			}
			return m_display_price_appraisal;
		}
	}

	public IAPOffer Offer
	{
		get
		{
			// Looked up by name on each access, so repeated reads repeat the search.
			return IAPHelper.get_offer_by_name(OfferName, SaleName);
		}
	}

	public override bool IsOnSale
	{
		get
		{
			return CurrencyPremiumSale.IsAvailable;
		}
	}

	public virtual PlayerResourceType PlayerResourceType
	{
		get { return PlayerResourceType.Invalid; }
	}

	public override void setup(Dictionary<string, object> product_data)
	{
		base.setup(product_data);
		// Purchases complete only through this receipt callback; see
		// on_receipt_validated_listener.
		IAPReceiptManager.on_receipt_validated_event += on_receipt_validated_listener;

		if (Offer == null)
			return;

		// The tier defaults to One, and a USD price that fails to parse leaves usd_price at 0.
		float usd_price = USD_PRICE[PriceTier.One];
		this.PriceTier = PriceTier.One;
		float.TryParse(Offer.USDPrice, out usd_price);
		// Walks the PriceTier values in the order Enum.GetValues returns them and keeps the last
		// one whose table price does not exceed the offer's. If the tiers ascend, 4.99 ends on
		// Five and 3.00 ends on Two.
		foreach (PriceTier entry_price_tier in Enum.GetValues(typeof(PriceTier)))
		{
			if (USD_PRICE[entry_price_tier] > usd_price)
				break;
			this.PriceTier = entry_price_tier;
		}

		var consumable_info = Offer.consumable_info;
		consumable_info.TryGetValue(OfferKey, out m_base_amount);
	}

	/// <summary>
	/// Purchase this instance.
	/// </summary>
	public override void purchase(ProductSource source, int amount = 1)
	{
		m_product_source = source;
		// Progression data is attached to the offer purchase as metric parameters.
		var metric_parameters = new Dictionary<string, string>();
		GameMetrics.Instance.build_progression_data(metric_parameters);
		Offer.purchase(metric_parameters);
	}

	/// <summary>
	/// Gets the amount associated with this Product and Resource.
	/// </summary>
	/// <returns>Resource amount.</returns>
	public int get_amount(PlayerResourceType player_resource_type = PlayerResourceType.CurrencyPremium, bool include_gifts = true)
	{
		int amount = 0;
		if (player_resource_type == PlayerResourceType.CurrencyPremium)
		{
			// The VIP bonus is rounded up: a base of 100 with a coefficient of 0.125 gives 100 +
			// ceil(12.5) = 113.
			amount += m_base_amount + (int)System.Math.Ceiling(VIPManager.Instance.CoefficientCurrencyPremium * m_base_amount);
		}
		if (include_gifts && Gifts != null)
		{
			// When requested, gift amounts of the requested resource type are added, even for
			// resource types other than premium currency.
			amount += GameHelperVelrerio.get_amount(Gifts, player_resource_type);
		}
		return amount;
	}

	/// <summary>
	/// Compares the sale offer amount with the regular offer amount.
	/// </summary>
	/// <returns>The extra fraction the sale offer grants, or 0 when there is no sale.</returns>
	public float get_percent_free()
	{
		if (!IsOnSale)
		{
			return 0;
		}
		
		var sale_offer = IAPHelper.get_offer_by_name(SaleName, null);
		if (sale_offer == null)
		{
			return 0;
		}

		var offer = IAPHelper.get_offer_by_name(OfferName, null);
		if (offer == null)
		{
			return 0;
		}

		int sale_amount = 0;
		var consumable_info = sale_offer.consumable_info;
		if (!consumable_info.TryGetValue(OfferKey, out sale_amount))
		{
			// No sale amount specified means no sale exists at this time.
			return 0;
		}
		
		int full_amount = 0;
		consumable_info = offer.consumable_info;
		if (!consumable_info.TryGetValue(OfferKey, out full_amount))
		{
			return 0;
		}
		// The result is the extra fraction the sale grants: a sale amount of 120 against 100 gives
		// (120 − 100) / 100 = 0.2.
		return (float)(sale_amount - full_amount) / (float)full_amount;
	}

	protected virtual void on_purchase_successful()
	{
		// The persisted counter is raised before completion. A purchase that reaches here with no
		// recorded source is treated as an IAP source.
		NumPurchases++;
		if (m_product_source == ProductSource.Invalid)
		{
			m_product_source = ProductSource.IAP;
		}
		finalize_purchase(m_product_source);
	}

	protected virtual void setup_gifts()
	{
		for (int i = 0; i < Gifts.Count; i++)
		{
			Gifts[i].setup();
		}
	}

	private void on_receipt_validated_listener(IAPReceipt receipt, IAPOffer offer)
	{
		// Every IAP product subscribes to receipt validation, so each product filters for receipts
		// of its own offer.
		if (offer != Offer)
			return;
		on_purchase_successful();
	}

	private void fetch_display_price()
	{
		var full_price = Offer == null ? string.Empty :
			Application.isEditor ? Offer.USDPrice : Offer.Price;
		if (string.IsNullOrEmpty(full_price))
		{
			m_display_price_appraisal = string.Empty;
			m_display_price_amount = string.Empty;
			m_display_price_prefix = string.Empty;
			return;
		}

		var builder1 = new System.Text.StringBuilder(full_price.Length);
		var builder2 = new System.Text.StringBuilder(full_price.Length);
		for (int i = 0; i < full_price.Length; i++)
		{
			var c = full_price[i];
			// Digits, '.' and ',' form the amount. Other characters count as prefix only before
			// the first digit and are dropped after it. So "€4,99" gives prefix "€" and amount
			// "4,99", and "4.99 €" gives amount "4.99" with an empty prefix.
			if (char.IsDigit(c) || c == '.' || c == ',')
			{
				builder2.Append(c);
			}
			else if (builder2.Length == 0)
			{
				builder1.Append(c);
			}
		}
		m_display_price_amount = builder2.ToString();
		m_display_price_prefix = builder1.ToString();
	}
}
/// <summary>
/// Premium currency IAP product.
/// </summary>
[System.Serializable]
public class ProductIAPCurrencyPremium : ProductIAP
{
	private const string OFFER_KEY = "CurrencyPremium";

	public enum Variant
	{
		Invalid    =  -1,
		One        =  1,
		Two        =  2,
		Three      =  3,
		Four       =  4,
		Five       =  5,
		Six        =  6,
		Seven      =  7,
		Eight      =  8,
		DiscountThree = 23,
		DiscountFour  = 24,
		DiscountFive  = 25,
		DiscountSix   = 26,
		DiscountSeven = 27,
		DiscountEight = 28,
	};
	[SerializeField]
	private Variant m_variant = Variant.Invalid;

	public double PreviousDelta { get; private set; }

	/// <summary>
	/// Set true by setup when data arrives; ProductCoupon.reset sets it false on the discount
	/// product.
	/// </summary>
	public bool IsAvailable { get; set; }

	public Variant ProductVariant
	{
		get { return m_variant; }
	}

	public override PlayerResourceType PlayerResourceType
	{
		get { return PlayerResourceType.CurrencyPremium; }
	}

	public bool IsPack            { get { return false; } }

	public bool IsStarterPack     { get { return false; } }

	public bool IsVanilla         { get { return true; } }

	public bool IsVanillaDiscount { get { return false; } }

	protected override string OfferKey  { get { return OFFER_KEY; } }

	protected override string OfferName { get {
		// IsVanilla is true, so the variant template is used: DiscountThree gives
		// "CurrencyPremiumVariantDiscountThree".
		return string.Format(IsVanilla ? OFFER_ID_TEMPLATE : OFFER_ID_PACK_TEMPLATE,
			PlayerResourceType.CurrencyPremium, ProductVariant);} }

	protected override string SaleName  { get {
		return IsVanilla ? string.Format(OFFER_ID_SALE_TEMPLATE,
			PlayerResourceType.CurrencyPremium, ProductVariant) : string.Empty;
	} }

	public static Variant get_product_vairant(string product_variant_string)
	{
		try
		{
			// Strips the offer key and parses the rest case-insensitively, so "CurrencyPremiumtwo"
			// gives Variant.Two. Any exception, including one from a null string, yields Invalid.
			product_variant_string = product_variant_string.Replace(OFFER_KEY, string.Empty);
			return (Variant)Enum.Parse(typeof(Variant), product_variant_string, true);
		}
		catch (Exception) {}
		return Variant.Invalid;
	}

	public override void setup(Dictionary<string, object> product_data)
	{
		base.setup(product_data);
		IsAvailable = product_data != null;
	}

	public override void localize_strings()
	{
		string loc_key;
		// Variants without a key in the table keep whatever name they already have.
		if (StringDefinitions.KEYS_DISPLAY_NAME_PRODUCT_CURRENCY_PREMIUM.TryGetValue(ProductVariant, out loc_key))
		{
			m_display_name_localized = Localization.Get(loc_key);
		}
	}
}
/// <summary>
/// Currency premium subscription.
/// </summary>
[System.Serializable]
public class ProductIAPSubscription : ProductIAP
{
	public enum Variant
	{
		Invalid = -1,

		CurrencyPremiumA = 0
	}

	//
	// Properties:
	//
	[SerializeField]
	private Variant m_variant = Variant.Invalid;

	public bool IsAvailable
	{
		get
		{
			if (m_variant == Variant.CurrencyPremiumA)
			{
				// Both the A/B flag and the player's level requirement must pass; any other
				// variant is never available.
				return ABVariables.CURRENCY_PREMIUM_SUBSCRIPTION_ENABLED.Value &&
					Main.MetaGamePlayer.Level >= ABVariables.CURRENCY_PREMIUM_SUBSCRIPTION_REQUIRED_LEVEL.Value;
			}
			return false;
		}
	}
	public Variant ProductVariant
	{
		get { return m_variant; }
	}

	public override PlayerResourceType PlayerResourceType
	{
		get
		{
			if (m_variant == Variant.CurrencyPremiumA)
			{
				return PlayerResourceType.CurrencyPremium;
			}
			return PlayerResourceType.Invalid;
		}
	}

	protected override string OfferKey
	{
		get
		{
			if (m_variant == Variant.CurrencyPremiumA)
			{
				return PlayerResourceType.CurrencyPremium.ToString();
			}
			return string.Empty;
		}
	}
	protected override string OfferName
	{
		get
		{
			if (m_variant == Variant.CurrencyPremiumA)
			{
				// For CurrencyPremiumA this gives "CurrencyPremiumSubscriptionA"; other variants
				// get an empty name.
				return OfferKey + "SubscriptionA";
			}
			return string.Empty;
		}
	}
	protected override string SaleName { get { return string.Empty; } }

	protected override void on_purchase_successful()
	{
		if (m_variant == Variant.CurrencyPremiumA)
		{
			// The subscription is started before the base counts the purchase and raises
			// on_purchased_event, so listeners to that event already see it running.
			CurrencyPremiumSubscription.start();
		}

		base.on_purchase_successful();
	}
}
