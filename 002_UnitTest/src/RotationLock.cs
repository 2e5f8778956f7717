/*
 * Pins the world rotation to fixed Euler angles every LateUpdate, overriding any rotation
 * inherited from parents.
 */
using UnityEngine;

public class RotationLock : MonoBehaviour
{
	private Transform  m_transform;
	[SerializeField]
	private Vector3    m_rotation   = Vector3.zero;
	private Quaternion m_quaternion = Quaternion.identity;

	private void LateUpdate()
	{
		m_transform.rotation = m_quaternion;
	}

	private void Awake()
	{
		m_transform      = transform;
		m_quaternion     = Quaternion.Euler(m_rotation);
	}
}
