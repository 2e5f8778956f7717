using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drop-down list of the debug menu. Clicking it opens one label per item; clicking a label sets
/// value, which runs the change events, and closes the list.
/// </summary>
public class GCPopupList : MonoBehaviour
{
	/// <summary>
	/// Inactive label copied for each item; its button calls on_item_click.
	/// </summary>
	[SerializeField] private UILabel m_label_template = null;
	[SerializeField] private UISprite m_background = null;
	[SerializeField] private float m_item_height = 20f;
	[SerializeField] private List<EventDelegate> m_on_change_events = new List<EventDelegate>();

	public List<string> items = new List<string>();

	private string m_value = null;
	private List<UILabel> m_labels = new List<UILabel>();

	/// <summary>
	/// Parent of the item labels while the list is open, null while it is closed.
	/// </summary>
	public GameObject DropDownList { get; private set; }

	public bool isOpen { get { return DropDownList != null; } }

	public float background_width { get { return m_background.width; } }

	/// <summary>
	/// Setting an item runs the change events; setting null only clears the selection.
	/// </summary>
	public string value
	{
		get { return m_value; }
		set
		{
			m_value = value;
			if (m_value != null)
			{
				EventDelegate.Execute(m_on_change_events);
			}
		}
	}

	/// <summary>
	/// Opens the list with the current items, or closes it when it is open.
	/// </summary>
	public void OnClick()
	{
		if (isOpen)
		{
			Close();
			return;
		}

		DropDownList = new GameObject("DropDownList");
		DropDownList.transform.parent = transform;
		GameHelper.reset_locals(DropDownList.transform);
		for (int i = 0; i < items.Count; ++i)
		{
			GameObject label_object = Instantiate<GameObject>(m_label_template.gameObject);
			label_object.transform.parent = DropDownList.transform;
			label_object.transform.localPosition = new Vector3(0f, -i * m_item_height, 0f);
			UILabel label = label_object.GetComponent<UILabel>();
			label.text = items[i];
			label_object.SetActive(true);
			m_labels.Add(label);
		}
		m_background.height = Mathf.RoundToInt(items.Count * m_item_height);
		NGUITools.SetActive(m_background, true);
	}

	public void Close()
	{
		if (DropDownList != null)
		{
			Destroy(DropDownList);
			DropDownList = null;
		}
		m_labels.Clear();
		NGUITools.SetActive(m_background, false);
	}

	public Vector3 get_label_position(int index)
	{
		return m_labels[index].transform.position;
	}

	public void on_item_click()
	{
		UILabel label = UIButton.current.GetComponent<UILabel>();
		Close();
		value = label.text;
	}
}
