// Stands in for the Unity engine: Coroutine and the yield instructions the game uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	/// <summary>A yield that keeps its coroutine waiting while keepWaiting is true (checked once a frame).</summary>
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public sealed class WaitForSecondsRealtime : CustomYieldInstruction
	{
		readonly float m_seconds;
		float m_until = -1f;
		public WaitForSecondsRealtime(float time) { m_seconds = time; }

		public override bool keepWaiting
		{
			get
			{
				if (m_until < 0f) m_until = Time.realtimeSinceStartup + m_seconds;
				if (Time.realtimeSinceStartup < m_until) return true;
				m_until = -1f;
				return false;
			}
		}
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return !m_predicate(); } }
	}

	public sealed class WaitWhile : CustomYieldInstruction
	{
		readonly Func<bool> m_predicate;
		public WaitWhile(Func<bool> predicate) { m_predicate = predicate; }
		public override bool keepWaiting { get { return m_predicate(); } }
	}

	/// <summary>
	/// A running coroutine: a stack of enumerators (nested ones on top) and what the top one waits for.
	/// </summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour m_owner;
		internal readonly IEnumerator m_root;
		readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		object m_wait;
		float m_wait_until;
		internal bool m_done;
		internal int m_last_step_frame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator root)
		{
			m_owner = owner;
			m_root = root;
			m_stack.Push(root);
		}

		internal bool WaitsForEndOfFrame { get { return m_wait is WaitForEndOfFrame; } }
		internal bool waits_for(Coroutine other) { return ReferenceEquals(m_wait, other); }

		internal void stop()
		{
			m_done = true;
			m_owner.m_engine_coroutines.Remove(this);
		}

		/// <summary>True when what the coroutine waits for has happened.</summary>
		internal bool ready()
		{
			switch (m_wait)
			{
				case null: return true;
				case WaitForSeconds _: return Time.time >= m_wait_until;
				case Coroutine c: return c.m_done;
				// The stub's ready() treats WaitForFixedUpdate, WaitForEndOfFrame and any other
				// yielded value as met whenever it is asked. Unity resumes a WaitForFixedUpdate
				// only after the next physics update.
				default: return true;
			}
		}

		/// <summary>Runs the coroutine until its next yield that has to wait.</summary>
		internal void step()
		{
			m_wait = null;
			m_last_step_frame = Time.frameCount;
			while (!m_done && m_stack.Count > 0)
			{
				IEnumerator top = m_stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					stop();
					return;
				}
				if (m_done) return;
				if (!more)
				{
					m_stack.Pop();
					continue;
				}
				object y = top.Current;
				if (y is CustomYieldInstruction custom)
				{
					if (!custom.keepWaiting) continue;
					m_stack.Push(custom);
					return;
				}
				if (y is IEnumerator nested)
				{
					m_stack.Push(nested);
					continue;
				}
				if (y is WaitForSeconds wfs) m_wait_until = Time.time + wfs.m_seconds;
				if (y is Coroutine c && c.m_done) continue;
				m_wait = y;
				return;
			}
			if (m_stack.Count == 0)
			{
				stop();
				EngineLoop.resume_waiting_on(this);
			}
		}
	}
}
