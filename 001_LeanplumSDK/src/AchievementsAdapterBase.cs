/*
 * Base for achievement services. Every member does nothing or returns false unless a subclass
 * overrides it, so a service supplies only what it supports.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One achievements service that AchievementsManager drives; services override what they support.
/// </summary>
public abstract class AchievementsAdapterBase
{
	public abstract string AdapterName { get; }

	/// <summary>
	/// By default, subscribing does nothing, so handlers attached to an adapter that does not
	/// override this are never called.
	/// </summary>
	public virtual event Action<List<AchievementBase>> OnAchievementProgressReceivedEvent
	{
		add { }
		remove { }
	}

	public virtual void init()
	{
	}

	public virtual void update_achievement_progress(string achievement_id, float target_amount, float new_amount, bool send_immediate)
	{
	}

	public virtual void complete_achievement(string achievement_id, float target_amount, bool send_immediate)
	{
	}

	public virtual void show_achievements()
	{
	}

	public virtual bool is_logged_in()
	{
		return false;
	}

	public virtual void post_data()
	{
	}

	public virtual void refresh_data()
	{
	}
}
