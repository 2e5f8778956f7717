// Stands in for NGUI (the interface kit): UIGrid, which lays out its active children in cells. Written from the callers.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public float cellHeight = 200f;

	/// <summary>Set to lay the children out again on the next frame.</summary>
	public bool repositionNow;

	[SerializeField] Arrangement m_arrangement = Arrangement.Horizontal;
	[SerializeField] float m_cell_width = 200f;
	[SerializeField] int m_max_per_line;

	/// <summary>Puts each active child, in sibling order, in the next cell; a line wraps after m_max_per_line cells (0: never).</summary>
	public void Reposition()
	{
		repositionNow = false;
		Transform t = transform;
		int x = 0;
		int y = 0;
		for (int i = 0; i < t.childCount; i++)
		{
			Transform child = t.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}

			float z = child.localPosition.z;
			child.localPosition = m_arrangement == Arrangement.Horizontal
				? new Vector3(m_cell_width * x, -cellHeight * y, z)
				: new Vector3(m_cell_width * y, -cellHeight * x, z);

			if (++x >= m_max_per_line && m_max_per_line > 0)
			{
				x = 0;
				++y;
			}
		}
	}

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
		{
			Reposition();
		}
	}
}
