/// <summary>
/// A store sale that IAPManager reports as the active one.
/// </summary>
public interface IIAPSale
{
}
