// Stands in for NGUI (the interface kit): EventDelegate, a callable entry in an event list. Written from the callers.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class EventDelegate
{
	public delegate void Callback();

	/// <summary>An argument a prefab gives the target's method.</summary>
	[System.Serializable]
	public class Parameter
	{
		public Object obj;
	}

	/// <summary>Removed from its list after its first call.</summary>
	public bool oneShot;

	// A delegate wired in a prefab names a method of a target and its arguments; one made in code holds the callback.
	[SerializeField] MonoBehaviour m_target;
	[SerializeField] string m_method_name;
	[SerializeField] Parameter[] m_parameters;
	Callback m_callback;

	public EventDelegate(Callback call)
	{
		m_callback = call;
	}

	public string methodName
	{
		get { return m_callback != null ? m_callback.Method.Name : m_method_name; }
	}

	bool is_valid
	{
		get { return m_callback != null || (m_target != null && !string.IsNullOrEmpty(m_method_name)); }
	}

	void invoke()
	{
		if (m_callback != null)
		{
			m_callback();
			return;
		}
		int count = m_parameters == null ? 0 : m_parameters.Length;
		object[] args = new object[count];
		for (int i = 0; i < count; i++)
		{
			args[i] = m_parameters[i].obj;
		}
		MethodInfo method = System.Array.Find(m_target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic), x => x.Name == m_method_name && x.GetParameters().Length == count);
		method.Invoke(m_target, args);
	}

	public static void Execute(EventDelegate del)
	{
		if (del != null && del.is_valid)
		{
			del.invoke();
		}
	}

	/// <summary>Calls each valid delegate in order, dropping one-shot ones once called.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; ++i)
		{
			EventDelegate del = list[i];
			if (del == null || !del.is_valid)
			{
				continue;
			}
			del.invoke();
			if (del.oneShot)
			{
				// The call may have changed the list, so the delegate is looked up again.
				int index = list.IndexOf(del);
				if (index >= 0)
				{
					list.RemoveAt(index);
					if (index <= i)
					{
						--i;
					}
				}
			}
		}
	}

	public static bool IsValid(List<EventDelegate> list)
	{
		if (list != null)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i] != null && list[i].is_valid)
				{
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>Adds the delegate unless one with the same callback is already in the list.</summary>
	public static void Add(List<EventDelegate> list, EventDelegate del)
	{
		for (int i = 0; i < list.Count; i++)
		{
			EventDelegate other = list[i];
			if (other != null && other.m_callback != null && other.m_callback == del.m_callback)
			{
				return;
			}
		}
		list.Add(del);
	}
}
