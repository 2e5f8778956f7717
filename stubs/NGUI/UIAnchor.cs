// Stands in for NGUI (the interface kit): UIAnchor, which names the screen side an object keeps to. Written from the callers.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		Center,
		BottomLeft,
		BottomRight,
		TopLeft,
		TopRight,
	}

	public Side side = Side.Center;
}
