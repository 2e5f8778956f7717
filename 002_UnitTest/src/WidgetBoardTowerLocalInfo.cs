/// <summary>
/// Widget board tower local info.
/// </summary>
public class WidgetBoardTowerLocalInfo : WidgetBoardTowerInfo
{
}
