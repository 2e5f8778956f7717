/// <summary>
/// An inventory slot type with no extra behaviour.
/// </summary>
public class WidgetCardSlotTower : WidgetCardSlotInventory
{
    //This file intentionally left blank
}
