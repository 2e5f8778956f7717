/*
 * Arena slot that keeps all of WidgetCardSlot's card behaviour unchanged.
 */
using UnityEngine;

public class WidgetCardSlotArena : WidgetCardSlot
{
}
