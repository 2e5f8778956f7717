/// <summary>
/// Adds no members to TooltipBase; its distinct type is its only difference.
/// </summary>
public class TooltipDownRight : TooltipBase
{
}
