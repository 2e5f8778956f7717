using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the coroutines of plain classes that have no MonoBehaviour of their own, each under its
/// owner and a name.
/// </summary>
public class CoroutineManager : MonoBehaviourSingleton<CoroutineManager>
{
	private Dictionary<KeyValuePair<object, string>, Coroutine> m_coroutines = new Dictionary<KeyValuePair<object, string>, Coroutine>();

	/// <summary>
	/// Starts the routine, stopping the owner's coroutine of the same name first; false when it could
	/// not be started (this object is inactive).
	/// </summary>
	public bool start_coroutine(object owner, string name, IEnumerator routine)
	{
		stop_coroutine(owner, name);
		if (!isActiveAndEnabled)
		{
			return false;
		}

		m_coroutines[new KeyValuePair<object, string>(owner, name)] = StartCoroutine(routine);
		return true;
	}

	public void stop_coroutine(object owner, string name)
	{
		KeyValuePair<object, string> key = new KeyValuePair<object, string>(owner, name);
		Coroutine coroutine;
		if (m_coroutines.TryGetValue(key, out coroutine))
		{
			m_coroutines.Remove(key);
			if (coroutine != null)
			{
				StopCoroutine(coroutine);
			}
		}
	}
}
