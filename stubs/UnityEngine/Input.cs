// Stands in for the Unity engine: Input, Touch, TouchPhase and KeyCode. The device is the start: it presses keys and the
// mouse button through the stand-in's own calls (PressKey, SetMouseButton); the pressed button is also touch 0, the finger
// of the Android device (whose mouse Unity simulates from it).
namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4,
	}

	public struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		P = 112,
		KeypadEnter = 271,
		F12 = 293,
		RightControl = 305,
		LeftControl = 306,
		Menu = 319,
	}

	public static class Input
	{
		static readonly System.Collections.Generic.Dictionary<KeyCode, int> s_key_down_frame = new System.Collections.Generic.Dictionary<KeyCode, int>();
		static readonly System.Collections.Generic.Dictionary<KeyCode, int> s_key_up_frame = new System.Collections.Generic.Dictionary<KeyCode, int>();
		static bool s_mouse_held;
		static int s_mouse_down_frame = -1;
		static int s_mouse_up_frame = -1;

		public static bool multiTouchEnabled { get; set; } = true;
		public static Vector3 mousePosition { get; set; }
		public static int touchCount { get { return s_mouse_held || s_mouse_up_frame == Time.frameCount ? 1 : 0; } }

		public static Touch GetTouch(int index)
		{
			TouchPhase phase = s_mouse_down_frame == Time.frameCount ? TouchPhase.Began : s_mouse_up_frame == Time.frameCount ? TouchPhase.Ended : TouchPhase.Stationary;
			return new Touch { position = mousePosition, phase = phase };
		}
		public static float GetAxis(string axisName) { return 0f; }
		public static bool GetKeyDown(KeyCode key) { return s_key_down_frame.TryGetValue(key, out int frame) && frame == Time.frameCount; }
		public static bool GetKeyUp(KeyCode key) { return s_key_up_frame.TryGetValue(key, out int frame) && frame == Time.frameCount; }
		public static bool GetMouseButton(int button) { return button == 0 && s_mouse_held; }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_mouse_down_frame == Time.frameCount; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_mouse_up_frame == Time.frameCount; }

		/// <summary>Stand-in API: the key goes down in the next frame and up in the one after.</summary>
		public static void PressKey(KeyCode key)
		{
			s_key_down_frame[key] = Time.frameCount + 1;
			s_key_up_frame[key] = Time.frameCount + 2;
		}

		/// <summary>Stand-in API: the left mouse button goes down (or up) at mousePosition in the next frame.</summary>
		public static void SetMouseButton(bool down)
		{
			s_mouse_held = down;
			if (down) s_mouse_down_frame = Time.frameCount + 1;
			else s_mouse_up_frame = Time.frameCount + 1;
		}
	}
}
