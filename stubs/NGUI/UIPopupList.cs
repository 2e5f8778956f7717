// Stands in for NGUI (the interface kit): UIPopupList, a drop-down list of texts with a selected one. Written from the callers.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A click opens the drop-down list: one label per item, each with a button; a click on an item's label
/// selects it (value), which runs onChange, and closes the list.
/// </summary>
public class UIPopupList : UIWidgetContainer
{
	/// <summary>The list whose onChange runs.</summary>
	public static UIPopupList current;

	public List<string> items = new List<string>();
	public List<EventDelegate> onChange = new List<EventDelegate>();

	[SerializeField] string mSelectedItem;
	GameObject mChild;

	/// <summary>Selecting another item runs onChange; null only clears the selection.</summary>
	public string value
	{
		get { return mSelectedItem; }
		set
		{
			if (mSelectedItem == value)
			{
				return;
			}
			mSelectedItem = value;
			if (mSelectedItem != null)
			{
				UIPopupList previous = current;
				current = this;
				EventDelegate.Execute(onChange);
				current = previous;
			}
		}
	}

	public void AddItem(string text)
	{
		items.Add(text);
	}

	public void Clear()
	{
		items.Clear();
	}

	public void Close()
	{
		if (mChild != null)
		{
			Destroy(mChild);
			mChild = null;
		}
	}

	void OnClick()
	{
		if (mChild != null)
		{
			Close();
			return;
		}
		mChild = new GameObject("Drop-down List");
		mChild.transform.SetParent(transform, false);
		for (int i = 0; i < items.Count; i++)
		{
			GameObject item = new GameObject("Label", typeof(UILabel), typeof(UIButton));
			item.transform.SetParent(mChild.transform, false);
			item.GetComponent<UILabel>().text = items[i];
			EventDelegate.Add(item.GetComponent<UIButton>().onClick, new EventDelegate(on_item_click));
		}
	}

	void on_item_click()
	{
		string item = UIButton.current.GetComponent<UILabel>().text;
		Close();
		value = item;
	}
}
