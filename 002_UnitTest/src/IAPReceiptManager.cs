/*
 * Keeps the store receipts, loads them from the save system on first use and writes them back
 * after every change. Each unchecked receipt goes to the receipt server through
 * IAPReceiptValidator. The answer sets the receipt's status and raises the validated or
 * invalidated event. Receipts of any status stay stored until delete_receipts removes them by id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps store receipts (saved) until the game server has consumed them, and has each one checked
/// by the receipt server.
/// </summary>
public class IAPReceiptManager : Singleton<IAPReceiptManager>
{
	private const string SAVE_KEY_RECEIPTS = "IAPReceiptManager::Receipts";

	public static event Action<IAPReceipt, IAPOffer> on_receipt_validated_event = null;
	public static event Action<IAPReceipt> on_receipt_invalidated_event = null;

	private List<IAPReceipt> m_receipts = null;
	/// <summary>
	/// Ids with a validator call in flight. This set is not saved, so it blocks a second send only
	/// within one run.
	/// </summary>
	private HashSet<string> m_validating_ids = new HashSet<string>();

	public IEnumerable<IAPReceipt> all_pending_receipts
	{
		// ToList takes a snapshot, so a caller may add or delete receipts while walking the
		// result.
		get { return Receipts.Where(x => x.validation_status == IAPReceiptValidator.ValidationStatus.Unchecked).ToList(); }
	}

	public IEnumerable<IAPReceipt> all_valid_unconsumed_receipts
	{
		get { return Receipts.Where(x => x.validation_status == IAPReceiptValidator.ValidationStatus.Valid).ToList(); }
	}

	public IEnumerable<IAPReceipt> all_invalid_unconsumed_receipts
	{
		get { return Receipts.Where(x => x.validation_status == IAPReceiptValidator.ValidationStatus.Invalid).ToList(); }
	}

	private List<IAPReceipt> Receipts
	{
		get
		{
			if (m_receipts == null)
			{
				// m_receipts stays null until the first access, so this is where saved receipts
				// are read in.
				load();
			}
			return m_receipts;
		}
	}

	/// <summary>
	/// A receipt already known (same id) is not added twice.
	/// </summary>
	public void add_receipt(IAPReceipt receipt)
	{
		if (Receipts.Exists(x => x.receipt_id == receipt.receipt_id))
		{
			return;
		}
		// The receipt is saved before its call goes out. If the answer never comes, it stays
		// Unchecked in storage for validate_pending_receipts.
		Receipts.Add(receipt);
		save();
		validate(receipt);
	}

	public void validate_pending_receipts()
	{
		foreach (IAPReceipt receipt in all_pending_receipts)
		{
			validate(receipt);
		}
	}

	public void delete_receipts(IEnumerable<string> receipt_ids)
	{
		HashSet<string> ids = new HashSet<string>(receipt_ids);
		// Ids with no matching receipt are ignored.
		Receipts.RemoveAll(x => ids.Contains(x.receipt_id));
		save();
	}

	/// <summary>
	/// A failed call leaves the receipt unchecked, to be sent again later.
	/// </summary>
	private void validate(IAPReceipt receipt)
	{
		if (m_validating_ids.Contains(receipt.receipt_id))
		{
			return;
		}
		m_validating_ids.Add(receipt.receipt_id);
		// This counts requests sent, not answers. It reaches storage with the save made after the
		// answer.
		receipt.send_count++;

		IAPReceiptValidator validator = new IAPReceiptValidator(receipt);
		validator.on_call_finished_event += delegate(GCServerRelay relay)
		{
			m_validating_ids.Remove(receipt.receipt_id);
			// A failed call gives Unchecked, which puts the receipt back in the pending list with
			// no event raised.
			receipt.validation_status = validator.Status;
			save();
			if (receipt.validation_status == IAPReceiptValidator.ValidationStatus.Valid)
			{
				if (on_receipt_validated_event != null)
				{
					// The receipt's sku is used as the offer id to find the IAPOffer passed to
					// listeners.
					on_receipt_validated_event(receipt, IAPManager.Instance.get_offer_by_offer_id(receipt.sku));
				}
			}
			else if (receipt.validation_status == IAPReceiptValidator.ValidationStatus.Invalid)
			{
				if (on_receipt_invalidated_event != null)
				{
					on_receipt_invalidated_event(receipt);
				}
			}
		};
		validator.send();
	}

	private void load()
	{
		m_receipts = new List<IAPReceipt>();
		string json = SaveSystem.get_string(SAVE_KEY_RECEIPTS, string.Empty);
		// An empty or missing save string leaves the list empty.
		Dictionary<string, object> data = string.IsNullOrEmpty(json) ? null : json.dictionary_from_json();
		if (data == null)
		{
			return;
		}
		foreach (KeyValuePair<string, object> pair in data)
		{
			m_receipts.Add(IAPReceipt.from_dictionary(pair.Value as Dictionary<string, object>));
		}
	}

	private void save()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		for (int i = 0; i < m_receipts.Count; ++i)
		{
			// Entries are keyed by receipt_id. add_receipt's duplicate check keeps one receipt
			// from overwriting another here.
			data[m_receipts[i].receipt_id] = m_receipts[i].to_dictionary();
		}
		SaveSystem.set_string(SAVE_KEY_RECEIPTS, ((IDictionary)data).to_json());
	}
}
