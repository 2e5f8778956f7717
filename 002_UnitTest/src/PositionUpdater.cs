/*
 * Makes this object follow a target's world position after each frame's updates. It copies only
 * the axes whose flags are set and keeps its own value on the others.
 */
using UnityEngine;

public class PositionUpdater : MonoBehaviour
{
	[SerializeField]
	private Transform m_target;
	public Transform Target
	{
		get
		{
			return m_target;
		}
		set
		{
			m_target = value;
		}
	}
	private Transform m_transform;

	[SerializeField]
	private bool m_update_x = true;
	[SerializeField]
	private bool m_update_y = true;
	[SerializeField]
	private bool m_update_z = true;

	private void LateUpdate()
	{
		// Nothing moves until a target is assigned, either in the inspector or through Target.
		if (m_target != null && m_transform != null)
		{
			Vector3 current_position = m_transform.position;
			Vector3 updated_position = m_target.position;

			if (m_update_x)
			{
				current_position.x = updated_position.x;
			}
			if (m_update_y)
			{
				current_position.y = updated_position.y;
			}
			if (m_update_z)
			{
				current_position.z = updated_position.z;
			}

			m_transform.position = current_position;
		}
	}

	private void Awake()
	{
		m_transform = transform;
	}
}
