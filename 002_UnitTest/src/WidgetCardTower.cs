/// <summary>
/// A distinct card widget type with no behaviour of its own.
/// </summary>
public class WidgetCardTower : WidgetCardExternalBase
{
    //This file intentionally left blank
}
