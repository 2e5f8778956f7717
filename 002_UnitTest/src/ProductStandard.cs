/*
 * Base for products bought with a player resource. purchase() sends a buy request, and
 * on_buy_item_result applies any currencies and shop info in the response before finishing or
 * failing the purchase. setup() takes the price amount from server data and keeps the serialized
 * resource type.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ProductStandard : ProductBase
{
	private const string KEY_AMOUNT = "amount";

	private const string KEY_CATEGORY = "category";

	private const string KEY_PRICE = "price";

	private const string KEY_PRODUCT_ID = "product_id";

	[SerializeField]
	protected PlayerResourceChangeData m_price;

	private PlayerResourceChangeData m_price_override;

	public bool WasAvailable { get; set; }

	public virtual bool IsAvailable
	{
		get
		{
			return true;
		}
	}

	public bool IsNewlyAvailable
	{
		get
		{
			return this.IsAvailable && !this.WasAvailable;
		}
	}

	public abstract string Category { get; }

	public virtual PlayerResourceChangeData Price
	{
		get
		{
			// A non-null override takes precedence over the normal price; clear_override restores
			// the normal price.
			return this.m_price_override ?? this.m_price;
		}
	}

	public override void purchase(ProductSource source, int amount = 1)
	{
		if (source == ProductSource.Invalid)
		{
		}
		Dictionary<string, object> dictionary = new Dictionary<string, object>
		{
			{
				"category",
				this.Category
			},
			{
				"product_id",
				this.m_product_id
			},
			{
				"amount",
				amount
			}
		};
		RESTfulServerCallManager.send(RESTfulActionType.ShopBuyItem, dictionary, delegate(GCServerRelay x)
		{
			this.on_buy_item_result(x, source);
		});
	}

	public override void setup(Dictionary<string, object> product_data)
	{
		base.setup(product_data);
		if (product_data == null)
		{
			return;
		}
		int num = 0;
		// A missing or unreadable price becomes 1 rather than 0.
		if (!DictHelper.try_get_int(product_data, "price", out num, false))
		{
			num = 1;
		}
		// Only the amount changes; the resource type comes from the serialized price.
		this.m_price = new PlayerResourceChangeData(this.m_price.PlayerResourceType, num);
	}

	public override void refresh()
	{
		base.refresh();
		this.WasAvailable = this.IsAvailable;
	}

	public void clear_override()
	{
		this.m_price_override = null;
	}

	protected virtual bool finalize_purchase(Dictionary<string, object> data)
	{
		return true;
	}

	protected bool finalize_purchase_price(ProductSource source)
	{
		// Removes the current Price, including any override, from the player's resources.
		return MonoBehaviourSingleton<PlayerResourceManager>.Instance.remove_amount(this.Price, ProductBase.transpose_source(source));
	}

	private void on_buy_item_result(GCServerRelay obj, ProductSource source)
	{
		RESTfulServerCallBase restfulServerCallBase = obj as RESTfulServerCallBase;
		if (!RESTfulServerCallManager.validate_response(restfulServerCallBase, new string[0]))
		{
			this.purchase_failed(source);
			return;
		}
		// The response updates currencies and shop info before the subclass finalizes, so it sees
		// the new state.
		if (restfulServerCallBase.ResponseData.ContainsKey("currencies"))
		{
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.apply_data(restfulServerCallBase.ResponseData, ProductBase.transpose_source(source));
		}
		if (restfulServerCallBase.ResponseData.ContainsKey("shop_info"))
		{
			MonoBehaviourSingleton<ProductManager>.Instance.apply_data(restfulServerCallBase.ResponseData);
		}
		// A subclass returning false from the data check turns a server success into a failed
		// purchase.
		if (this.finalize_purchase(restfulServerCallBase.ResponseData))
		{
			this.finalize_purchase(source);
		}
		else
		{
			this.purchase_failed(source);
		}
	}
}
