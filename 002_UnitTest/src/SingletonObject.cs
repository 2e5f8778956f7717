/*
 * Caches one instance of T and finds it again in the scene with FindObjectOfType whenever the
 * cached object is null or destroyed.
 */
using UnityEngine;

public class SingletonObject<T> where T : MonoBehaviour
{
	private T m_instance;

	public T Instance
	{
		get
		{
			if (m_instance == null || m_instance.gameObject == null)
			{
				m_instance = Object.FindObjectOfType(typeof(T)) as T;
				if (Application.isPlaying)
				{
					return m_instance;
				}
			}
			return m_instance;
		}
		set
		{
			m_instance = value;
		}
	}
}
