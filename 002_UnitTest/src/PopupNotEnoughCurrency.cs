/*
 * Popup shown when the player lacks a currency amount. show(data, ...) resets per-show state and
 * stores the request. For premium it either sends the player to the shop (when the AB flag
 * disables the popup) or opens it. on_show_start then calls refresh, which computes the shortfall
 * and turns on exactly one layout: video reward claimed, video offer, cheapest fitting IAP
 * product, or an image/simple body for premium; a premium-for-soft exchange offer for soft, whose
 * price arrives asynchronously and triggers another refresh. A rewarded video sets the static
 * Pending flag so show_if_pending can reopen the popup in its claim state.
 */
using UnityEngine;

using Data = PlayerResourceChangeData;

public class PopupNotEnoughCurrency : PopupBase
{
	/// <summary>
	/// Layout and button identifiers: the click handlers raise Product, IncentOffer,
	/// CurrencyPremium and OfferWall, while CurrencySoft and IncentSuccess are only ever returned
	/// by get_active_variant.
	/// </summary>
	public enum Variant
	{
		CurrencySoft,
		CurrencyPremium,
		OfferWall,
		Product,
		IncentOffer,
		IncentSuccess,
	}

	/// <summary>
	/// Raised after each tracked button click with the matching variant; every raise is
	/// null-checked because there may be no subscribers.
	/// </summary>
	public static event System.Action<Variant> on_button_click_event;

	[SerializeField] WidgetPlayerResourceChangeData m_widget_player_resource_change_data;
	[SerializeField] WidgetProductIAP m_widget_product_iap;

	[SerializeField] UIButton   m_button_soft_for_premium;
	[SerializeField] GameObject m_display_currency_premium_image;
	[SerializeField] GameObject m_display_currency_premium_incent_offer;
	[SerializeField] GameObject m_display_currency_premium_incent_success;
	[SerializeField] GameObject m_display_currency_premium_simple;
	[SerializeField] GameObject m_display_currency_soft;
	[SerializeField] GameObject m_display_loading;
	[SerializeField] GameObject[] m_display_offer_wall_available;
	[SerializeField] GameObject[] m_display_offer_wall_unavailable;

	[SerializeField] UILabel[] m_label_description;
	[SerializeField] UILabel[] m_label_title;
	[SerializeField] UILabel[] m_label_price;

	/// <summary>
	/// Set by on_web_redirect_complete after a rewarded video and consumed by show_if_pending,
	/// which clears it only when it actually shows the popup.
	/// </summary>
	public static bool Pending { get; set; }
	/// <summary>
	/// Cheapest qualifying premium IAP picked by refresh_currency_premium; reset to null at the
	/// start of every refresh.
	/// </summary>
	public ProductIAPCurrencyPremium Product { get; private set; }
	/// <summary>
	/// Invalid after each show(data) and only updated on the soft-currency path once an exchange
	/// price is known.
	/// </summary>
	public PriceStatus PriceStatus { get; private set; }
	/// <summary>
	/// True only after on_dismiss_click; show(data) resets it to false.
	/// </summary>
	public bool IsDeclined { get; private set; }

	/// <summary>
	/// All four conditions must hold: a request exists, it is for premium currency, the AB switch
	/// is on and the player has reached the configured level.
	/// </summary>
	public bool IsProductAvailable
	{
		get
		{
			return m_player_resource_change_data != null &&
			       m_player_resource_type == PlayerResourceType.CurrencyPremium &&
			       ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_PRODUCT_AVAILABLE.Value &&
			       Main.MetaGamePlayer.Level >= ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_PRODUCT_REQUIRED_LEVEL.Value;
		}
	}

