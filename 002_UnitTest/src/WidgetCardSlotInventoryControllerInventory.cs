/// <summary>
/// A type only so an Inventory slot gets its own pooled prefab.
/// </summary>
public class WidgetCardSlotInventoryControllerInventory : WidgetCardSlotInventoryController
{
    //This file intentionally left blank
}
