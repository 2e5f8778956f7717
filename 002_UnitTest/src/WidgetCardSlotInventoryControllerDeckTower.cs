/// <summary>
/// A type only so a DeckTower slot gets its own pooled prefab.
/// </summary>
public class WidgetCardSlotInventoryControllerDeckTower : WidgetCardSlotInventoryController
{
    //This file intentionally left blank
}
