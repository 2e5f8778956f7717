// Stands in for NGUI (the interface kit): UIDrawCall, of which the callers use only the clipping kinds. Written from the callers.
using UnityEngine;

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping
	{
		None,
		SoftClip,
	}
}
