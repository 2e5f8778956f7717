using System;
using System.Collections.Generic;
using System.Diagnostics;

using UnityEngine;

using Debug = UnityEngine.Debug;

/// <summary>
/// Starter pack.
/// </summary>
public static class StarterPack {
    private const string SAVE_KEY_NUM_PRODUCTS_CYCLED = "StarterPack::NumProductsCycled";
    private const string SAVE_KEY_TIME_FIRST_AVAILABLE = "StarterPack::TimeFirstAvailable";
    private const string SAVE_KEY_TIME_NEXT_CYCLE = "StarterPack::TimeNextCycle";

    /// <summary>
    /// Each price tier keeps its own saved variant index, so cycling in one tier does not move
    /// another tier's position.
    /// </summary>
    private static readonly Dictionary<PriceTier, string> SAVE_KEY_IAP_INDEX = new Dictionary<PriceTier, string> {
        { PriceTier.One, "StarterPack::IndexOne" },
        { PriceTier.Two, "StarterPack::IndexTwo" },
        { PriceTier.Five, "StarterPack::IndexFive" },
        { PriceTier.Ten, "StarterPack::IndexTen" },
        { PriceTier.Twenty, "StarterPack::IndexTwenty" },
        { PriceTier.TwentyFive, "StarterPack::IndexTwentyFive" },
        { PriceTier.Fifty, "StarterPack::IndexFifty" },
        { PriceTier.Hundred, "StarterPack::IndexHundred" },
    };

    private static List<ProductIAPCurrencyPremium> s_products = null;

    /// <summary>
    /// Max starts at the lowest tier and min at the highest, so setup overwrites both with the
    /// first product it finds.
    /// </summary>
    private static PriceTier s_price_tier_max = PriceTier.One;
    private static PriceTier s_price_tier_min = PriceTier.Hundred;

    /// <summary>
    /// Gets the product.
    /// </summary>
    /// <value>The product.</value>
    public static ProductIAPCurrencyPremium Product {
        get;
        private set;
    }

    /// <summary>
    /// Gets a value indicating whether this <see cref="StarterPack"/> is available.
    /// </summary>
    /// <value><c>true</c> if is available; otherwise, <c>false</c>.</value>
    public static bool IsAvailable {
        get {
            // has product?
            if(ProductVariant == ProductIAPCurrencyPremium.Variant.Invalid) {
                return false;
            }

            // has it been cycled out?
            ProductManager pm = MonoBehaviourSingleton<ProductManager>.Instance;
            if(pm.HasPurchasedProductIAP) {
                return false;
            }

            // is the player at the required level?
            if(Main.MetaGamePlayer.Level < ABVariables.STARTER_PACK_REQUIRED_LEVEL.Value) {
                return false;
            }

            return true;
        }
    }

    /// <summary>
    /// Gets the product variant.
    /// </summary>
    /// <value>The product variant.</value>
    public static ProductIAPCurrencyPremium.Variant ProductVariant {
        get { return Product != null ? Product.ProductVariant : ProductIAPCurrencyPremium.Variant.Invalid; }
    }

    /// <summary>
    /// Gets the products cycled.
    /// </summary>
    /// <value>The products cycled.</value>
    public static double NumProductsCycled {
        // Stored as a double. Once it reaches the product count, refresh_product stops offering
        // the pack.
        get { return SaveSystem.get_double(SAVE_KEY_NUM_PRODUCTS_CYCLED, 0.0); }
        private set { SaveSystem.set_double(SAVE_KEY_NUM_PRODUCTS_CYCLED, value); }
    }

    /// <summary>
    /// Gets the seconds remaining.
    /// </summary>
    /// <value>The seconds remaining.</value>
    public static double SecondsRemaining {
        get { return TimeNextCycle - Main.CurrentTime; }
    }

    /// <summary>
    /// Gets the time first available.
    /// </summary>
    /// <value>The time first available.</value>
    public static double TimeFirstAvailable {
        // Defaults to now when unset, so before the pack is first shown the elapsed time is zero
        // and no price reduction applies.
        get { return SaveSystem.get_double(SAVE_KEY_TIME_FIRST_AVAILABLE, Main.CurrentTime); }
        private set { SaveSystem.set_double(SAVE_KEY_TIME_FIRST_AVAILABLE, value); }
    }

    /// <summary>
    /// Gets the time next cycle.
    /// </summary>
    /// <value>The time next cycle.</value>
    public static double TimeNextCycle {
        // Zero means no cycle has been scheduled yet; refresh_product checks for it.
        get { return SaveSystem.get_double(SAVE_KEY_TIME_NEXT_CYCLE, 0); }
        private set { SaveSystem.set_double(SAVE_KEY_TIME_NEXT_CYCLE, value); }
    }

    /// <summary>
    /// Debug_s the cycle early.
    /// </summary>
    /// <param name="seconds">Seconds.</param>
    [Conditional("UNITY_EDITOR"), Conditional("DEBUG")]
    public static void debug_cycle_early(double seconds) {
        TimeNextCycle = Main.CurrentTime + seconds;
    }

