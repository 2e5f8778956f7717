using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Extra content an IAP product grants with its purchase: a Sale gift (bonus resources while the
/// premium currency sale runs) or a Pack gift (resources and shop products).
/// </summary>
public class GiftWithPurchase : MonoBehaviour
{
	[SerializeField] private GiftWithPurchaseType m_gift_with_purchase_type;
	[SerializeField] private List<PlayerResourceChangeData> m_player_resources = new List<PlayerResourceChangeData>();
	[SerializeField] private List<ProductShop> m_products = new List<ProductShop>();

	private Dictionary<ProductShop, int> m_product_counts = null;

	public GiftWithPurchaseType GiftWithPurchaseType
	{
		get { return m_gift_with_purchase_type; }
	}

	public List<PlayerResourceChangeData> PlayerResources
	{
		get { return m_player_resources; }
	}

	/// <summary>
	/// Each shop product in the gift with how many of it come.
	/// </summary>
	public Dictionary<ProductShop, int> Products
	{
		get
		{
			if (m_product_counts == null)
			{
				setup();
			}
			return m_product_counts;
		}
	}

	public int NumItems
	{
		get { return PlayerResources.Count + Products.Count; }
	}

	/// <summary>
	/// A Sale gift only counts while the sale runs.
	/// </summary>
	public bool IsValid
	{
		get
		{
			if (m_gift_with_purchase_type == GiftWithPurchaseType.Sale)
			{
				return CurrencyPremiumSale.IsAvailable;
			}
			return NumItems > 0;
		}
	}

	public void setup()
	{
		m_product_counts = new Dictionary<ProductShop, int>();
		for (int i = 0; i < m_products.Count; ++i)
		{
			if (m_products[i] == null)
			{
				continue;
			}
			int count = 0;
			m_product_counts.TryGetValue(m_products[i], out count);
			m_product_counts[m_products[i]] = count + 1;
		}
	}

	public int get_amount(PlayerResourceType player_resource_type)
	{
		if (!IsValid)
		{
			return 0;
		}
		int amount = 0;
		for (int i = 0; i < m_player_resources.Count; ++i)
		{
			if (m_player_resources[i].PlayerResourceType == player_resource_type)
			{
				amount += m_player_resources[i].Amount;
			}
		}
		return amount;
	}

	/// <summary>
	/// USD worth of the gift, from its premium currency and the premium currency prices of its
	/// products.
	/// </summary>
	public double appraise()
	{
		int currency_premium = get_amount(PlayerResourceType.CurrencyPremium);
		foreach (KeyValuePair<ProductShop, int> pair in Products)
		{
			PlayerResourceChangeData price = pair.Key.Price;
			if (price != null && price.PlayerResourceType == PlayerResourceType.CurrencyPremium)
			{
				currency_premium += price.Amount * pair.Value;
			}
		}
		return currency_premium * MonoBehaviourSingleton<ProductManager>.Instance.calculate_price_per_currency_premium();
	}

	/// <summary>
	/// Grants the gift's resources; its shop products come from the server with the purchase.
	/// </summary>
	public void activate(ProductSource source)
	{
		if (!IsValid)
		{
			return;
		}
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(m_player_resources, ProductBase.transpose_source(source));
	}
}
