/// <summary>
/// Empty subclass of TooltipBase, set apart only by its own type.
/// </summary>
public class TooltipLeftBottom : TooltipBase
{
}
