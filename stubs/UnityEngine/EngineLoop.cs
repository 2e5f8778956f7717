// Stands in for the Unity engine: the player loop (frames, messages, coroutines, destroy queue) and Time.
// EngineLoop is the stand-in's own API for the start; it is not a Unity type.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		/// <summary>
		/// Unity gives real elapsed seconds here, but this stub returns the simulated clock, so the
		/// value stands still between frames and grows by FrameDelta per frame rather than by wall
		/// time.
		/// </summary>
		public static float realtimeSinceStartup { get { return unscaledTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	public static class EngineLoop
	{
		/// <summary>Seconds each frame advances the clock.</summary>
		public static float FrameDelta { get; set; } = 1f / 30f;

		/// <summary>Set once Application.Quit has run.</summary>
		public static bool QuitRequested { get; internal set; }

		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<MonoBehaviour> s_start_pending = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> s_destroy_queue = new List<KeyValuePair<Object, float>>();
		static readonly List<MonoBehaviour> s_batch = new List<MonoBehaviour>();
		static readonly List<IAnimationPlayer> s_animation_players = new List<IAnimationPlayer>();
		static int s_batch_depth;
		static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
		static readonly EngineSynchronizationContext s_context = new EngineSynchronizationContext();
		internal static Thread s_main_thread;

		/// <summary>
		/// No FixedUpdate message is ever sent by this loop and fixedDeltaTime is only stored,
		/// whereas Unity runs FixedUpdate at fixed steps within its frames.
		/// </summary>
		public static void RunFrame()
		{
			install_context();
			SceneManagement.SceneManager.load_pending();

			Time.frameCount++;
			// Each frame moves the clocks by exactly FrameDelta however long it really took,
			// whereas Unity measures the real time between frames; at the default of 1/30, thirty
			// frames add about one second whatever their real duration.
			Time.unscaledDeltaTime = FrameDelta;
			Time.unscaledTime += FrameDelta;
			Time.deltaTime = FrameDelta * Time.timeScale;
			Time.time += Time.deltaTime;

			s_context.run_posted();

			foreach (MonoBehaviour mb in s_start_pending.ToArray())
			{
				if (mb.m_engine_destroyed) { s_start_pending.Remove(mb); continue; }
				if (!mb.isActiveAndEnabled) continue;
				s_start_pending.Remove(mb);
				mb.m_engine_started = true;
				invoke(mb, "Start", null);
			}
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.m_engine_started && mb.isActiveAndEnabled) invoke(mb, "Update", null);
			}
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (!c.m_done && !c.WaitsForEndOfFrame && c.m_last_step_frame != Time.frameCount && c.ready()) c.step();
			}
			// Animations and animators advance after Update and the coroutines, sending their events, as Unity's do.
			s_animation_players.RemoveAll(p => ((Object)p).m_engine_destroyed);
			foreach (IAnimationPlayer p in s_animation_players.ToArray()) p.engine_update();
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.m_engine_started && mb.isActiveAndEnabled) invoke(mb, "LateUpdate", null);
			}
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (!c.m_done && c.WaitsForEndOfFrame) c.step();
			}
			s_coroutines.RemoveAll(c => c.m_done);

			foreach (var entry in s_destroy_queue.ToArray())
			{
				if (entry.Value > Time.time) continue;
				s_destroy_queue.Remove(entry);
				entry.Key.destroy_now();
			}
		}

		/// <summary>Runs frames until the clock has advanced by the given seconds.</summary>
		public static void RunFor(float seconds)
		{
			RunUntil(() => false, seconds);
		}

		/// <summary>Runs frames until the condition holds (checked before each frame) or maxSeconds pass; returns the condition.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds)
		{
			install_context();
			Stopwatch watch = Stopwatch.StartNew();
			float end = Time.unscaledTime + maxSeconds;
			float start = Time.unscaledTime;
			while (!condition())
			{
				if (Time.unscaledTime >= end - FrameDelta * 0.5f) return condition();
				double ahead = (Time.unscaledTime - start) - watch.Elapsed.TotalSeconds;
				if (ahead > 0) Thread.Sleep(TimeSpan.FromSeconds(ahead));
				RunFrame();
			}
			return true;
		}

		/// <summary>Sends OnApplicationPause(paused) to every active behaviour, as the player does when the app is sent to the background.</summary>
		public static void SetApplicationPaused(bool paused)
		{
			broadcast("OnApplicationPause", paused);
		}

		internal static void broadcast(string message, object arg)
		{
			foreach (MonoBehaviour mb in s_behaviours.ToArray())
			{
				if (mb.isActiveAndEnabled) send(mb, message, arg);
			}
		}

		static void install_context()
		{
			if (SynchronizationContext.Current != s_context) SynchronizationContext.SetSynchronizationContext(s_context);
			s_main_thread = Thread.CurrentThread;
		}

		internal static void post(Action action) { s_context.Post(_ => action(), null); }

		internal static bool on_main_thread { get { return s_main_thread == null || s_main_thread == Thread.CurrentThread; } }

		// -- lifecycle --
		internal static void begin_batch() { s_batch_depth++; }

		internal static void end_batch()
		{
			if (--s_batch_depth > 0) return;
			MonoBehaviour[] added = s_batch.ToArray();
			s_batch.Clear();
			foreach (MonoBehaviour mb in added)
			{
				if (!mb.m_engine_destroyed && mb.gameObject.activeInHierarchy) activate(mb);
			}
		}

		internal static void on_component_added(Component c)
		{
			if (c is IAnimationPlayer player && !c.gameObject.m_is_asset) s_animation_players.Add(player);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb == null || c.gameObject.m_is_asset) return;
			if (s_batch_depth > 0) s_batch.Add(mb);
			else if (c.gameObject.activeInHierarchy) activate(mb);
		}

		static void activate(MonoBehaviour mb)
		{
			if (!mb.m_engine_awoken)
			{
				mb.m_engine_awoken = true;
				s_behaviours.Add(mb);
				s_start_pending.Add(mb);
				invoke(mb, "Awake", null);
			}
			if (mb.enabled && !mb.m_engine_enable_called && !mb.m_engine_destroyed && mb.gameObject.activeInHierarchy)
			{
				mb.m_engine_enable_called = true;
				invoke(mb, "OnEnable", null);
			}
		}

		static void deactivate(MonoBehaviour mb)
		{
			if (mb.m_engine_enable_called)
			{
				mb.m_engine_enable_called = false;
				invoke(mb, "OnDisable", null);
			}
			mb.StopAllCoroutines();
		}

		internal static void on_active_changed(GameObject go, bool active)
		{
			if (go.m_is_asset) return;
			foreach (Component c in go.m_components.ToArray())
			{
				if (c is IAnimationPlayer player && !active) player.engine_disabled();
				if (c is MonoBehaviour mb && !mb.m_engine_destroyed && go.activeInHierarchy == active)
				{
					if (active) { if (s_batch_depth > 0) s_batch.Add(mb); else activate(mb); }
					else deactivate(mb);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
			{
				if (child.gameObject.activeSelf) on_active_changed(child.gameObject, active);
			}
		}

		internal static void on_enabled_changed(MonoBehaviour mb)
		{
			if (!mb.m_engine_awoken || !mb.gameObject.activeInHierarchy) return;
			if (mb.enabled) activate(mb);
			else if (mb.m_engine_enable_called)
			{
				mb.m_engine_enable_called = false;
				invoke(mb, "OnDisable", null);
			}
		}

		internal static void on_destroy(MonoBehaviour mb)
		{
			deactivate(mb);
			if (mb.m_engine_awoken) invoke(mb, "OnDestroy", null);
			s_behaviours.Remove(mb);
			s_start_pending.Remove(mb);
		}

		internal static void queue_destroy(Object obj, float at) { s_destroy_queue.Add(new KeyValuePair<Object, float>(obj, at)); }

		internal static IEnumerable<MonoBehaviour> behaviours { get { return s_behaviours.ToArray(); } }

		// -- messages --
		internal static MethodInfo find_message(Type type, string name)
		{
			lock (s_messages)
			{
				if (s_messages.TryGetValue((type, name), out MethodInfo found)) return found;
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
				{
					found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition);
					if (found != null) break;
				}
				s_messages[(type, name)] = found;
				return found;
			}
		}

		/// <summary>Calls the message on the behaviour if it has one; true when it did.</summary>
		internal static bool send(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo method = find_message(mb.GetType(), name);
			if (method == null) return false;
			object[] args = method.GetParameters().Length == 1 ? new[] { arg } : null;
			object result;
			try
			{
				result = method.Invoke(mb, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return true;
			}
			if (result is IEnumerator routine && !mb.m_engine_destroyed && mb.gameObject.activeInHierarchy) start_coroutine(mb, routine);
			return true;
		}

		static void invoke(MonoBehaviour mb, string name, object arg) { send(mb, name, arg); }

		/// <summary>Calls a parameterless message on a loaded asset (a ScriptableObject's Awake/OnEnable).</summary>
		internal static void send_to_asset(Object asset, string name)
		{
			MethodInfo method = find_message(asset.GetType(), name);
			if (method == null || method.GetParameters().Length != 0) return;
			try
			{
				method.Invoke(asset, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		// -- coroutines --
		/// <summary>A coroutine that yielded another resumes as soon as that one ends.</summary>
		internal static void resume_waiting_on(Coroutine finished)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (!c.m_done && c.waits_for(finished)) c.step();
			}
		}

		internal static Coroutine start_coroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (mb.m_engine_destroyed || mb.gameObject == null || !mb.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(mb, routine);
			mb.m_engine_coroutines.Add(c);
			s_coroutines.Add(c);
			c.step();
			return c;
		}
	}

	/// <summary>Posted callbacks run on the loop's thread during the next frame.</summary>
	sealed class EngineSynchronizationContext : SynchronizationContext
	{
		readonly ConcurrentQueue<(SendOrPostCallback, object)> m_queue = new ConcurrentQueue<(SendOrPostCallback, object)>();

		public override void Post(SendOrPostCallback d, object state) { m_queue.Enqueue((d, state)); }

		public override void Send(SendOrPostCallback d, object state)
		{
			if (EngineLoop.on_main_thread) { d(state); return; }
			using (ManualResetEventSlim done = new ManualResetEventSlim())
			{
				Post(s => { try { d(s); } finally { done.Set(); } }, state);
				done.Wait();
			}
		}

		public override SynchronizationContext CreateCopy() { return this; }

		internal void run_posted()
		{
			int count = m_queue.Count;
			for (int i = 0; i < count && m_queue.TryDequeue(out var item); i++)
			{
				try
				{
					item.Item1(item.Item2);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}
	}
}
