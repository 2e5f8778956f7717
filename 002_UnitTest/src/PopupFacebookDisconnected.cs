/*
 * Failure popup that puts the given error text into its label after the base show runs.
 */
using UnityEngine;

public class PopupFacebookDisconnected : PopupBase
{
	[SerializeField]
	private UILabel m_label_error;

	public void show(string error_message, UIShowSource source = UIShowSource.None)
	{
		base.show(source);

		m_label_error.text = error_message;
	}
}
