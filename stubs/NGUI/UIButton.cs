// Stands in for NGUI (the interface kit, with this game's button availability added): UIButton, a clickable widget with an onClick list. Written from the callers.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButton : UIWidgetContainer
{
	/// <summary>The button whose click is being handled, or null.</summary>
	public static UIButton current;

	/// <summary>Raised when an unavailable button is clicked, with current set to it.</summary>
	public static Action on_unavailable_button_click;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	/// <summary>Object whose widget shows the button's colour and sprite; the button's own when unset.</summary>
	[SerializeField] GameObject m_tween_target;
	[SerializeField] Color m_default_color = Color.white;
	[SerializeField] string m_normal_sprite;
	[SerializeField] bool m_is_available = true;

	/// <summary>Availability is only shown: an unavailable button still clicks.</summary>
	public bool IsAvailable
	{
		get { return m_is_available; }
		set { m_is_available = value; }
	}

	/// <summary>Availability saved while the button's screen has input disabled; null when nothing is saved.</summary>
	public bool? WasAvailable { get; set; }

	/// <summary>The objects that asked the button's screen to disable input; null when none did.</summary>
	public List<GameObject> DisableRequests { get; set; }

	/// <summary>A disabled button ignores clicks; its collider is switched with it when it has one.</summary>
	public bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider collider_3d = GetComponent<Collider>();
			if (collider_3d != null)
			{
				return collider_3d.enabled;
			}
			Collider2D collider_2d = GetComponent<Collider2D>();
			return collider_2d == null || collider_2d.enabled;
		}
		set
		{
			Collider collider_3d = GetComponent<Collider>();
			Collider2D collider_2d = GetComponent<Collider2D>();
			if (collider_3d != null)
			{
				collider_3d.enabled = value;
			}
			else if (collider_2d != null)
			{
				collider_2d.enabled = value;
			}
			else
			{
				enabled = value;
			}
		}
	}

	public Color defaultColor
	{
		get { return m_default_color; }
		set
		{
			m_default_color = value;
			UIWidget widget = target_object.GetComponent<UIWidget>();
			if (widget != null)
			{
				widget.color = value;
			}
		}
	}

	public string normalSprite
	{
		get { return m_normal_sprite; }
		set
		{
			m_normal_sprite = value;
			UISprite sprite = target_object.GetComponent<UISprite>();
			if (sprite != null)
			{
				sprite.spriteName = value;
			}
		}
	}

	GameObject target_object
	{
		get { return m_tween_target != null ? m_tween_target : gameObject; }
	}

	/// <summary>Sent on a click: runs onClick with current set; an unavailable button also raises on_unavailable_button_click.</summary>
	void OnClick()
	{
		if (current != null || !isEnabled)
		{
			return;
		}
		current = this;
		if (!m_is_available && on_unavailable_button_click != null)
		{
			on_unavailable_button_click();
		}
		EventDelegate.Execute(onClick);
		current = null;
	}
}
