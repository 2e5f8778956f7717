/*
 * Shows one VIP level as a row: a locked or current-level marker, a per-level background, one star
 * per level, how the level is unlocked, and a description of its bonuses. WidgetData wraps a level
 * number that also serves as its sort weight, and builds its display name and description on first
 * access, then caches them. populate draws from the VIPManager's current level and MaxLevel;
 * refresh draws nothing.
 */
using UnityEngine;
using System;
using System.Text;

public class WidgetScrollableVIP : WidgetScrollable
{
	#region Variables/Properties
	[SerializeField] private GameObject m_display_locked;
	[SerializeField] private GameObject m_display_unlocked;
	[SerializeField] private GameObject[] m_displays_background;
	[SerializeField] private GameObject[] m_displays_star;
	[SerializeField] private UIGrid m_grid_stars;
	[SerializeField] private UILabel m_label_description;
	[SerializeField] private UILabel m_label_level;
	[SerializeField] private UILabel m_label_unlock;

	private WidgetData m_data;
	public override ISortable Data { get { return m_data; } }
	#endregion

	#region Structures
	public class WidgetData : ISortable
	{
		#region Variables/Properties
		/// <summary>
		/// Caches that stay null until the matching property is first read.
		/// </summary>
		private string m_display_name;
		private string m_description;

		public int Level { get; private set; }
		public int SortWeight { get; private set; }
		public string DisplayName 
		{
			get
			{
				if (m_display_name == null)
				{
					m_display_name = Localization.Format("LABEL_LEVEL", Level.ToString());
				}
				return m_display_name;
			}
		}

		/// <summary>
		/// The sort weight as text, e.g. "3" for level 3.
		/// </summary>
		public string ObjectName { get { return SortWeight.ToString(); } }
		public string Description
		{ 
			get
			{
				if (m_description == null)
				{
					StringBuilder description = new StringBuilder(100);

					double coefficient_currency_premium = MonoBehaviourSingleton<VIPManager>.Instance.get_coefficient_currency_premium(Level);
					// A bonus line is added only for a positive coefficient, so a level without
					// that bonus omits it.
					if (coefficient_currency_premium > 0)
					{
						description.AppendLine(
							Localization.Format("DESCRIPTION_VIP_LEVEL_CURRENCY_PREMIUM",
							StringDefinitions.build_percent(coefficient_currency_premium, 0)));
					}

					double coefficient_offline_income = MonoBehaviourSingleton<VIPManager>.Instance.get_coefficient_offline_income(Level);
					if (coefficient_offline_income > 0)
					{
						description.AppendLine(
							Localization.Format("DESCRIPTION_VIP_LEVEL_OFFLINE_INCOME",
							StringDefinitions.build_percent(coefficient_offline_income, 0)));
					}

					// The infinite-time line appears only on the top level.
					if (Level == MonoBehaviourSingleton<VIPManager>.Instance.MaxLevel)
					{
						description.AppendLine(Localization.Get("DESCRIPTION_VIP_INFINITE_TIME"));
					}
					
					// Trim drops the newline left by the last AppendLine, and a level with no
					// lines caches an empty string.
					m_description = description.ToString().Trim();
				}

				return m_description;
			}
		}
		#endregion

		#region Functions
		public WidgetData(int level)
		{
			// Level and sort weight are the same number, so rows sort by level.
			this.Level = this.SortWeight = level;
		}
		#endregion
	}
	#endregion

	#region Functions
	public override void populate(object data)
	{
		m_data = data as WidgetData;
		if (m_data == null)
		{
			NGUITools.SetActive(gameObject, false);
		}
		else
		{
			NGUITools.SetActive(gameObject, true);
			// Levels above the current one show as locked and only the current level as unlocked;
			// lower levels show neither marker.
			NGUITools.SetActive(m_display_locked, m_data.Level > MonoBehaviourSingleton<VIPManager>.Instance.Level);
			NGUITools.SetActive(m_display_unlocked, m_data.Level == MonoBehaviourSingleton<VIPManager>.Instance.Level);
			
			for (int i = 0; i < m_displays_background.Length; ++i)
			{
				// Backgrounds are indexed by level minus one, so level 3 shows index 2, and a
				// level beyond the array shows none.
				NGUITools.SetActive(m_displays_background[i], m_data.Level == i + 1);
			}

			for (int i = 0; i < m_displays_star.Length; ++i)
			{
				// One star per level: level 3 turns on stars 0, 1 and 2.
				NGUITools.SetActive(m_displays_star[i], m_data.Level > i);
			}
			// The grid is laid out again after star visibility changes.
			m_grid_stars.Reposition();

			// Level 1 is unlocked by a purchase, levels 2 through MaxLevel by points, and any
			// higher level gets an empty label.
			if (m_data.Level == 1)
			{
				m_label_unlock.text = 
					Localization.Get("PHRASE_VIP_UNLOCK_WITH_PURCHASE");
			}
			else if (m_data.Level <= MonoBehaviourSingleton<VIPManager>.Instance.MaxLevel)
			{
				m_label_unlock.text = 
					Localization.Format("PHRASE_VIP_UNLOCK_POINTS", 
					MonoBehaviourSingleton<VIPManager>.Instance.get_required_points(m_data.Level).ToString());
			}
			else
			{
				m_label_unlock.text = string.Empty;
			}

			m_label_level.text = m_data.DisplayName;
			m_label_description.text = m_data.Description;
		}
	}

	public override void refresh()
	{
		if (m_data == null)
		{
			return;
		}
	}
	#endregion
}
