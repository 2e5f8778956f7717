/// <summary>
/// A type only so a Shop slot gets its own pooled prefab.
/// </summary>
public class WidgetCardSlotInventoryControllerShop : WidgetCardSlotInventoryController
{
    //This file intentionally left blank
}
