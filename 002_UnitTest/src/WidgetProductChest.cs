/*
 * Shows a chest product. populate hides the widget unless the data is a ProductChest, then labels
 * the arena whose ID matches the chest's arena. refresh only hides the widget when Data is not a
 * chest. A click opens the chest popup, and confirm_purchase shows the chest name with an empty
 * description.
 */
using System.Linq;
using UnityEngine;

public class WidgetProductChest : WidgetProductBase
{
	[SerializeField]      protected UILabel m_label_arena_name;

	/// <summary>
	/// Always empty, so the confirmation shows only the product name as its title.
	/// </summary>
	public string ConfirmDescription { get { return string.Empty; } }
	public override UIShowSource ProductShowSource
	{
		get
		{
			return UIShowSource.Untracked;
		}
	}
	public ProductChest Product { get { return Data as ProductChest; } }

	public override bool is_product_valid(ProductBase product)
	{
		return product is ProductChest;
	}

	public override void populate(object data)
	{
		base.populate(data);

		ProductChest product = data as ProductChest;

		if (product == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}
		if (m_label_arena_name != null)
		{
			// Takes the first arena whose ID equals the chest's arena and uses its
			// DisplayArenaLevel as the label text.
			var reference = MonoBehaviourSingleton<ArenaManager>.Instance.Arenas.FirstOrDefault(x => x.ID == product.Chest.Arena);
			m_label_arena_name.text = reference.DisplayArenaLevel;
		}
	}

	public override void refresh()
	{
		base.refresh();

		if (Product == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}
	}

	public override void on_purchase_click()
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupProductChest>().show(Product);
	}

	protected override void confirm_purchase(PlayerResourceChangeData price)
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupConfirmationPremium>().show(
			Product.DisplayName, ConfirmDescription, purchase, null, ProductShowSource);
	}
}
