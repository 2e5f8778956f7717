// Stands in for NGUI (the interface kit): UIInput, a text field with a selection and a character filter. Written from the callers.
using System;
using System.Text;
using UnityEngine;

public class UIInput : MonoBehaviour
{
	/// <summary>The input field being typed into, or null.</summary>
	public static UIInput selection;

	/// <summary>Called for each character put in: (text so far, index, character); the character to keep, or 0 to drop it.</summary>
	public Func<string, int, char, char> onValidate;

	[SerializeField] string m_value = string.Empty;

	/// <summary>The text; what is put in passes through onValidate.</summary>
	public string value
	{
		get { return m_value; }
		set
		{
			if (onValidate == null || value == null)
			{
				m_value = value ?? string.Empty;
				return;
			}
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				char c = onValidate(text.ToString(), text.Length, value[i]);
				if (c != 0)
				{
					text.Append(c);
				}
			}
			m_value = text.ToString();
		}
	}

	public bool isSelected
	{
		get { return selection == this; }
		set
		{
			if (value)
			{
				selection = this;
			}
			else if (selection == this)
			{
				selection = null;
			}
		}
	}
}
