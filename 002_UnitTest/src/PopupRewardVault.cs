/*
 * Popup holding references to a reward label, a collect button, earned and no-rewards displays and
 * a flyoff origin; showing it runs the base popup's start logic.
 */
using UnityEngine;

public class PopupRewardVault : PopupBase
{
	/*============================================================================*/
	/* PUBLIC																	  */
	/*============================================================================*/

	public void on_collect_click()
	{
	}

	/*============================================================================*/
	/* PROTECTED																  */
	/*============================================================================*/

	protected override void on_show_start()
	{
		base.on_show_start();
	}

	/*============================================================================*/
	/* PRIVATE																	  */
	/*============================================================================*/

	private void refresh()
	{
	}

	/*============================================================================*/
	/* PRIVATE VARIABLES														  */
	/*============================================================================*/

	[SerializeField] private UILabel m_label_reward = null;
	[SerializeField] private UIButton m_button_collect = null;

	[SerializeField] private GameObject m_display_rewards_earned = null;
	[SerializeField] private GameObject m_display_no_rewards = null;

	[SerializeField] private Transform m_flyoff_origin = null;

	/// <summary>
	/// Held as a double, starting at zero.
	/// </summary>
	private double m_reward_amount = 0;
}
