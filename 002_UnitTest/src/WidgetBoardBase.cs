using UnityEngine;

/// <summary>
/// Widget board base.
/// </summary>
public abstract class WidgetBoardBase : ResourceBase
{
	/// <summary>
	/// Board position.
	/// </summary>
	protected Transform m_transform;

	/// <summary>
	/// Snap this widget to the specified position.
	/// </summary>
	/// <param name="position">board position.</param>
	public bool snap_to_tile(IntVector2 position)
	{
		// Off-board positions leave the transform where it was and report false, so callers can
		// hide the widget.
		if (!MonoBehaviourSingleton<BoardManager>.Instance.is_valid_index(position))
		{
			return false;
		}

		// The anchor's screen position becomes the widget's world position, which matches the NGUI
		// UI camera space this widget lives in.
		m_transform.position = get_screen_position(position);

		return true;
	}

	/// <summary>
	/// Gets the widget anchor.
	/// </summary>
	/// <returns>The widget anchor.</returns>
	/// <param name="position">Position.</param>
	protected virtual Transform get_widget_anchor(IntVector2 position)
	{
		return MonoBehaviourSingleton<BoardManager>.Instance.get_widget_anchor_from_index(position);
	}

	/// <summary>
	/// Tile to screen position.
	/// </summary>
	/// <returns>The to screen position.</returns>
	/// <param name="position">Board position.</param>
	protected Vector3 get_screen_position(IntVector2 position)
	{
		// Subclasses override the anchor lookup, so preview and info widgets can sit at different
		// points of the same tile.
		var anchor = get_widget_anchor(position);
		if (anchor == null)
		{
			// A missing anchor puts the widget at the origin instead of failing.
			return Vector3.zero;
		}
		return (Vector3)GameHelperVelrerio.screen_position(anchor);
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	protected virtual void Awake()
	{
		m_transform = transform;
	}
}
