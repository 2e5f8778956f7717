// Stands in for NGUI (the interface kit): UILabel, a widget showing a text. Written from the callers.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] string m_text = string.Empty;

	public Color effectColor = Color.black;
	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

	[SerializeField] Font m_true_type_font;

	/// <summary>The shown text; null reads back as an empty text.</summary>
	public string text
	{
		get { return m_text; }
		set { m_text = value ?? string.Empty; }
	}

	public Font trueTypeFont
	{
		get { return m_true_type_font; }
		set { m_true_type_font = value; }
	}
}
