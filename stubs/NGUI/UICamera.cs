// Stands in for NGUI (the interface kit): UICamera, the input handler; the current touch is what the host sets. Written from the callers.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	/// <summary>One touch or the mouse: its screen position and the object under it.</summary>
	public class MouseOrTouch
	{
		public Vector2 pos;
		public GameObject current;
	}

	static readonly List<UICamera> s_list = new List<UICamera>();

	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	/// <summary>-1 is the left mouse button, -2 the right one, 0 and up are touches.</summary>
	public static int currentTouchID = -1;
	public static Vector2 lastEventPosition;
	public static Vector3 lastWorldPosition;

	/// <summary>Called with the pressed object, true on press and false on release.</summary>
	public static Action<GameObject, bool> onPress;
	public static Action onScreenResize;

	/// <summary>Distance in pixels a touch must move before it counts as a drag.</summary>
	public float touchDragThreshold = 40f;

	int m_screen_width;
	int m_screen_height;

	/// <summary>The first enabled UI camera.</summary>
	public static UICamera first
	{
		get { return s_list.Count > 0 ? s_list[0] : null; }
	}

	/// <summary>True when the current touch is over an interface object.</summary>
	public static bool isOverUI
	{
		get { return currentTouch != null && currentTouch.current != null; }
	}

	/// <summary>Ray from the current camera through the current touch.</summary>
	public static Ray currentRay
	{
		get { return currentCamera != null && currentTouch != null ? currentCamera.ScreenPointToRay(currentTouch.pos) : new Ray(); }
	}

	void OnEnable()
	{
		s_list.Add(this);
		m_screen_width = Screen.width;
		m_screen_height = Screen.height;
	}

	void OnDisable()
	{
		s_list.Remove(this);
	}

	/// <summary>Each frame's event processing raycasts through this camera, which then stays the current one.</summary>
	void Update()
	{
		currentCamera = GetComponent<Camera>();
		if (Screen.width != m_screen_width || Screen.height != m_screen_height)
		{
			m_screen_width = Screen.width;
			m_screen_height = Screen.height;
			if (onScreenResize != null)
			{
				onScreenResize();
			}
		}
	}
}
