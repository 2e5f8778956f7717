/*
 * Swaps an NGUI sprite between two inspector-set sprite names and remembers which state was last
 * chosen.
 */
using UnityEngine;

public class UISpriteToggle : MonoBehaviour 
{
	[SerializeField] private UISprite m_sprite;

	[SerializeField] private string m_sprite_untoggled;
	[SerializeField] private string m_sprite_toggled;

	private bool m_toggled;

	public bool Toggled
	{
		get
		{
			return m_toggled;
		}
	}

	public void toggle (bool toggled)
	{
		m_toggled = toggled;
		// The sprite is only changed through toggle, so Toggled reflects its last call.
		m_sprite.spriteName = toggled ? m_sprite_toggled : m_sprite_untoggled;
	}
}
