// Stands in for NGUI (the interface kit): UIRoot, the top of an interface, which scales screen pixels to its fixed height. Written from the callers.
using System.Collections.Generic;
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	/// <summary>The enabled roots.</summary>
	public static List<UIRoot> list = new List<UIRoot>();

	[SerializeField] int m_manual_height = 720;

	/// <summary>Interface units per screen pixel.</summary>
	public float pixelSizeAdjustment
	{
		get { return Screen.height > 0 ? (float)m_manual_height / Screen.height : 1f; }
	}

	void OnEnable()
	{
		list.Add(this);
	}

	void OnDisable()
	{
		list.Remove(this);
	}
}
