/// <summary>
/// A unit or card that performs a battle event, compared by reference when damage is counted.
/// </summary>
public interface IDamageSource
{
}
