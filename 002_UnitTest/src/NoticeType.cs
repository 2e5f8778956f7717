/// <summary>
/// Notice badges on the navigation buttons.
/// </summary>
public enum NoticeType
{
	Invalid = -1,
	Achievements = 0,
	CardCollection,
	ShopCards,
	ShopSale,
	VIP,
}
