/*
 * Blocking popup shown while an in-app purchase or its receipts are unresolved. Once shown, a
 * coroutine polls every second and dismisses when nothing is pending. After TIMEOUT_SECONDS it
 * marks every pending and unconsumed receipt ID as timed out, saves the set to SaveSystem as a
 * '|'-joined string, and reports one receipt to PopupPurchaseFailed. The static constructor
 * reloads that set, so timed-out receipts stop counting as pending in later sessions. Purchase
 * failure, receipt invalidation and consume events also close it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class PopupProcessing : PopupBase
{
	public const float TIMEOUT_SECONDS = 120.0f; // max amount of time to wait for a purchase before treating it as timed out

	public const char DELIMITER_CHAR = '|';
	public const string DELIMITER_STRING = "|";

	public const string SAVE_KEY_TIMED_OUT_RECEIPT_IDS = "PopupProcessing::TimedOutReceiptIDs";
	/// <summary>
	/// Receipt IDs that has_pending_receipts ignores; this code only ever adds to the set.
	/// </summary>
	static HashSet<string> s_timed_out_receipt_ids;
	public static string[] TimedOutReceiptIDs { get { return s_timed_out_receipt_ids.ToArray(); } }

	[SerializeField] UILabel m_label_processing;

	readonly WaitForSeconds m_wait_poll = new WaitForSeconds(1.0f);

	float m_timeout_end;

	static PopupProcessing()
	{
		var receipt_id_str = SaveSystem.get_string(SAVE_KEY_TIMED_OUT_RECEIPT_IDS, string.Empty);
		// An empty or absent saved string yields an empty set; otherwise the string is split on
		// the same delimiter used when saving.
		if (string.IsNullOrEmpty(receipt_id_str))
		{
			s_timed_out_receipt_ids = new HashSet<string>();
		}
		else
		{
			s_timed_out_receipt_ids = new HashSet<string>( receipt_id_str.Split(DELIMITER_CHAR));
		}
	}

	public static bool show_if_pending()
	{
		// Never shown over the loading screen; the caller gets false and can try again later.
		if (MonoBehaviourSingleton<ScreenManager>.Instance.is_active<ScreenLoading>())
		{
			return false;
		}
		if (!has_pending_purchases())
		{
			return false;
		}
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupProcessing>().show();
		return true;
	}

	static bool has_pending_purchases()
	{
		// Pending means either a purchase is in progress or at least one receipt has not yet been
		// marked as timed out.
		var has_pending = IAPHelper.PurchaseInProgress || has_pending_receipts();
		return has_pending;
	}

	/// <summary>
	/// Both the pending and the valid-unconsumed receipt lists are scanned; any receipt not marked
	/// as timed out counts.
	/// </summary>
	static bool has_pending_receipts()
	{
		var iap_mgr = Singleton<IAPReceiptManager>.Instance;

		foreach (var receipt in iap_mgr.all_pending_receipts)
		{
			if (!s_timed_out_receipt_ids.Contains(receipt.receipt_id))
			{
				return true;
			}
		}

		foreach (var receipt in iap_mgr.all_valid_unconsumed_receipts)
		{
			if (!s_timed_out_receipt_ids.Contains(receipt.receipt_id))
			{
				return true;
			}
		}

		return false;
	}

	public override bool navigate_backwards()
	{
		// Returning false blocks back navigation, so the popup closes only from the poll or an
		// event listener.
		return false; // cannot leave while processing a purchase
	}

	protected override void add_listeners()
	{
		base.add_listeners();
		IAPHelper.on_purchase_failed_event += on_purchase_failed_listener;
		IAPReceiptManager.on_receipt_invalidated_event += on_receipt_invalidated_listener;
		ProductManager.on_receipt_consume_failed_event += on_receipt_consume_failed_listener;
		ProductManager.on_receipt_consume_succeeded_event += on_receipt_consume_succeeded_listener;
	}

	protected override void remove_listeners()
	{
		base.remove_listeners();
		IAPHelper.on_purchase_failed_event -= on_purchase_failed_listener;
		IAPReceiptManager.on_receipt_invalidated_event -= on_receipt_invalidated_listener;
		ProductManager.on_receipt_consume_failed_event -= on_receipt_consume_failed_listener;
		ProductManager.on_receipt_consume_succeeded_event -= on_receipt_consume_succeeded_listener;
	}

	protected override void on_show_start()
	{
		base.on_show_start();
		StartCoroutine(poll_coroutine());
		// Example: shown at unscaled time 10 gives a deadline of 130; the first check happens
		// after the first one-second wait.
		m_timeout_end = Time.unscaledTime + TIMEOUT_SECONDS;
	}

	IEnumerator poll_coroutine()
	{
		while (true)
		{
			yield return m_wait_poll;

			// timeout pending purchase
			if (m_timeout_end < Time.unscaledTime)
			{
				var pending_receipts = Singleton<IAPReceiptManager>.Instance.all_pending_receipts;
				foreach (var receipt in pending_receipts)
				{
					s_timed_out_receipt_ids.Add(receipt.receipt_id);
				}

				var unconsumed_receipts = Singleton<IAPReceiptManager>.Instance.all_valid_unconsumed_receipts;
				foreach (var receipt in unconsumed_receipts)
				{
					s_timed_out_receipt_ids.Add(receipt.receipt_id);
				}

				var receipt_id_str = string.Join( DELIMITER_STRING, s_timed_out_receipt_ids.ToArray());
				SaveSystem.set_string(SAVE_KEY_TIMED_OUT_RECEIPT_IDS, receipt_id_str);

				// Reports the first pending receipt, falling back to the first unconsumed one; the
				// result is null when both lists are empty.
				var receipt_timedout = pending_receipts.FirstOrDefault() ?? unconsumed_receipts.FirstOrDefault();
				PopupPurchaseFailed.add_pending_bad_receipt(receipt_timedout);
			}

			if (!has_pending_purchases())
			{
				dismiss();
				break;
			}
		}
	}

	/// <summary>
	/// Closes only when no receipt remains outside the timed-out set; the in-progress flag is not
	/// checked here.
	/// </summary>
	void on_purchase_failed_listener(string reason)
	{
		if (!has_pending_receipts())
		{
			dismiss();
		}
	}

	void on_receipt_invalidated_listener(IAPReceipt receipt)
	{
		dismiss();
	}

	void on_receipt_consume_failed_listener(IAPReceipt receipt)
	{
		dismiss();
	}

	void on_receipt_consume_succeeded_listener(IAPReceipt receipt)
	{
		dismiss();
	}
}
