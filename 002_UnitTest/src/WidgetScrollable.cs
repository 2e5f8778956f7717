using UnityEngine;

/// <summary>
/// Simple widget class for holding an object and a center transform to update when the object moves
/// </summary>
public abstract class WidgetScrollable : MonoBehaviour
{
	[SerializeField] private Transform m_center = null;
	/// <summary>
	/// Falls back to this object's own transform when no center is set.
	/// </summary>
	public Transform Center { get { return m_center != null ? m_center : transform; } }
	public abstract ISortable Data { get; }
	public abstract void populate(object data);
	public abstract void refresh();
}
