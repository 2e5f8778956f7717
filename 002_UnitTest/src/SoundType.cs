/// <summary>
/// Sounds the interface plays by type.
/// </summary>
public enum SoundType
{
	Invalid = -1,
	ButtonAccept01 = 0,
	ButtonDismiss00,
	ButtonUnavailable,
	UIRewardCrateOpen,
	UIToastSlide,
}
