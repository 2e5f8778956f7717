/*
 * A row with a selection toggle, a message and a resource-reward widget. Its WidgetData keeps the
 * selection flag, so the choice survives the row being repopulated. populate hands the reward and
 * VIP flag to the resource widget, then refresh writes the message and pushes the stored selection
 * back to the toggle. Changing the toggle writes its value back into the data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class WidgetScrollableFacebook : WidgetScrollable
{
	#region Variables/Properties
	[SerializeField] private UIToggle m_toggle;
	[SerializeField] private UILabel m_lable_message;
	[SerializeField] private UITexture m_texture_portrait;
	[SerializeField] private WidgetPlayerResourceChangeData m_widget_player_resource;

	private const string AGREEMENT = "Agreement";
	private const string KEY_ACCEPT = "PHRASE_ACCEPT";
	private const string KEY_REQUEST = "PHRASE_REQUEST";
	private const string KEY_SEND = "PHRASE_SEND";

	private WidgetData m_data;
	public override ISortable Data { get { return m_data; } }

	/// <summary>
	/// The getter reads the toggle; the setter writes both the data and the toggle, so m_data must
	/// already be set.
	/// </summary>
	public bool IsSelected 
	{ 
		get { return m_toggle.value; }
		set { m_data.IsSelected = value; m_toggle.value = value; }
	}
	#endregion

	#region Structure
	public class WidgetData : ISortable
	{
		#region Variables/Properties
		/// <summary>
		/// Text returned by ToString and shown as the row message; it starts empty.
		/// </summary>
		string m_message = string.Empty;

		public PlayerResourceChangeData PlayerResource { get; private set; }
		public int SortWeight { get; private set; }
		public bool HasVIP { get; private set; }
		public bool IsSelected { get; set; }
		public string DisplayName { get { return string.Empty; } }
		public string ObjectName { get { return string.Empty; } }
		#endregion

		#region Functions
		public override string ToString()
		{
			return m_message;
		}

		void build_player_resource(PlayerResourceType player_resource_type = PlayerResourceType.Invalid)
		{
		}

		private void compute_sort_weight()
		{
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
			m_widget_player_resource.populate(m_data.PlayerResource, m_data.HasVIP);
			refresh();
		}
	}

	public override void refresh()
	{
		if (m_data == null)
		{
			return;
		}
		
		m_lable_message.text = m_data.ToString();
		// Pushes the stored selection back to the toggle so a repopulated row shows its earlier
		// choice.
		IsSelected = m_data.IsSelected;
	}

	public void on_widget_toggle()
	{
		// Toggle callback that keeps the data in step with what the player clicked.
		m_data.IsSelected = m_toggle.value;
	}
	
	IEnumerator picture_coroutine()
	{
		yield break;
	}
	#endregion
}
