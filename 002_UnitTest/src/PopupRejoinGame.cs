/*
 * Confirmation popup for getting back into a lost game. show_if_pending shows it once per Pending
 * flag, outside tutorials, and wires confirm to reconnect. reconnect rejoins if the multiplayer
 * tutorial is complete and otherwise searches for a new battle. The other show lets callers supply
 * their own confirm and decline actions. Confirming swaps the rejoin prompt for a reconnect
 * display, and the back button is ignored while that display is shown.
 */
using UnityEngine;
using System;

/// <summary>
/// If a player was in a game and the connection was lost, we will attempt
/// re-connection and present the player with this option.
/// </summary>
public class PopupRejoinGame : PopupConfirmation
{
	/*============================================================================*/
	/* PUBLIC PROPERTIES                                                          */
	/*============================================================================*/

	public static bool Pending { get; set; }

	/*============================================================================*/
	/* PUBLIC                                                                     */
	/*============================================================================*/

	/// <summary>
	/// If this popup is pending and we can show it, go ahead and do so.
	/// </summary>
	/// <returns>Whether this popup was or will be shown.</returns>
	public static bool show_if_pending()
	{
		if (Pending == false || TutorialManager.Instance.is_any_active() == true)
		{
			return false;
		}

		// Cleared before showing, so later calls return false until Pending is set again.
		Pending = false;

		// This path uses the lost-connection text and a cancel label, unlike the rejoin/search-new
		// wording of show(on_confirm, on_decline).
		string description = Localization.Get("DESCRIPTION_LOST_CONNECTION");

		PopupManager.Instance.@get<PopupRejoinGame>().show(
			null,
			description,
			Localization.Get("LABEL_REJOIN"),
			Localization.Get("LABEL_CANCEL"),
			reconnect,
			null,
			UIShowSource.Untracked);

		return true;
	}

	public void show(Action on_confirm, Action on_decline)
	{
		show(
			null,
			Localization.Get("DESCRIPTION_REJOIN"),
			Localization.Get("LABEL_REJOIN"),
			Localization.Get("LABEL_SEARCH_NEW"),
			on_confirm,
			on_decline,
			UIShowSource.Untracked);
	}

	public override bool navigate_backwards()
	{
		// Back is ignored while reconnecting, so the reconnect display can't be closed
		// mid-attempt.
		if (m_display_reconnect.activeSelf == true)
		{
			return false;
		}

		// Pending input-disable requests, after validation, also swallow the back press.
		validate_disable_input_requests();

		if (m_disable_input_requests.Count > 0)
		{
			return false;
		}

		dismiss();
		return true;
	}

	public override void on_confirm_click()
	{
		base.on_confirm_click();

		// After the base confirm handling, the view switches to the reconnect display.
		NGUITools.SetActive(m_display_rejoin_game, false);
		NGUITools.SetActive(m_display_reconnect, true);
	}

	public void on_cancel_click()
	{
		dismiss();

		// A battle is quit only if one exists; otherwise cancelling just closes.
		if (Main.BattleManager.Battle != null)
		{
			Main.BattleManager.quit_battle(BattleQuitSource.BattleAborted);
		}
	}

	/*============================================================================*/
	/* PROTECTED                                                                  */
	/*============================================================================*/

	protected override void on_show_start()
	{
		base.on_show_start();

		// Every show starts on the rejoin prompt, undoing any swap left by an earlier confirm.
		NGUITools.SetActive(m_display_rejoin_game, true);
		NGUITools.SetActive(m_display_reconnect, false);
	}

	/*============================================================================*/
	/* PRIVATE                                                                    */
	/*============================================================================*/

	private static void reconnect()
	{
		// Players who haven't finished the multiplayer tutorial are sent to a new battle search
		// instead of a reconnect.
		if (TutorialManager.Instance.has_completed_tutorial<TutorialUnlockedMultiplayer>() == true)
		{
			Main.BattleManager.reconnect();
		}
		else
		{
			Main.BattleManager.find_battle(null, false);
		}
	}

	/*============================================================================*/
	/* PRIVATE VARIABLES                                                          */
	/*============================================================================*/

	[SerializeField] private GameObject m_display_reconnect = null;
	[SerializeField] private GameObject m_display_rejoin_game = null;
}
