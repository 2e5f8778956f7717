/// <summary>
/// Surrender prompt: confirming closes the popup first and then resigns the battle.
/// </summary>
public class PopupSurrender : PopupBase
{
    public void on_surrender_click()
    {
        dismiss();

        Main.BattleManager.resign_battle();
    }
}
