/// <summary>
/// Confirmation for a purchase paid with premium currency; its prefab shows the premium price on
/// the confirm button.
/// </summary>
public class PopupConfirmationPremium : PopupConfirmation
{
}
