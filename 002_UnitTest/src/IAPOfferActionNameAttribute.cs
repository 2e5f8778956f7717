using System;

/// <summary>
/// Names the offer action that an IAPOfferAction class performs, as store offers name it.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public class IAPOfferActionNameAttribute : Attribute
{
	public string Name { get; private set; }

	public IAPOfferActionNameAttribute(string name)
	{
		Name = name;
	}
}
