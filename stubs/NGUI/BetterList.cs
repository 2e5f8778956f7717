// Stands in for NGUI (the interface kit): BetterList, NGUI's list with a public size. Written from the callers.
using System.Collections.Generic;

public class BetterList<T>
{
	readonly List<T> m_items = new List<T>();

	public int size { get { return m_items.Count; } }

	public T this[int i]
	{
		get { return m_items[i]; }
		set { m_items[i] = value; }
	}

	public void Add(T item) { m_items.Add(item); }

	public bool Remove(T item) { return m_items.Remove(item); }
}
