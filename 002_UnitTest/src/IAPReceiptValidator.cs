using System.Collections.Generic;

/// <summary>
/// Asks the core server whether a store receipt is genuine.
/// </summary>
public class IAPReceiptValidator : GCServerRelay
{
	public enum ValidationStatus
	{
		Unchecked,
		Valid,
		Invalid,
	}

	private const string ACTION_VALIDATE = "iap/validate_receipt";
	private const string KEY_ACTION = "action";
	private const string KEY_GC_ID = "gc_id";
	private const string KEY_SESSION_TOKEN = "session_token";
	private const string KEY_VALID = "valid";

	public static string Url { get; set; }

	protected override string RelayUrl { get { return Url; } }

	/// <summary>
	/// Unchecked while no answer has come, or when the call failed.
	/// </summary>
	public ValidationStatus Status
	{
		get
		{
			object valid;
			if (ResponseErrorCode != ErrorCode.NoError || ResponseData == null || !ResponseData.TryGetValue(KEY_VALID, out valid) || !(valid is bool))
			{
				return ValidationStatus.Unchecked;
			}
			return (bool)valid ? ValidationStatus.Valid : ValidationStatus.Invalid;
		}
	}

	public IAPReceiptValidator(IAPReceipt receipt)
		: base(receipt.to_dictionary())
	{
		Data[KEY_ACTION] = ACTION_VALIDATE;
		Data[KEY_GC_ID] = AccountsManager.Instance.GCID;
		Data[KEY_SESSION_TOKEN] = AccountsManager.Instance.SessionToken;
	}
}
