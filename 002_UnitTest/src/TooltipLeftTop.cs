/// <summary>
/// Declares no members beyond TooltipBase; only its type tells it apart.
/// </summary>
public class TooltipLeftTop : TooltipBase
{
}
