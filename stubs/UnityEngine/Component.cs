// Stands in for the Unity engine: Component, Behaviour and MonoBehaviour (messages, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_engine_game_object;

		public GameObject gameObject { get { return m_engine_game_object; } }
		public Transform transform { get { return m_engine_game_object?.transform; } }

		public override string name
		{
			get { return m_engine_game_object?.name; }
			set { if (m_engine_game_object != null) m_engine_game_object.name = value; }
		}

		public string tag
		{
			get { return m_engine_game_object.tag; }
			set { m_engine_game_object.tag = value; }
		}

		public T GetComponent<T>() { return m_engine_game_object.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_engine_game_object.GetComponent(type); }
		public T[] GetComponents<T>() { return m_engine_game_object.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return m_engine_game_object.GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { return m_engine_game_object.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() { return m_engine_game_object.GetComponentsInChildren<T>(false); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_engine_game_object.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return m_engine_game_object.GetComponentInParent<T>(); }

		public void SendMessage(string methodName) { m_engine_game_object.SendMessage(methodName); }
		public void SendMessage(string methodName, object value) { m_engine_game_object.SendMessage(methodName, value); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { m_engine_game_object.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_engine_game_object.BroadcastMessage(methodName, parameter, options); }

		internal override void destroy_now()
		{
			if (m_engine_destroyed) return;
			// Destroying a Transform destroys its whole game object in this stub, whereas Unity
			// refuses to destroy a Transform component and logs an error instead.
			if (this is Transform) { m_engine_game_object.destroy_now(); return; }
			destroy_component(true);
		}

		internal virtual void destroy_component(bool detach)
		{
			if (m_engine_destroyed) return;
			if (this is MonoBehaviour mb) EngineLoop.on_destroy(mb);
			if (detach) m_engine_game_object.m_components.Remove(this);
			m_engine_destroyed = true;
		}
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (this is MonoBehaviour mb) EngineLoop.on_enabled_changed(mb);
			}
		}

		public bool isActiveAndEnabled { get { return m_enabled && !m_engine_destroyed && m_engine_game_object != null && m_engine_game_object.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_engine_awoken;
		internal bool m_engine_started;
		internal bool m_engine_enable_called;
		internal readonly List<Coroutine> m_engine_coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.start_coroutine(this, routine); }

		public Coroutine StartCoroutine(string methodName)
		{
			var method = EngineLoop.find_message(GetType(), methodName);
			return method == null ? null : StartCoroutine((IEnumerator)method.Invoke(this, null));
		}

		public void StopCoroutine(Coroutine routine) { routine?.stop(); }

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine c in m_engine_coroutines.ToArray())
			{
				if (c.m_root == routine) c.stop();
			}
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in m_engine_coroutines.ToArray()) c.stop();
		}

		public static void print(object message) { Debug.Log(message); }
	}
}
