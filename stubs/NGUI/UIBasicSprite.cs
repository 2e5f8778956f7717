// Stands in for NGUI (the interface kit): UIBasicSprite, the drawing type, fill and gradient shared by sprites and textures. Written from the callers.
using UnityEngine;

public abstract class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
		Filled,
	}

	[SerializeField] Type m_type = Type.Simple;
	[SerializeField] float m_fill_amount = 1f;

	public bool applyGradient;
	public Color gradientTop = Color.white;
	public Color gradientBottom = new Color(0.7f, 0.7f, 0.7f);

	public Type type
	{
		get { return m_type; }
		set { m_type = value; }
	}

	/// <summary>Share of a filled sprite that is drawn, from 0 to 1.</summary>
	public float fillAmount
	{
		get { return m_fill_amount; }
		set { m_fill_amount = Mathf.Clamp01(value); }
	}
}
