using System;
using System.Collections.Generic;

/// <summary>
/// Runs one achievements adapter, named by its class, and keeps the latest status of every
/// achievement it reports.
/// </summary>
public class AchievementsManager : Singleton<AchievementsManager>
{
	public static event Action<string, List<AchievementBase>> on_achievement_progress_received_event = null;

	private AchievementsAdapterBase m_adapter = null;
	private List<AchievementBase> m_achievements = new List<AchievementBase>();

	public List<AchievementBase> current_achievement_status
	{
		get { return m_achievements; }
	}

	/// <summary>
	/// An unknown adapter name leaves the manager without an adapter.
	/// </summary>
	public void initialize(string adapter_name)
	{
		Type adapter_type = Type.GetType(adapter_name);
		if (adapter_type == null || !typeof(AchievementsAdapterBase).IsAssignableFrom(adapter_type))
		{
			UnityEngine.Debug.LogError("AchievementsManager: unknown adapter " + adapter_name);
			return;
		}

		m_adapter = (AchievementsAdapterBase)Activator.CreateInstance(adapter_type);
		m_adapter.OnAchievementProgressReceivedEvent += on_adapter_progress_received_listener;
		m_adapter.init();
	}

	public void refresh_data()
	{
		if (m_adapter != null)
		{
			m_adapter.refresh_data();
		}
	}

	public void clear_achievements()
	{
		m_achievements.Clear();
	}

	private void on_adapter_progress_received_listener(List<AchievementBase> achievements)
	{
		// Newer entries replace older ones with the same identifier.
		for (int i = 0; i < achievements.Count; ++i)
		{
			int index = m_achievements.FindIndex(x => x.Identifier == achievements[i].Identifier);
			if (index >= 0)
			{
				m_achievements[index] = achievements[i];
			}
			else
			{
				m_achievements.Add(achievements[i]);
			}
		}

		if (on_achievement_progress_received_event != null)
		{
			on_achievement_progress_received_event(m_adapter.AdapterName, achievements);
		}
	}
}
