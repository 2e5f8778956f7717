/*
 * Shows one finished battle as a row: the result label and header, each player's clan, name,
 * trophies and deck, the tower HP score, the trophy change, and a live "ago" timer. All drawing
 * happens in populate, and refresh is empty, so new data needs another populate. Clicking either
 * player fetches that player's profile asynchronously and opens the profile popup in the callback.
 */
using UnityEngine;
using System.Collections;

public class WidgetScrollableBattle : WidgetScrollable
{
	#region Variables/Properties
	[SerializeField] private UILabel m_label_result;
	[SerializeField] private UILabel m_label_timer;
	[SerializeField] private UILabel m_label_tower_hp;
	[SerializeField] private UILabel m_label_trophy_difference;

	[SerializeField] private UISprite m_sprite_header_victory;
	[SerializeField] private UISprite m_sprite_header_defeat;
	[SerializeField] private UISprite m_sprite_header_draw;

	[SerializeField] private PlayerInfo m_player_1;
	[SerializeField] private PlayerInfo m_player_2;

	private BattleInfo m_data;
	/// <summary>
	/// Handle of the running timer coroutine, kept so populate can stop it before starting another.
	/// </summary>
	private Coroutine m_timer_coroutine;
	public override ISortable Data { get { return m_data; } }
	#endregion

	#region Integration
	public override void populate(object data)
	{
		m_data = data as BattleInfo;
		if (m_data == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		m_player_1.populate(m_data.Player1);
		m_player_2.populate(m_data.Player2);
		
		if (m_label_result != null)
		{
			// Only the four listed results set the label; Invalid blanks it.
			switch (m_data.Result)
			{
				case BattleResult.Win:
				{
					m_label_result.text = Localization.Get("LABEL_VICTORY");
				}
				break;
				case BattleResult.Lose:
				{
					m_label_result.text = Localization.Get("LABEL_DEFEAT");
				}
				break;
				case BattleResult.Tie:
				{
					m_label_result.text = Localization.Get("LABEL_DRAW");
				}
				break;
				case BattleResult.Invalid:
				{
					m_label_result.text = null;
				}
				break;
			}
		}

		// At most one header shows, and Invalid shows none.
		NGUITools.SetActive(m_sprite_header_victory, m_data.Result == BattleResult.Win);
		NGUITools.SetActive(m_sprite_header_defeat, m_data.Result == BattleResult.Lose);
		NGUITools.SetActive(m_sprite_header_draw, m_data.Result == BattleResult.Tie);

		if (m_label_tower_hp != null)
		{
			// Tower HP of each side, e.g. "3 - 1".
			m_label_tower_hp.text = string.Format("{0} - {1}",
				m_data.Player1.TowerHP,
				m_data.Player2.TowerHP);
		}

		if (m_label_timer != null)
		{
			// Each populate call replaces the previous coroutine, which runs until the row is
			// disabled.
			if (m_timer_coroutine != null)
			{
				StopCoroutine(m_timer_coroutine);
			}
			m_timer_coroutine = StartCoroutine(timer_coroutine());
		}

		if (m_label_trophy_difference != null)
		{
			// The three-section format gives 5 as "+5", -3 as "-3" and 0 as "0".
			m_label_trophy_difference.text = m_data.TrophyDelta.ToString("+#;-#;0");
		}
	}

	public override void refresh(){}

	public void on_player_1_click()
	{
		// get_profile delivers the profile to on_get_player_profile once it is fetched.
		Main.PlayerProfileManager.get_profile(on_get_player_profile, m_data.Player1.Tag);
	}

	public void on_player_2_click()
	{
		Main.PlayerProfileManager.get_profile(on_get_player_profile, m_data.Player2.Tag);
	}

	public void on_get_player_profile(PlayerProfile profile)
	{
		MonoBehaviourSingleton<PopupManager>.Instance.get<PopupPlayerProfile>().show(profile);
	}

	/// <summary>
	/// Loops without end, rewriting the elapsed time after each WAIT_FOR_TIMER so the label keeps
	/// counting up.
	/// </summary>
	IEnumerator timer_coroutine()
	{
		while (true)
		{
			m_label_timer.text = Localization.Format(
				"PHRASE_AGO",
				StringDefinitions.build_timer(m_data.SecondsSinceBattleEnded, 3));

			yield return UIManager.WAIT_FOR_TIMER;
		}
	}
	#endregion

	#region Structures
	/// <summary>
	/// Inspector group for one side's widgets; populate skips any that are unassigned.
	/// </summary>
	[System.Serializable]
	private class PlayerInfo
	{
		[SerializeField] private Transform m_anchor_clan_icon;
		[SerializeField] private UILabel m_label_clan_name;
		[SerializeField] private UILabel m_label_player_name;
		[SerializeField] private UILabel m_label_trophies;
		[SerializeField] private WidgetDeck m_widget_deck;

		public void populate(BattleInfo.PlayerInfo player_info)
		{
			if (m_label_clan_name != null)
			{
				// A null or empty clan name shows the localized no-clan phrase instead.
				m_label_clan_name.text = string.IsNullOrEmpty(player_info.ClanName)
					? Localization.Get("PHRASE_NO_CLAN")
					: player_info.ClanName;
			}

			if (m_label_player_name != null)
			{
				m_label_player_name.text = player_info.Name;
			}

			if (m_label_trophies != null)
			{
				m_label_trophies.text = player_info.Trophies.ToString();
			}

			if (m_widget_deck != null)
			{
				m_widget_deck.populate(player_info.Deck);
			}
		}
	}
	#endregion
}
