/// <summary>
/// Status of a store receipt in the server's consume_iap answer, numbered as the server sends it.
/// </summary>
public enum IAPConsumeStatus
{
	Consumed = 0,
	Bad = 1,
	Error = 2,
	AlreadyConsumed = 3,
}
