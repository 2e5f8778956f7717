using UnityEngine;

/// <summary>
/// Widget card that represents currency.
/// </summary>
public class WidgetCardCurrency : WidgetCardBase
{
    /// <summary>
    /// Set per prefab; Invalid until assigned in the inspector.
    /// </summary>
    [SerializeField] PlayerResourceType m_player_resource_type = PlayerResourceType.Invalid;

    /// <summary>
    /// Gets the player resource type this card is seen to display.
    /// </summary>
    public PlayerResourceType PlayerResourceType { get { return (m_player_resource_type); } }
}
