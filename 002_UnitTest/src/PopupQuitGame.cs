/*
 * Quit confirmation popup. Confirming shows an in-progress display, blocks input and, one frame
 * later, asks the ad manager to show an interstitial and quit. If that is cancelled, the display
 * is hidden, input is restored and the popup closes.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Description of PopupQuitGame.
/// </summary>
public class PopupQuitGame : PopupBase
{
	/*============================================================================*/
	/* PUBLIC                                                                     */
	/*============================================================================*/

	public void on_quit_game_click()
	{
		NGUITools.SetActive(m_display_transaction_in_progress, true);

		disable_input(this);

		StartCoroutine(quit_coroutine());
	}

	/*============================================================================*/
	/* PRIVATE                                                                    */
	/*============================================================================*/

	private IEnumerator quit_coroutine()
	{
		// Yielding null resumes on the next frame, so the display activated above is drawn before
		// the ad call.
		yield return null;

		AdManager.Instance.show_interstitial_and_quit(on_quit_cancelled);
	}

	private void on_quit_cancelled()
	{
		// The cancel path undoes the display and input block from on_quit_game_click, in the same
		// order.
		NGUITools.SetActive(m_display_transaction_in_progress, false);

		enable_input(this);
		dismiss();
	}

	/*============================================================================*/
	/* PRIVATE VARIABLES                                                          */
	/*============================================================================*/

	[SerializeField] private GameObject m_display_transaction_in_progress = null;
}
