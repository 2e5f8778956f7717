// Stands in for NGUI (the interface kit): UITexture, a widget showing a whole texture. Written from the callers.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture m_texture;

	public Texture mainTexture
	{
		get { return m_texture; }
		set { m_texture = value; }
	}
}
