/// <summary>
/// A spell card widget that accepts a board position only if the base checks and the spell card's
/// own is_valid_target both pass.
/// </summary>
public class WidgetCardSpell : WidgetCardExternalBase
{
	/*****************\
	|* Protected Methods *|
	\*****************/
	#region Protected Methods

	protected override bool is_valid_target(IntVector2 board_position)
	{
		if (!base.is_valid_target(board_position))
		{
			return false;
		}
		return CardReference.is_valid_target(board_position);
	}

	#endregion
}
