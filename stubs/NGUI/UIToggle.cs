// Stands in for NGUI (the interface kit): UIToggle, a checkbox keeping its state. Written from the callers.
using UnityEngine;

public class UIToggle : UIWidgetContainer
{
	public bool value;
}
