/// <summary>
/// State of one mana orb. The order matters: an orb at Active or above holds mana.
/// </summary>
public enum ManaStatus
{
    Inactive,
    Active,
    Using,
}
