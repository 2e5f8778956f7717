/// <summary>
/// Explains the offer wall, where offers completed outside the game earn premium currency.
/// </summary>
public class TutorialOfferWall : TutorialBase
{
	public void on_confirm_click()
	{
		complete();
	}
}
