using UnityEngine;

/// <summary>
/// A sprite icon whose sprite, and optionally atlas, is chosen by name at run time.
/// </summary>
public class WidgetIcon2D : MonoBehaviour
{
	[SerializeField] private UISprite m_sprite = null;

	public UISprite Sprite { get { return m_sprite; } }

	/// <summary>
	/// A null atlas keeps the current one.
	/// </summary>
	public void change_sprite(string sprite_name, UIAtlas atlas = null)
	{
		if (atlas != null)
		{
			m_sprite.atlas = atlas;
		}
		m_sprite.spriteName = sprite_name;
	}
}
