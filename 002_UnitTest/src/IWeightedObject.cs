/// <summary>
/// An entry of a weighted random pick; a weight of 0 is never picked.
/// </summary>
public interface IWeightedObject
{
	int Weight { get; }
}
