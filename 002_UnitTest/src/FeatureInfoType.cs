/// <summary>
/// Feature info panels shown with products.
/// </summary>
public enum FeatureInfoType
{
	Invalid = -1,
	IAP = 0,
}
