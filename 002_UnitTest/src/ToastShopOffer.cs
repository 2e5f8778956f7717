/*
 * Toast that advertises one of several shop offers. Each show picks an offer at random, activates
 * only that offer's display, and shifts weights toward the picked one by m_weight_delta. A click
 * opens the shop at the picked offer's product variant. Relevance needs an AB flag, a minimum
 * player level, an available premium pack and a cooldown since the last dismissal.
 */
using System;
using System.Collections;
using UnityEngine;

public class ToastShopOffer : ToastBase
{
	[Serializable]
	private class ShopOffer : IWeightedObject
	{
		[SerializeField] private GameObject m_display;
		[SerializeField] private int m_weight;
		[SerializeField] private ProductStandardPlayerResource.Variant m_player_resource_variant = ProductStandardPlayerResource.Variant.Invalid;

		public ProductStandardPlayerResource.Variant ProductPlayerResourceVariant
		{
			get
			{
				return m_player_resource_variant;
			}
		}

		public int Weight
		{
			get
			{
				return m_weight;
			}
		}

		internal void change_weight(int delta)
		{
			m_weight += delta;
			// Example: weight 95 plus 10 becomes 100, and weight 15 minus 10 becomes 10.
			m_weight = Mathf.Clamp(m_weight, 10, 100);
		}

		internal void set_active(bool active)
		{
			NGUITools.SetActive(m_display, active);
		}
	}

	private const string SAVE_KEY_TIME_DISMISSED = "ToastShopRandomProduct::TimeDismissed";
	[SerializeField] private int m_weight_delta;
	[SerializeField] private ShopOffer[] m_offers;
	/// <summary>
	/// Set in show. on_click reads it, so it is only valid after a show.
	/// </summary>
	private ShopOffer m_active_offer;

	private double TimeDismissed
	{
		get
		{
			return SaveSystem.get_double(SAVE_KEY_TIME_DISMISSED);
		}
		set
		{
			SaveSystem.set_double(SAVE_KEY_TIME_DISMISSED, value);
		}
	}

	public override void on_click()
	{
		base.on_click();
		TimeDismissed = Main.CurrentTime;
		MonoBehaviourSingleton<ScreenManager>.Instance.@get<ScreenShop>().show(m_active_offer.ProductPlayerResourceVariant, UIShowSource.ToastShopOffer);
	}

	public override bool is_relevant()
	{
		// The feature flag and level gate come first, and they hide even a toast that is already
		// counting down.
		if(!ABVariables.SHOP_TOAST_OFFER_AVAILABLE.Value || ABVariables.SHOP_TOAST_OFFER_REQUIRED_LEVEL.Value > Main.MetaGamePlayer.Level)
		{
			return false;
		}
		
		// While counting down the toast stays relevant, without re-checking pack availability or
		// the cooldown.
		if(m_remaining_wait > 0.0f)
		{
			return true;
		}
		
		if(!MonoBehaviourSingleton<ProductManager>.Instance.IsCurrencyPremiumPackAvailable)
		{
			return false;
		}
		
		// Example: dismissed at 500 with a time-off of 300, it stays hidden until time 800.
		if(Main.CurrentTime - TimeDismissed < ABVariables.SHOP_TOAST_OFFER_TIME_OFF.Value)
		{
			return false;
		}

		return true;
	}

	public override void show()
	{
		base.show();
		m_active_offer = ListExtensions.get_random_entry(m_offers);

		for (int i = 0; i < m_offers.Length; ++i)
		{
			// The picked offer gains m_weight_delta and every other offer loses it. With a delta
			// of 10 and weights 50/50, picking the first gives 60/40.
			m_offers[i].change_weight(m_weight_delta * (m_active_offer == m_offers[i] ? 1 : -1));
			m_offers[i].set_active(m_active_offer == m_offers[i]);
		}
	}

	protected override int fetch_priority()
	{
		return ABVariables.TOAST_PRIORITY_SHOP_OFFER.Value;
	}

	protected override void on_show_tweens_finished()
	{
		base.on_show_tweens_finished();
		m_remaining_wait = ABVariables.SHOP_TOAST_OFFER_TIME_ON.Value;
		StartCoroutine(waiting_coroutine());
	}

	protected override IEnumerator on_wait()
	{
		if (m_remaining_wait <= 0.0f)
		{
			TimeDismissed = Main.CurrentTime;
		}

		yield break;
	}
}
