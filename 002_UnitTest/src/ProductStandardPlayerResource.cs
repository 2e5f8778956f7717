/*
 * Grants soft currency as a product: setup hands the data to the base class, then reads an integer
 * amount and wraps it as a soft-currency change. Variant and amount may also come from serialized
 * fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProductStandardPlayerResource : ProductStandard {
    //=================================================
    /**
     * Types
     */
    //=================================================
    public enum Variant {
        Invalid = -1,
        /// <summary>
        /// Numbering starts at 1, so CurrencySoftTwo is 2 and CurrencySoftThree is 3; no member
        /// uses 0.
        /// </summary>
        CurrencySoftOne = 1,
        CurrencySoftTwo,
        CurrencySoftThree,
    }


    //=================================================
    //=================================================
    #region Fields

    private const string KEY_AMOUNT = "amount";

    [SerializeField]
    private PlayerResourceChangeData m_amount;

    [SerializeField]
    private Variant m_variant = Variant.Invalid;


    //=================================================
    //=================================================
    public ProductStandardPlayerResource() {
    }

    public override string Category {
        get { return "Gold"; }
    }

    /// <summary>
    /// Gets the product variant.
    /// </summary>
    /// <value>The product variant.</value>
    public Variant ProductVariant {
        get { return m_variant; }
    }

    public PlayerResourceChangeData Amount {
        get { return m_amount; }
        protected set { m_amount = value; }
    }

    #endregion

    //=================================================
    //=================================================
    #region Others

    public override void setup(Dictionary<string, object> product_data) {
        base.setup(product_data);

        // The base setup still runs on null data; only amount parsing is skipped.
        if(product_data == null) {
            return;
        }

        int amount = 0;
        // On failure the amount keeps its previous value, such as the serialized one.
        if(!DictHelper.try_get_int(product_data, KEY_AMOUNT, out amount, true)) {
            return;
        }
        // Always soft currency, whatever the variant.
        m_amount = new PlayerResourceChangeData(PlayerResourceType.CurrencySoft, amount);

    }

    #endregion

}
