/// <summary>
/// A distinct controller type with no behaviour of its own.
/// </summary>
public class WidgetCardSlotInventoryControllerReplacementDeck : WidgetCardSlotInventoryController
{
    //This file intentionally left blank
}
