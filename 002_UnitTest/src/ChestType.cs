/// <summary>
/// Chest tiers; Chests.CHEST_TYPES maps the server strings. The ranked chests run from
/// RankedWooden to RankedRainbow in declared order.
/// </summary>
public enum ChestType
{
	Invalid = -1,
	Free = 0,
	Quest,
	Silver,
	SilverPlus,
	Gold,
	GoldPlus,
	Giant,
	GiantPlus,
	Mythic,
	MythicPlus,
	Diamond,
	DiamondPlus,
	Tutorial01,
	Tutorial02,
	Tutorial03,
	Tutorial04,
	Tutorial05,
	Tutorial06,
	RankedWooden,
	RankedRainbow,
}
