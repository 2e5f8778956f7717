using UnityEngine;

/// <summary>
/// Step of a battle tutorial that the battle script can place on a board tile.
/// </summary>
public class TutorialStepBattleBase : TutorialStepBase
{
	/// <summary>
	/// Moves the step to the screen position of the tile's widget anchor; off-board positions
	/// leave it where it is.
	/// </summary>
	public void snap_to_tile(IntVector2 board_position)
	{
		var anchor = MonoBehaviourSingleton<BoardManager>.Instance.get_widget_anchor_from_index(board_position);
		if (anchor == null)
		{
			return;
		}
		transform.position = (Vector3)GameHelperVelrerio.screen_position(anchor);
	}
}
