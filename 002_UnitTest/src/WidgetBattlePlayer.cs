/*
 * Fills one player's battle panel when enabled, with name, clan, trophy count and tower card, and
 * returns the tower card to its pool when disabled. The player is picked by m_player_type, and
 * trophies are hidden in tutorial battles.
 */
using UnityEngine;

public class WidgetBattlePlayer : MonoBehaviour
{
	[SerializeField] private BattlePlayerType m_player_type = BattlePlayerType.Invalid; // player 1 or 2
	[SerializeField] private UILabel[] m_label_clan_name;
	[SerializeField] private UILabel[] m_label_player_name;
	[SerializeField] private UILabel[] m_label_tower_name;
	[SerializeField] private UILabel[] m_label_trophy_count;
	[SerializeField] private GameObject[] m_objects_trophies;
	[SerializeField] private Transform m_anchor_tower_card;

	/// <summary>
	/// Card created in populate_tower_info. OnDisable returns it to the pool and clears it, so each
	/// enable creates a fresh card.
	/// </summary>
	private WidgetCardBase m_tower_card;
	
	private void populate_tower_info(BattlePlayer player)
	{
		if (player.TowerCard == null)
		{
			return;
		}

		UIHelper.set_text(m_label_tower_name, player.TowerCard.DisplayName);

		// try to create an externally authored version of the card
		if (m_anchor_tower_card != null)
		{
			m_tower_card = WidgetCardExternalBase.create(player.TowerCard, m_anchor_tower_card, false, false);
		}
	}

	//--------------------------------------------------------------------------
	// MonoBehavior

	private void OnEnable()
	{
		// With no battle manager or battle, the labels keep whatever they showed before.
		if (Main.BattleManager == null || Main.BattleManager.Battle == null)
		{
			return;
		}
		
		Battle battle = Main.BattleManager.Battle;
		BattlePlayer battle_player = battle.get_player(m_player_type);
		if (battle_player == null)
		{
			return;
		}

		// Any BattleTutorial battle hides the trophy objects.
		bool is_tutorial = battle as BattleTutorial != null;
		NGUITools.SetActive(m_objects_trophies, !is_tutorial);
		UIHelper.set_text(m_label_player_name, battle_player.Name);
		UIHelper.set_text(m_label_clan_name, battle_player.ClanName);
		UIHelper.set_text(m_label_trophy_count, battle_player.Trophies.ToString());
		populate_tower_info(battle_player);
	}

	private void OnDisable()
	{
		if (m_tower_card != null)
		{
			m_tower_card.return_to_pool();
			m_tower_card = null;
		}
	}
}
