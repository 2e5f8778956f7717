/// <summary>
/// A distinct slot type with no behaviour of its own.
/// </summary>
public class WidgetCardSlotLocked : WidgetCardSlot
{
    //This file intentionally left blank
}
