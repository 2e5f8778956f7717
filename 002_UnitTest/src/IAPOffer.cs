using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// One store product as IAPManager's asset lists it: its store id (sku), its name in the game, its
/// USD price and its actions, each "ActionName=value" (e.g. "CurrencyPremium=100").
/// </summary>
[Serializable]
public class IAPOffer
{
	[SerializeField] private string m_offer_id;
	[SerializeField] private string m_name;
	[SerializeField] private string m_usd_price;
	[SerializeField] private bool m_enabled = true;
	/// <summary>
	/// Name of the regular offer this one replaces while a sale runs; empty for regular offers.
	/// </summary>
	[SerializeField] private string m_sale_of;
	[SerializeField] private string[] m_actions = new string[0];

	private string m_store_price;
	private List<IAPOfferActionConsumable> m_consumables;
	private Dictionary<string, int> m_consumable_info;

	public string OfferID { get { return m_offer_id; } }
	public string Name { get { return m_name; } }
	public string USDPrice { get { return m_usd_price; } }
	public bool OfferEnabled { get { return m_enabled; } set { m_enabled = value; } }
	public string SaleOf { get { return m_sale_of; } }

	/// <summary>
	/// The store's localized price, or the USD price while the store has not reported one.
	/// </summary>
	public string Price
	{
		get
		{
			if (!string.IsNullOrEmpty(m_store_price))
			{
				return m_store_price;
			}
			return string.IsNullOrEmpty(m_usd_price) ? string.Empty : "$" + m_usd_price;
		}
		set { m_store_price = value; }
	}

	public Dictionary<string, int> consumable_info
	{
		get
		{
			setup_actions();
			return m_consumable_info;
		}
	}

	public void purchase(Dictionary<string, string> metric_parameters)
	{
		IAPManager.Instance.purchase(this, metric_parameters);
	}

	public void unlock_from_purchase()
	{
		setup_actions();
		for (int i = 0; i < m_consumables.Count; ++i)
		{
			m_consumables[i].unlock_from_purchase();
		}
	}

	/// <summary>
	/// Creates the actions once; an unknown action or one whose value it rejects is left out.
	/// </summary>
	private void setup_actions()
	{
		if (m_consumables != null)
		{
			return;
		}
		m_consumables = new List<IAPOfferActionConsumable>();
		m_consumable_info = new Dictionary<string, int>();
		for (int i = 0; i < m_actions.Length; ++i)
		{
			string[] parts = m_actions[i].Split(new char[] { '=' }, 2);
			string action_name = parts[0].Trim();
			Type type = find_action_type(action_name);
			if (type == null)
			{
				Debug.LogWarning(string.Format("IAPOffer {0}: unknown action {1}", m_name, action_name));
				continue;
			}
			IAPOfferActionConsumable action = (IAPOfferActionConsumable)Activator.CreateInstance(type);
			action.name = m_name + "." + action_name;
			if (!action.initialize(parts.Length > 1 ? parts[1].Trim() : string.Empty))
			{
				continue;
			}
			m_consumables.Add(action);
			m_consumable_info[action_name] = action.get_num_consumables();
		}
	}

	/// <summary>
	/// The consumable action class whose IAPOfferActionName is action_name.
	/// </summary>
	private static Type find_action_type(string action_name)
	{
		foreach (Type type in typeof(IAPOfferActionConsumable).Assembly.GetTypes())
		{
			IAPOfferActionNameAttribute attribute = Attribute.GetCustomAttribute(type, typeof(IAPOfferActionNameAttribute)) as IAPOfferActionNameAttribute;
			if (attribute != null && attribute.Name == action_name && typeof(IAPOfferActionConsumable).IsAssignableFrom(type))
			{
				return type;
			}
		}
		return null;
	}
}