	/// <summary>
	/// Reads m_currency_shortfall, so it is only meaningful after refresh has computed it. Example:
	/// shortfall 5 with a threshold of 10 passes that clause. The video-cache check is skipped in
	/// the editor or when the cache requirement is off.
	/// </summary>
	public bool IsIncentAvailable
	{
		get
		{
			return m_player_resource_change_data != null &&
			       m_player_resource_type == PlayerResourceType.CurrencyPremium &&
			       m_currency_shortfall <= ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_VIDEO_SHORTFALL.Value &&
			       ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_VIDEO_AVAILABLE.Value &&
			       NetworkStateManager.isConnected &&
			       Main.MetaGamePlayer.Level >= ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_VIDEO_REQUIRED_LEVEL.Value &&
				(Application.isEditor || !ABVariables.VIDEO_CACHE_REQUIRE.Value ||
				  AdSystem.has_cached_incentivized_default_video());
		}
	}

	/// <summary>
	/// Stays Invalid until show(data) runs; on_show_start dismisses the popup if it is still
	/// Invalid.
	/// </summary>
	PlayerResourceType 		m_player_resource_type          = PlayerResourceType.Invalid;
	PlayerResourceChangeData 	m_player_resource_change_data;
	PlayerResourceSource 		m_player_resource_source        = PlayerResourceSource.Invalid;
	/// <summary>
	/// Premium cost of covering the soft request; null means not fetched yet, and
	/// refresh_currency_soft then requests it.
	/// </summary>
	PlayerResourceChangeData 	m_exchange_price;
	/// <summary>
	/// Built once in Awake from the AB amount, so later changes to that value are not picked up by
	/// this instance.
	/// </summary>
	PlayerResourceChangeData 	m_incent_reward;
	string						m_card_id;
	System.Action 				m_callback;
	/// <summary>
	/// Requested amount minus current balance, so a positive value means the player is short.
	/// Example: needs 100, owns 60, giving 40.
	/// </summary>
	int 						m_currency_shortfall;
	bool 						m_incent_successful;

	/// <summary>
	/// Returns false while any tutorial is active and leaves Pending set so a later call can retry.
	/// It opens through the base show() with no new data, so the previous request and
	/// m_incent_successful decide the layout.
	/// </summary>
	public static bool show_if_pending()
	{
		if (!Pending || MonoBehaviourSingleton<TutorialManager>.Instance.is_any_active())
		{
			return false;
		}
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupNotEnoughCurrency>().show();
		Pending = false;
		return true;
	}

	public void on_purchase_click()
	{
		m_widget_product_iap.on_purchase_click();
		if (on_button_click_event != null)
		{
			on_button_click_event(Variant.Product);
		}
	}

	/// <summary>
	/// The popup is dismissed before the redirect and passes itself as the redirect owner, which
	/// pairs with the on_web_redirect_complete override below.
	/// </summary>
	public void on_watch_click()
	{
		dismiss();
		MonoBehaviourSingleton<PopupManager>.Instance.web_redirect(this, WebRedirectDestination.VideoProvider, WebRedirectSource.IncentNotEnoughCurrency);
		if (on_button_click_event != null)
		{
			on_button_click_event(Variant.IncentOffer);
		}
	}

	/// <summary>
	/// Only a positive point count counts as success: it marks the reward as earned and sets
	/// Pending so the popup reopens in the claim layout. Zero or negative points change nothing and
	/// return false.
	/// </summary>
	public override bool on_web_redirect_complete(int points = 0)
	{
		var is_success = points > 0;
		if (is_success)
		{
			m_incent_successful = true;
			Pending = true;
		}
		return is_success;
	}

	/// <summary>
	/// Grants the video reward with the AdVideo source, blocks input for the flyoff duration, then
	/// on_flyoffs_complete re-enables input and dismisses.
	/// </summary>
	public void on_claim_click()
	{
		MonoBehaviourSingleton<PlayerResourceManager>.Instance.add_amount(m_incent_reward, PlayerResourceSource.AdVideo);
		disable_input(this);
		float duration = MonoBehaviourSingleton<FlyoffManager>.Instance.show_popup_resource_flyoffs(this, m_incent_reward.PlayerResourceType, m_incent_reward.Amount);
		GameHelper.wait_to_call(this, on_flyoffs_complete, duration, false);
	}

