/*
 * Gives each subclass type T its own static lookup object. Instance reads through it, and
 * subclasses may assign Instance directly.
 */
using UnityEngine;

public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static SingletonObject<T> s_singleton_object = new SingletonObject<T>();

	public static T Instance
	{
		get
		{
			if (s_singleton_object == null)
			{
				s_singleton_object = new SingletonObject<T>();
			}
			return s_singleton_object.Instance;
		}
		protected set
		{
			s_singleton_object.Instance = value;
		}
	}
}
