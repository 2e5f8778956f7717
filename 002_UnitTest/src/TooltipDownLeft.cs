/// <summary>
/// Adds nothing to TooltipBase; only its own concrete type distinguishes it.
/// </summary>
public class TooltipDownLeft : TooltipBase
{
}
