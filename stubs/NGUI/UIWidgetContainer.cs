// Stands in for NGUI (the interface kit): UIWidgetContainer, base of clickable containers. Written from the callers.
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
