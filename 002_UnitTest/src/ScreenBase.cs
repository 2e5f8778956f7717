using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

/*=========================================================================================================================================*\
|* %SCREEN%: The superclass of all screens
\*=========================================================================================================================================*/

public abstract class ScreenBase : UIBase
{
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Static Vars                                                                                                                       |
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	public static event Action<ScreenBase> on_screen_show_event;
	public static event Action<ScreenBase> on_screen_dismiss_event;
	
	/// <summary>
	/// Only one callback is held; each register_on_show replaces the last.
	/// </summary>
	private static Action<ScreenBase> on_show_start_callback = null;
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Inspector Vars                                                                                                                    |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	/// <summary>If the screen should show the bottom hud.</summary>
	[SerializeField] private bool m_show_hud_bottom = false;

	/// <summary>If the screen should show the top hud.</summary>
	[SerializeField] private bool m_show_hud_top = false;

	/// <summary>Dismiss all popups if a screen has opened and the bool is set to true</summary>
	[SerializeField]
	private bool m_dismiss_all_popups = true;

	/// <summary>
	/// Stop all particle effect when a popup is showing.
	/// </summary>
	[SerializeField]
	private bool m_stop_particles_with_popups = true;
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Private Vars                                                                                                                      //
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	/// <summary>Screen's transform component</summary>
	private Transform m_transform = null;

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Virtual/Abstract Properties                                                                                                       |
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	/// <summary>Should the world camera behind this screen be rendered.</summary>
	public virtual bool EnableWorldCamera
	{
		get{ return false;	}
	}
	
	/// <summary>
	/// Should this screen be able slide away when process back navigation?
	/// </summary>
	public virtual bool AllowScreenSlide
	{
		get{ return true; }
	}

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Public Properties                                                                                                                 //
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	/// <summary>Gets or sets the position.</summary>
	public Vector3 LocalPosition
	{
		get
		{
			return m_transform.localPosition;
		}

		set
		{
			m_transform.localPosition = value;
		}
	}

	/// <summary>Gets a value indicating whether the bottom hud be showing when this screen is showing.</summary>
	public bool ShowHudBottom
	{
		get{ return m_show_hud_bottom; }
	}

	/// <summary>Gets a value indicating whether the top hud be showing when this screen is showing.</summary>
	public bool ShowHudTop
	{
		get{ return m_show_hud_top; }
	}

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Virtual/Abstract Methods                                                                                                          //
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	public override bool navigate_backwards()
	{
		// Drops stale disable requests first so a finished request does not block back navigation.
		validate_disable_input_requests();
		
        if(m_disable_input_requests.Count > 0)
			return false;
		
		return true;
	}

	/// <summary>Refreshes the screen. Override to refresh values if screen is showing.</summary>
	public virtual void refresh()
	{
	}

	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Static Methods                                                                                                                    //
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	public static void register_on_show(Action<ScreenBase> callback)
	{
		// Must be set before any screen shows, since on_show_start calls it with no null check.
		on_show_start_callback = callback;
	}
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Event Handlers                                                                                                                    //
	\*---------------------------------------------------------------------------------------------------------------------------------*/
	
	/// <summary>Do some stuff when the screen starts its show animation.</summary>
	protected override void on_show_start()
	{
		base.on_show_start();

		// Called before popups are dismissed, so it sees the screen before dismiss_all runs.
		on_show_start_callback(this);
		
		// Dismiss all popups if we're suppose to
		if(m_dismiss_all_popups)
			MonoBehaviourSingleton<PopupManager>.Instance.dismiss_all();
	}

	/// <summary>Do some stuff when the screen completes its show animation and is interactive.</summary>
	protected sealed override void on_show_complete()
	{
		// Runs only once the screen manager stops transitioning, via
		// wait_for_show_complete_coroutine.
		if(on_screen_show_event != null)
			on_screen_show_event(this);
	}

	/// <summary>Do some stuff after the screen completes its dismiss animation.</summary>
	protected sealed override void on_dismiss_complete()
	{
		// Call base 
		base.on_dismiss_complete();
		
		// Broadcast listeners
		if(on_screen_dismiss_event != null)
			on_screen_dismiss_event(this);
	}

	/// <summary>Verifies the tombstone request.</summary>
	protected sealed override bool verify_tombstone_request(MonoBehaviour requester)
	{
		// Only the screen manager may tombstone a screen; any other requester is refused.
		return requester is ScreenManager;
	}

	/// <summary>Waits to until the screen manager is done transitioning before calling on show complete.</summary>
	protected sealed override IEnumerator wait_for_show_complete_coroutine()
	{
		// Do-while waits at least one frame even when no transition is running.
		do
		{
			yield return null;
		} while(MonoBehaviourSingleton<ScreenManager>.Instance.IsTransitioning);
		
		on_show_complete();
	}

	/// <summary>Adds the listeners.</summary>
	protected override void add_listeners()
	{
		base.add_listeners();

		// Add popup listeners
		PopupBase.on_popup_show_event += on_popup_show_listener;
		// Popup events pause and resume this screen's particles while a popup is up.
		PopupBase.on_popup_dismiss_event += on_popup_dismiss_listener;
	}
	
	/// <summary>Removes the listeners.</summary>
	protected override void remove_listeners()
	{
		base.remove_listeners();

		// Remove popup listeners
		PopupBase.on_popup_show_event -= on_popup_show_listener;
		PopupBase.on_popup_dismiss_event -= on_popup_dismiss_listener;
	}
	
	protected virtual void on_popup_dismiss_listener(PopupBase popup)
	{
		// Particles resume on any popup dismiss, even if other popups are still open.
		if (IsShowing && m_stop_particles_with_popups)
		{
			UIHelper.play_particles(m_particle_systems);
		}
	}
	
	protected virtual void on_popup_show_listener(PopupBase popup)
	{
		if (IsShowing && m_stop_particles_with_popups)
		{
			UIHelper.stop_particles(m_particle_systems);
		}
	}
	
	private void on_logout_complete_listener()
	{
		if(IsShowing)
			refresh();
	}
	
	/*---------------------------------------------------------------------------------------------------------------------------------*\
	| Private/Protected Methods                                                                                                         //
	\*---------------------------------------------------------------------------------------------------------------------------------*/

	/// <summary>Gets the transform.</summary>
	protected override void Awake()
	{
		base.Awake();

		// Cached so LocalPosition does not query the transform on each access; it is valid only
		// after Awake.
		m_transform = this.transform;
	}
}
