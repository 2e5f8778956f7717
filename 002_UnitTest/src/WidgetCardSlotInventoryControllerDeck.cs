/// <summary>
/// A type only so a Deck slot gets its own pooled prefab.
/// </summary>
public class WidgetCardSlotInventoryControllerDeck : WidgetCardSlotInventoryController
{
    //This file intentionally left blank
}
