/*
 * Holds one store purchase's ids and proof together with its send count and check status, and
 * turns it into a flat string-keyed dictionary and back. IAPReceiptManager saves these
 * dictionaries, and IAPReceiptValidator sends one as its request data.
 */
using System.Collections.Generic;

/// <summary>
/// A store purchase waiting for the receipt server's check and the game server's consume.
/// </summary>
public class IAPReceipt
{
	/// <summary>
	/// These keys name the fields both in saved data and in the validator's request.
	/// from_dictionary reads each key with the indexer, so a receipt saved under a renamed key
	/// throws KeyNotFoundException on load.
	/// </summary>
	private const string KEY_RECEIPT_ID = "receipt_id";
	private const string KEY_SKU = "sku";
	private const string KEY_PURCHASE_TOKEN = "purchase_token";
	private const string KEY_SIGNATURE = "signature";
	private const string KEY_RECEIPT = "receipt";
	private const string KEY_SEND_COUNT = "send_count";
	private const string KEY_VALIDATION_STATUS = "validation_status";

	public string receipt_id { get; private set; }
	public string sku { get; private set; }
	public string purchase_token { get; private set; }
	public string signature { get; private set; }
	public string receipt { get; private set; }
	public int send_count { get; set; }
	public IAPReceiptValidator.ValidationStatus validation_status { get; set; }

	public IAPReceipt(string receipt_id, string sku, string purchase_token, string signature, string receipt)
	{
		this.receipt_id = receipt_id;
		this.sku = sku;
		this.purchase_token = purchase_token;
		this.signature = signature;
		this.receipt = receipt;
		// A new receipt starts Unchecked, which puts it in IAPReceiptManager's pending list until
		// an answer arrives.
		validation_status = IAPReceiptValidator.ValidationStatus.Unchecked;
	}

	public Dictionary<string, object> to_dictionary()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		data[KEY_RECEIPT_ID] = receipt_id;
		data[KEY_SKU] = sku;
		data[KEY_PURCHASE_TOKEN] = purchase_token;
		data[KEY_SIGNATURE] = signature;
		data[KEY_RECEIPT] = receipt;
		data[KEY_SEND_COUNT] = send_count;
		// The status is saved as its enum name, e.g. "Valid", not as its number. Reordering the
		// enum therefore keeps saved statuses correct.
		data[KEY_VALIDATION_STATUS] = validation_status.ToString();
		return data;
	}

	public static IAPReceipt from_dictionary(Dictionary<string, object> data)
	{
		IAPReceipt iap_receipt = new IAPReceipt(data[KEY_RECEIPT_ID] as string, data[KEY_SKU] as string,
			data[KEY_PURCHASE_TOKEN] as string, data[KEY_SIGNATURE] as string, data[KEY_RECEIPT] as string);
		// Convert.ToInt32 accepts any numeric type that decoding returns, such as long, where a
		// plain cast from object would throw.
		iap_receipt.send_count = System.Convert.ToInt32(data[KEY_SEND_COUNT]);
		// Enum.Parse throws on a name the enum lacks or on a missing value.
		iap_receipt.validation_status = (IAPReceiptValidator.ValidationStatus)System.Enum.Parse(typeof(IAPReceiptValidator.ValidationStatus), data[KEY_VALIDATION_STATUS] as string);
		return iap_receipt;
	}
}
