// Stands in for the Unity engine: immediate-mode GUI (nothing is drawn, buttons are never pressed).
namespace UnityEngine
{
	public enum TextAnchor
	{
		UpperLeft = 0,
		MiddleCenter = 4,
		LowerLeft = 6,
	}

	public class GUIContent
	{
		public GUIContent(string text) { this.text = text; }
		public string text { get; set; }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; }
		public Texture2D background { get; set; }
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
		public int fontSize { get; set; }
		public bool wordWrap { get; set; }

		/// <summary>Line height times the lines the text needs at an average glyph width of half the font size.</summary>
		public float CalcHeight(GUIContent content, float width)
		{
			float line = fontSize > 0 ? fontSize * 1.2f : 16f;
			string text = content?.text ?? "";
			int lines = 0;
			foreach (string part in text.Split('\n'))
			{
				float chars_per_line = wordWrap && fontSize > 0 ? System.Math.Max(1f, width / (fontSize * 0.5f)) : float.MaxValue;
				lines += System.Math.Max(1, (int)System.Math.Ceiling(part.Length / chars_per_line));
			}
			return lines * line;
		}
	}

	public static class GUI
	{
		public static bool Button(Rect position, string text, GUIStyle style) { return false; }
	}
}