    /// <summary>
    /// Setup this instance.
    /// </summary>
    public static void setup() {
        // The list is rebuilt on every setup. It stays empty after an IAP purchase, so
        // refresh_product clears Product and returns.
        s_products = new List<ProductIAPCurrencyPremium>(20);

        ProductManager pm = MonoBehaviourSingleton<ProductManager>.Instance;
        if(pm.HasPurchasedProductIAP) {
            return;
        }

        string var_string = ABVariables.STARTER_PACK_VARIANTS.Value;
        if(string.IsNullOrEmpty(var_string)) {
            return;
        }

        // Variants are names separated by '|'. Invalid names and products not flagged as starter
        // packs are skipped, and a name listed twice is added twice.
        string[] strings = var_string.Split('|');
        for(int i = 0; i < strings.Length; ++i) {
            ProductIAPCurrencyPremium.Variant variant = ProductIAPCurrencyPremium.get_product_vairant(strings[i]);
            if(variant == ProductIAPCurrencyPremium.Variant.Invalid) {
                continue;
            }

            ProductIAPCurrencyPremium p = pm.get_product(variant);
            if(p != null && p.IsStarterPack) {
                s_products.Add(p);
            }
        }

        // Records the lowest and highest tier that actually has a product, which fetch_price_tier
        // clamps to.
        for(int i = 0; i < s_products.Count; ++i) {
            if(s_products[i].PriceTier < s_price_tier_min) {
                s_price_tier_min = s_products[i].PriceTier;
            }
            if(s_products[i].PriceTier > s_price_tier_max) {
                s_price_tier_max = s_products[i].PriceTier;
            }
        }
    }

    /// <summary>
    /// Refresh the product.
    /// </summary>
    public static void refresh_product() {
        // Cleared first, so every early return below leaves no offer showing.
        Product = null;
        if(s_products == null || s_products.Count == 0) {
            return;
        }

        // disable all products and see if one should be enabled
        for(int i = 0; i < s_products.Count; ++i) {
            // All starter products are hidden before at most one is enabled again at the end.
            s_products[i].IsAvailable = false;
        }

        // has it been cycled out?
        ProductManager pm = MonoBehaviourSingleton<ProductManager>.Instance;
        if(pm.HasPurchasedProductIAP || NumProductsCycled >= s_products.Count) {
            return;
        }

        // is the player at the required level?
        if(Main.MetaGamePlayer.Level < ABVariables.STARTER_PACK_REQUIRED_LEVEL.Value) {
            return;
        }

        // build a list of products in this price tier
        List<ProductIAPCurrencyPremium> variants = new List<ProductIAPCurrencyPremium>(10);
        PriceTier start_tier = fetch_price_tier();
        PriceTier price_tier = start_tier;

        int products_length = s_products.Count;

        // while we have zero variants look for available variants
        do {
            for(int i = 0; i < products_length; ++i) {
                if(s_products[i].PriceTier == price_tier) {
                    variants.Add(s_products[i]);
                }
            }

            if(variants.Count > 0) {
                break;
            }

            if(price_tier == PriceTier.Hundred) {
                price_tier = PriceTier.One;
            } else {
                price_tier += 1;
            }
        }
        while(price_tier != start_tier);

        // all tiers are not available???
        if(variants.Count == 0) {
            return;
        }

        // Uses the tier the search landed on, which may differ from start_tier.
        int variant_index = SaveSystem.get_int(SAVE_KEY_IAP_INDEX[price_tier], 0);

        // if we don't have the next time set set it
        if(TimeNextCycle == 0) {
            TimeNextCycle = Main.CurrentTime + ABVariables.STARTER_PACK_CYCLE_COOLDOWN.Value;
        }

        // has time elapsed?
        if(SecondsRemaining <= 0) {
            TimeNextCycle = Main.CurrentTime + ABVariables.STARTER_PACK_CYCLE_COOLDOWN.Value;
            // cycle up the index
            if(++variant_index >= variants.Count) {
                variant_index = 0;

                // has it been cycled through all the price tiers?
                if(price_tier <= PriceTier.One) {
                    NumProductsCycled = products_length;
                    return;
                }
            }

            // count as a product cycled
            if(++NumProductsCycled >= products_length) {
                return;
            }
        }

        // save the variant index
        SaveSystem.set_int(SAVE_KEY_IAP_INDEX[price_tier], variant_index);

        // The first time a product is shown, the time is stamped here; fetch_price_tier measures
        // its elapsed time from this point.
        if(!SaveSystem.has_key(SAVE_KEY_TIME_FIRST_AVAILABLE)) {
            TimeFirstAvailable = Main.CurrentTime;
        }

        Product = variants[variant_index];
        Product.IsAvailable = true;
        Product.SortWeight = 0;
    }

    /// <summary>
    /// Fetchs the price tier.
    /// </summary>
    /// <returns>The price tier.</returns>
    private static PriceTier fetch_price_tier() {
        // Starts from the highest tier among the products and lowers it by one, two or three enum
        // steps as elapsed time passes the conversion thresholds. Each step is gated by the
        // maximum number of reductions.
        PriceTier price_tier = s_price_tier_max;
        int adjusted_tier_value = (int)price_tier;

        // how long has it been since the pack became first available?
        double elapsed_time = Main.CurrentTime - TimeFirstAvailable;

        if(elapsed_time < ABVariables.STARTER_PACK_CONVERSION_TIME_ONE.Value) {
            // do nothing
        }
        // is reducing price available?
        else if(elapsed_time < ABVariables.STARTER_PACK_CONVERSION_TIME_TWO.Value && ABVariables.STARTER_PACK_MAX_PRICE_REDUCTIONS.Value >= 1) {
            adjusted_tier_value -= 1;
        }
        else if(elapsed_time < ABVariables.STARTER_PACK_CONVERSION_TIME_THREE.Value && ABVariables.STARTER_PACK_MAX_PRICE_REDUCTIONS.Value >= 2) {
            adjusted_tier_value -= 2;
        }
        else if(ABVariables.STARTER_PACK_MAX_PRICE_REDUCTIONS.Value >= 3) {
            adjusted_tier_value -= 3;
        }

        // Keeps the result within the range of tiers that have products. A tier inside that range
        // may still be empty, which the search in refresh_product handles.
        return (PriceTier)Mathf.Clamp(adjusted_tier_value, (int)s_price_tier_min, (int)s_price_tier_max);
    }
}
