/*
 * Base for shop products picked by a variant value, adding a confirmation title and abstract
 * amount, resource type and description text for subclasses.
 */
using System;

public abstract class ProductShop : ProductStandard
{
	[UnityEngine.SerializeField]
	private ProductShop.Variant m_variant = ProductShop.Variant.Invalid;

	protected string m_confirm_title;

	public ProductShop.Variant ProductVariant
	{
		get
		{
			return this.m_variant;
		}
	}

	public abstract int Amount { get; }

	public abstract PlayerResourceType PlayerResourceType { get; }

	public abstract string ConfirmDescription00 { get; }

	public abstract string ConfirmDescription01 { get; }

	public string ConfirmTitle
	{
		get
		{
			return this.m_confirm_title;
		}
	}

	public static ProductShop.Variant get_product_vairant(string product_variant_string)
	{
		try
		{
			// Parsing ignores case, and any parse failure becomes Invalid instead of an exception.
			return (ProductShop.Variant)Enum.Parse(typeof(ProductShop.Variant), product_variant_string, true);
		}
		catch (Exception)
		{
		}
		return ProductShop.Variant.Invalid;
	}

	public override void refresh()
	{
		base.refresh();
		this.WasAvailable = this.IsAvailable;
	}

	public enum Variant
	{
		Invalid = -1
	}
}
