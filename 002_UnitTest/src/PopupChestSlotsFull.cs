/// <summary>
/// Warns that a won chest has no free slot; confirming goes on anyway and silences the warning for
/// the rest of the session.
/// </summary>
public class PopupChestSlotsFull : PopupConfirmation
{
	private static bool s_should_show_warning = true;

	public static bool ShouldShowChestSlotsFullWarning { get { return s_should_show_warning; } }

	public override void on_confirm_click()
	{
		s_should_show_warning = false;
		base.on_confirm_click();
	}
}
