/// <summary>
/// Widget board tower enemy info.
/// </summary>
public class WidgetBoardTowerEnemyInfo : WidgetBoardTowerInfo
{
}
