/// <summary>
/// Where a tooltip is anchored; None shows no tooltip, Custom uses a given anchor.
/// </summary>
public enum TooltipPlacement
{
	None = 0,
	Custom,
	ManaCoin,
	TowerCard,
	WidgetHand,
	WidgetMana,
	WidgetRoundCounter,
}
