using System.Collections;
using UnityEngine;

/// <summary>
/// While the object is held down, sends Message to it again and again: first after Delay
/// seconds, then ClickRate times a second.
/// </summary>
public class OnClickRepeater : MonoBehaviour
{
	public float ClickRate { get; set; }
	public float Delay { get; set; }
	public string Message { get; set; }

	private Coroutine m_coroutine_repeat = null;
	private bool m_is_sending = false;

	private IEnumerator repeat_coroutine()
	{
		yield return new WaitForSecondsRealtime(Delay);
		while (true)
		{
			m_is_sending = true;
			gameObject.SendMessage(Message, true, SendMessageOptions.DontRequireReceiver);
			m_is_sending = false;
			yield return new WaitForSecondsRealtime(1f / ClickRate);
		}
	}

	/// <summary>
	/// NGUI press message; the presses this component sends itself are ignored.
	/// </summary>
	private void OnPress(bool is_pressed)
	{
		if (m_is_sending)
		{
			return;
		}
		if (m_coroutine_repeat != null)
		{
			StopCoroutine(m_coroutine_repeat);
			m_coroutine_repeat = null;
		}
		if (is_pressed)
		{
			m_coroutine_repeat = StartCoroutine(repeat_coroutine());
		}
	}

	private void OnDisable()
	{
		m_coroutine_repeat = null;
	}
}
