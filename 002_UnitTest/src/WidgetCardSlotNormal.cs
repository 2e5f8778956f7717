/// <summary>
/// An inventory slot type with no extra behaviour.
/// </summary>
public class WidgetCardSlotNormal : WidgetCardSlotInventory
{
    //This file intentionally left blank
}