	public void on_get_premium_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.dismiss_all();
		MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_NOT_ENOUGH_CURRENCY.Value, UIShowSource.PopupNotEnoughCurrencyButtonPremium);
		if (on_button_click_event != null)
		{
			on_button_click_event(Variant.CurrencyPremium);
		}
	}

	public void on_dismiss_click()
	{
		// Clearing the exchange price forces a fresh conversion request the next time a soft
		// request is refreshed.
		IsDeclined = true;
		m_exchange_price = null;
		dismiss();
	}

	public override void on_offer_wall_click()
	{
		base.on_offer_wall_click();

		if (on_button_click_event != null)
		{
			on_button_click_event(Variant.OfferWall);
		}
	}

	/// <summary>
	/// If the player can pay the exchange price, purchase() performs the exchange. Otherwise the
	/// popup becomes a premium shortage for that price and drops the callback, so the original
	/// purchase never completes. Example: price 30 premium with 10 owned gives a premium request of
	/// 30 and a shortfall of 20.
	/// </summary>
	public void on_soft_for_premium_click()
	{
		if (MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(m_exchange_price))
		{
			purchase();
		}
		else
		{
			m_player_resource_type = PlayerResourceType.CurrencyPremium;
			m_player_resource_change_data = m_exchange_price;
			m_exchange_price = null;
			m_callback = null;
			refresh();
		}
	}

	/// <summary>
	/// Order matters: a soft request wins first, then an active incent offer, then incent success,
	/// then the active resource-change widget; anything else reports CurrencyPremium.
	/// </summary>
	public Variant get_active_variant()
	{
		if (m_player_resource_type == PlayerResourceType.CurrencySoft)
		{
			return Variant.CurrencySoft;
		}
		if (m_display_currency_premium_incent_offer != null && m_display_currency_premium_incent_offer.gameObject.activeSelf)
		{
			return Variant.IncentOffer;
		}
		if (m_display_currency_premium_incent_success != null && m_display_currency_premium_incent_success.gameObject.activeSelf)
		{
			return Variant.IncentSuccess;
		}
		if (m_widget_player_resource_change_data != null && m_widget_player_resource_change_data.gameObject.activeSelf)
		{
			return Variant.Product;
		}
		return Variant.CurrencyPremium;	
	}

	/// <summary>
	/// State is reset before the request is stored so nothing leaks from a previous show. The
	/// callback runs only through finish, after an exchange or when nothing is missing.
	/// </summary>
	public void show(Data player_resource_change_data, PlayerResourceSource player_resource_source = PlayerResourceSource.Invalid, string card_id = null, UIShowSource source = UIShowSource.UNKNOWN, System.Action callback = null)
	{
		PriceStatus = PriceStatus.Invalid;
		IsDeclined = false;
		m_incent_successful = false;
		m_exchange_price = null;
		m_player_resource_type = player_resource_change_data.PlayerResourceType;
		m_player_resource_change_data = player_resource_change_data;
		m_callback = callback;
		m_player_resource_source = player_resource_source;
		m_card_id = card_id;

		// With the premium popup switched off by its AB flag, premium shortages go straight to the
		// shop and this popup never shows.
		if (m_player_resource_type == PlayerResourceType.CurrencyPremium &&
			!ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_AVAILABLE.Value)
		{
			MonoBehaviourSingleton<ScreenManager>.Instance.get<ScreenShop>().show(ABVariables.SHOP_HYPERLINK_NOT_ENOUGH_CURRENCY.Value, source);
			dismiss();
			return;
		}
		show(source);
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		// Invalid here means show(data) was never called, for example when the base show() runs
		// with no prior request.
		if (m_player_resource_type == PlayerResourceType.Invalid)
		{
			dismiss();
			return;
		}
		refresh();
	}

	protected override void purchase()
	{
		// With a positive shortfall, premium is exchanged for the requested soft data and finish
		// runs from on_exchange_currency. With no shortfall the player already has enough, so
		// finish runs immediately.
		if (m_currency_shortfall > 0)
		{
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.exchange_currency(PlayerResourceType.CurrencyPremium, m_player_resource_change_data, m_player_resource_source, on_exchange_currency, m_card_id);
			return;
		}
		else
		{
			finish();
		}
	}

	/// <summary>
	/// Recomputes the shortfall from the live balance, hides every layout, sets the title, then
	/// lets one branch turn its layout on. Resource types other than soft and premium get only the
	/// title.
	/// </summary>
	void refresh()
	{
		Product = null;
		m_currency_shortfall = m_player_resource_change_data.Amount - MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_amount(m_player_resource_change_data.PlayerResourceType);

		// show the offer wall sections only when the offer wall is enabled
		NGUITools.SetActive(m_display_offer_wall_available,                            ABVariables.OFFER_WALL_SHOW_IN_NOT_ENOUGH_CURRENCY.Value);
		NGUITools.SetActive(m_display_offer_wall_unavailable,                         !ABVariables.OFFER_WALL_SHOW_IN_NOT_ENOUGH_CURRENCY.Value);

		// Everything starts hidden so exactly one layout is visible after the branch below runs.
		NGUITools.SetActive(m_display_currency_premium_image,                          false);
		NGUITools.SetActive(m_display_currency_premium_simple,                         false);
		NGUITools.SetActive(m_display_currency_premium_incent_offer,                   false);
		NGUITools.SetActive(m_display_currency_premium_incent_success,                 false);
		NGUITools.SetActive(m_display_currency_soft,                                   false);
		NGUITools.SetActive(m_widget_product_iap,                                      false);

		UIHelper.set_text(m_label_title, Localization.Format("TITLE_NOT_ENOUGH", StringDefinitions.DISPLAY_NAMES_PLAYER_RESOURCE_PLURAL[m_player_resource_type]));

		if (m_player_resource_type == PlayerResourceType.CurrencyPremium)
		{
			refresh_currency_premium();
		}
		else if (m_player_resource_type == PlayerResourceType.CurrencySoft)
		{
			refresh_currency_soft();
		}
	}

	/// <summary>
	/// Precedence is claimed video reward, then video offer, then a fitting product, then the
	/// AB-chosen image or simple layout.
	/// </summary>
	void refresh_currency_premium()
	{
		if (m_incent_successful)
		{
			NGUITools.SetActive(m_display_currency_premium_incent_success,             true);

			m_widget_player_resource_change_data.populate(m_incent_reward, false);
			UIHelper.set_text(m_label_title, string.Empty);
			UIHelper.set_text(m_label_description, Localization.Format("DESCRIPTION_EARNED_PLURAL", StringDefinitions.build_string(m_incent_reward, 0, 2)));
		}
		else if (IsIncentAvailable)
		{
			NGUITools.SetActive(m_display_currency_premium_incent_offer,               true);

			UIHelper.set_text(m_label_description, Localization.Format("DESCRIPTION_NOT_ENOUGH_CURRENCY_PREMIUM_VIDEO", m_currency_shortfall, m_incent_reward.Amount));
		}
		else // check for product and show offer screen instead
		{
			// Keeps the smallest product amount that covers the full requested amount (not just
			// the shortfall) and stays under the limit. Example: request 50, limit 500, products
			// 25/80/120/600: 25 is too small, 600 is over the limit, and 80 beats 120.
			if (IsProductAvailable)
			{
				var list = MonoBehaviourSingleton<ProductManager>.Instance.get_vanilla_iap_currency_premium();
				for (int index = 0; index < list.Count; ++index)
				{
					var amount = list[index].get_amount(PlayerResourceType.CurrencyPremium, true);
					if (amount < m_player_resource_change_data.Amount || amount > ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_PRODUCT_AMOUNT_LIMIT.Value)
					{
						continue;
					}
					if (Product == null)
					{
						Product = list[index];
					}
					else if (amount < Product.get_amount(PlayerResourceType.CurrencyPremium, true))
					{
						Product = list[index];
					}
				}
			}

			if (Product != null)
			{
				NGUITools.SetActive(m_widget_product_iap,                              true);

				m_widget_product_iap.populate(Product);
			}
			else if (ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_LAYOUT_IMAGE.Value)
			{
				NGUITools.SetActive(m_display_currency_premium_image,                  true);

				UIHelper.set_text(m_label_description, Localization.Get(ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_BODY_LOCALIZATION_KEY.Value));
			}
			else
			{
				NGUITools.SetActive(m_display_currency_premium_simple,                 true);

				UIHelper.set_text(m_label_description, Localization.Get(ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_BODY_LOCALIZATION_KEY.Value));
			}
		}
	}

	void refresh_currency_soft()
	{
		// The soft display is turned on before the checks below, which may still dismiss the
		// popup.
		NGUITools.SetActive(m_display_currency_soft,                                   true);

		if (m_player_resource_change_data == null)
		{
			dismiss();
			return;
		}

		// A shortfall of zero or less means the balance now covers the request, for example after
		// an exchange or a gain while the popup was open.
		if (m_currency_shortfall <= 0) // already have enough
		{
			dismiss();
			return;
		}

		// First pass: hide the exchange button and show loading until on_get_currency_conversion
		// stores the cost and calls refresh again, which takes the else branch.
		if (m_exchange_price == null) // no conversion info yet
		{
			NGUITools.SetActive(m_button_soft_for_premium,                             false);
			NGUITools.SetActive(m_display_loading,                                     true);
			MonoBehaviourSingleton<PlayerResourceManager>.Instance.get_currency_conversion(PlayerResourceType.CurrencyPremium, m_player_resource_change_data, on_get_currency_conversion);
		}
		else // have conversion info
		{
			NGUITools.SetActive(m_button_soft_for_premium,                             true);
			NGUITools.SetActive(m_display_loading,                                     false);

			UIHelper.set_text(m_label_price, m_exchange_price.Amount.ToString());

			// Affordability of the premium price drives both PriceStatus and whether the exchange
			// button is usable.
			PriceStatus = MonoBehaviourSingleton<PlayerResourceManager>.Instance.has_amount(m_exchange_price) ? PriceStatus.Affordable : PriceStatus.NotAffordable;

			m_button_soft_for_premium.IsAvailable = PriceStatus == PriceStatus.Affordable;
		}
	}

	void on_flyoffs_complete()
	{
		// Clearing the flag stops a later show from reopening in the claim layout.
		m_incent_successful = false;
		enable_input(this);
		dismiss();
	}

	void on_get_currency_conversion(Data cost, Data receive_amount)
	{
		// The conversion reply can arrive after the popup has closed; it is then ignored so a
		// hidden popup is not refreshed.
		if (!IsShowing)
		{
			return; // no longer showing; we were interrupted
		}

		// A null cost means no exchange is possible, so the offer is withdrawn by dismissing.
		if (cost == null) // invalid exchange
		{
			dismiss();
			return;
		}

		m_exchange_price = cost;
		refresh();
	}

	/// <summary>
	/// The exchange results are not used here; completion only runs the stored callback and closes.
	/// </summary>
	void on_exchange_currency(Data cost, Data receive_amount)
	{
		finish();
	}

	void finish()
	{
		// The callback runs before dismiss, so it executes while the popup is still considered
		// showing.
		if (m_callback != null)
		{
			m_callback();
		}
		dismiss();
	}

	protected override void Awake()
	{
		base.Awake();

		m_incent_reward = new Data(PlayerResourceType.CurrencyPremium, ABVariables.NOT_ENOUGH_CURRENCY_PREMIUM_VIDEO_AMOUNT.Value);
	}
}
