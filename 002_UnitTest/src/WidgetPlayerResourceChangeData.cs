using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Controls widgets for displaying player resource type/amount
/// </summary>
public class WidgetPlayerResourceChangeData : MonoBehaviour
{
	/// <summary>
	/// Minimum step size for the count, in whole units.
	/// </summary>
	private const double REQUIRED_DELTA = 1.0;

	[SerializeField] private UILabel m_label_amount = null;
	[SerializeField] private UILabel m_label_vip = null;
	[SerializeField] private GameObject m_display_currency_soft = null;
	[SerializeField] private GameObject m_display_currency_premium = null;
	[SerializeField] private GameObject m_display_trophy = null;
	[SerializeField] private GameObject m_display_xp = null;
	[SerializeField] private double m_frame_delta = 0;		// For display amount increasing/decreasing

	private Dictionary<PlayerResourceType, GameObject> m_displays;

	private bool m_display_updating = false;
	private double m_display_value;
	private double m_display_value_target;

	/// <summary>
	/// Populate using a reward instance
	/// </summary>
	/// <param name="reward">Reward.</param>
	public void populate(Reward reward)
	{
		// Populate the player resource change data
		if (reward == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		populate(reward.PlayerResourceChangeData);
	}

	/// <summary>
	/// Populate using a player resource change data instance
	/// </summary>
	/// <param name="data">Data.</param>
	public void populate(PlayerResourceChangeData data, bool has_vip = false)
	{
		// Populate the player resource change data
		if (data == null)
		{
			NGUITools.SetActive(gameObject, false);
			return;
		}

		build_dictionary();

		// If this is a VIP bonus, set the text to the VIP bonus
		NGUITools.SetActive(m_label_vip, has_vip);

		// If we have VIP, because it's overlapping the label, set the label to be invisible
		NGUITools.SetActive(m_label_amount, !m_label_vip || !m_label_vip.gameObject.activeSelf);

		// Based on the data sent in, activate the appropriate reward display
		foreach(KeyValuePair<PlayerResourceType, GameObject> kvp in m_displays)
			NGUITools.SetActive(kvp.Value, kvp.Key == data.PlayerResourceType);

		// Update the widgets
		m_display_value_target = data.Amount;

		// If we should show a changing display, pass it off to a coroutine
		if (m_frame_delta > 0 && NGUITools.GetActive(this))
		{
			m_display_value = 0;
			StartCoroutine(change_display_coroutine());
		}

		set_widgets();
	}

	/// <summary>
	/// Builds the dictionary.
	/// </summary>
	private void build_dictionary()
	{
		// Built lazily because the serialized references are only ready once the object exists. It
		// is built only once.
		if (m_displays != null)
			return;

		m_displays = new Dictionary<PlayerResourceType, GameObject>
		{
			{ PlayerResourceType.CurrencySoft, m_display_currency_soft },
			{ PlayerResourceType.CurrencyPremium, m_display_currency_premium },
			{ PlayerResourceType.Trophy, m_display_trophy },
			{ PlayerResourceType.XP, m_display_xp }
		};
	}

	/// <summary>
	/// Sets the widget's widgets
	/// </summary>
	private void set_widgets()
	{
		double display_value = 0;
		if (m_display_updating)
			display_value = System.Math.Floor(m_display_value);
		else
			display_value = m_display_value_target;

		if (m_label_amount == null && m_label_vip == null)
			return;

		// The sign argument follows the value, so negative amounts are formatted as losses.
		string text = StringDefinitions.build_string(display_value, display_value < 0 ? -1 : 1);
		if (m_label_amount != null)
			m_label_amount.text = text;
		if (m_label_vip != null)
			m_label_vip.text = text;
	}

	/// <summary>
	/// Coroutine for updating the display over a period of time
	/// </summary>
	/// <returns>The display coroutine.</returns>
	private IEnumerator change_display_coroutine()
	{
		// If we're already busy, don't do anything
		if (m_display_updating)
			yield break;

		m_display_updating = true;
		while (m_display_updating)
		{
			yield return null;

			double delta = m_display_value_target - m_display_value;

			delta = System.Math.Max(REQUIRED_DELTA, System.Math.Abs(delta)) * System.Math.Sign(delta);	
			m_display_value += delta * m_frame_delta * Time.deltaTime;
			if (System.Math.Abs(delta) <= 0.01)
				m_display_updating = false;
			else if (delta < 0)
			{
				if (m_display_value < m_display_value_target)
					m_display_updating = false;
			}
			else if (delta > 0)
			{
				if (m_display_value > m_display_value_target)
					m_display_updating = false;
			}
			if (!m_display_updating)
				m_display_value = m_display_value_target;

			set_widgets();
		}
	}

	/// <summary>
	/// Resumes the changing display
	/// </summary>
	private void OnEnable()
	{
		if (m_frame_delta > 0)
			StartCoroutine(change_display_coroutine());
	}

	/// <summary>
	/// Stops the changing display
	/// </summary>
	private void OnDisable()
	{
		// Stop updating the display
		m_display_updating = false;
	}
}
