/*
 * Gives emote image resources their own type; it adds nothing to ResourceBase.
 */
using UnityEngine;

public class WidgetEmote : ResourceBase
{
}
