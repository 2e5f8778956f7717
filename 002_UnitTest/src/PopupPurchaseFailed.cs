/*
 * Queues failed IAP receipts and shows them one per showing, oldest first. show_if_pending
 * dequeues a receipt only when this popup isn't already open and the loading screen isn't active.
 * Retry needs a network connection. It then finds the product for the receipt and refuses if
 * adding the premium amount would overflow an int. Otherwise it repurchases through the IAP source
 * and closes.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Description of PopupPurchaseFailed.
/// </summary>
public class PopupPurchaseFailed : PopupBase
{
	/*============================================================================*/
	/* PUBLIC                                                                     */
	/*============================================================================*/

	public static void add_pending_bad_receipt(IAPReceipt receipt)
	{
		m_pending_bad_receipts.Enqueue(receipt);
	}

	/// <summary>
	/// If this popup is pending and we can show it, go ahead and do so.
	/// </summary>
	/// <returns>Whether this popup was or will be shown.</returns>
	public static bool show_if_pending()
	{
		// Already open counts as shown, and the queue is left untouched.
		if (MonoBehaviourSingleton<PopupManager>.Instance.is_active<PopupPurchaseFailed>())
		{
			return true;
		}
		else if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>() == true)
		{
			return false;
		}
		else if (m_pending_bad_receipts.Count < 1)
		{
			return false;
		}

		// The receipt is removed from the queue as it is shown, so each receipt is shown once.
		PopupManager.Instance.@get<PopupPurchaseFailed>().show(m_pending_bad_receipts.Dequeue());

		return true;
	}

	public void show(IAPReceipt receipt)
	{
		m_receipt = receipt;

		show();
	}

	public void on_retry_click()
	{
		// Without a connection the popup stays open, so the player can retry later.
		if (NetworkStateManager.isConnected == false)
		{
			PopupManager.Instance.@get<PopupNoInternet>().show(null, UIShowSource.Untracked);
			return;
		}

		if (m_receipt == null)
		{
			dismiss();
			return;
		}

		ProductIAP product = ProductManager.Instance.get_product_from_receipt(m_receipt);

		// Written as balance > MaxValue - amount so the comparison itself can't overflow. For
		// example, an amount of 100 is refused once the balance exceeds 2147483547.
		if (PlayerResourceManager.Instance.get_amount(product.PlayerResourceType) > int.MaxValue - product.get_amount(PlayerResourceType.CurrencyPremium))
		{
			string msg = Localization.Format("DESCRIPTION_PLAYER_RESOURCE_OVERFLOW", StringDefinitions.DESCRIPTIONS_PLAYER_RESOURCE[PlayerResourceType.CurrencyPremium]);
			PopupManager.Instance.@get<PopupGenericMessage>().show(Localization.Get("TITLE_ERROR"), msg);
			return;
		}

		product.purchase(ProductSource.IAP);
		dismiss();
	}

	/*============================================================================*/
	/* PROTECTED                                                                  */
	/*============================================================================*/

	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		// Clearing the receipt means the closed popup no longer holds it.
		m_receipt = null;
	}

	/*============================================================================*/
	/* PRIVATE                                                                    */
	/*============================================================================*/

	private static Queue<IAPReceipt> m_pending_bad_receipts = new Queue<IAPReceipt>(2);

	private IAPReceipt m_receipt = null;
}
