/*
 * Base for screens that use the world camera. Every frame it pushes its serialized camera offset
 * to the dolly, and it resets the offset to zero when the screen starts dismissing.
 */
using UnityEngine;

public abstract class ScreenWorldBase : ScreenBase
{
	[SerializeField, HideInInspector] private Vector3 m_camera_offset = Vector3.zero;

	public override bool EnableWorldCamera
	{ 
		get
		{ 
			return true;
		}
	}

	public Vector3 CameraOffset
	{
		get 
		{ 
			return m_camera_offset;
		}
	}
	
	// Protected functions.
	protected override void on_dismiss_start()
	{
		base.on_dismiss_start();
		Main.Dolly.set_offset(Vector3.zero);
	}
	
	/// <summary>
	/// Re-applies the offset every frame so this screen's offset holds while it is active.
	/// </summary>
	protected virtual void Update()
	{
		Main.Dolly.set_offset(m_camera_offset);
	}
}
