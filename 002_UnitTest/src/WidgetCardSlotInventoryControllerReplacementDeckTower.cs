/// <summary>
/// A distinct controller type with no behaviour of its own.
/// </summary>
public class WidgetCardSlotInventoryControllerReplacementDeckTower : WidgetCardSlotInventoryController
{
    //This file intentionally left blank
}
