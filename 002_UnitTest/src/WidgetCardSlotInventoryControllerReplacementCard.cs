/// <summary>
/// A type only so a ReplacementCard slot gets its own pooled prefab.
/// </summary>
public class WidgetCardSlotInventoryControllerReplacementCard : WidgetCardSlotInventoryController
{
    //This file intentionally left blank
}
