// Stands in for NGUI (the interface kit): UIPopupList, a drop-down list of texts with a selected one. Written from the callers.
using System.Collections.Generic;
using UnityEngine;

public class UIPopupList : UIWidgetContainer
{
	public string value;

	[SerializeField] List<string> m_items = new List<string>();

	public void AddItem(string text)
	{
		m_items.Add(text);
	}

	public void Clear()
	{
		m_items.Clear();
	}
}
