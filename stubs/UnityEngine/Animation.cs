// Stands in for the Unity engine: Animation, AnimationClip/State/Event/Curve, Animator and its controller
// (RuntimeAnimatorController), played on the engine's clock from data. Clips and controllers carry no art: a clip
// is a length, a wrap mode and events; a controller is parameters, states and the transitions between them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2,
		PingPong = 4,
		ClampForever = 8,
	}

	/// <summary>
	/// A clip as a data asset: a JSON file at a Resources path (its name is the file name) giving "length",
	/// "wrapMode" and "events"; a clip that no data names is blank (length 0, no events).
	/// </summary>
	public class AnimationClip : ScriptableObject
	{
		public float length;
		public WrapMode wrapMode;
		public AnimationEvent[] events = new AnimationEvent[0];
	}

	/// <summary>An event at a time of its clip: calls functionName on the scripts of the object that plays the clip.</summary>
	[Serializable]
	public class AnimationEvent
	{
		public float time;
		public string functionName = "";
		public string stringParameter = "";
		public float floatParameter;
		public int intParameter;

		/// <summary>
		/// Sends the event as Unity does: functionName on every script of the object, with the parameter that the
		/// method takes (string, float, int or the event). A placeholder part without scripts of its own stands for
		/// art whose receiver is missing, so the event goes on to the object above it.
		/// </summary>
		internal void send(GameObject go, string clip_name)
		{
			for (GameObject target = go; target != null && !target.m_engine_destroyed; target = target.transform.parent?.gameObject)
			{
				MonoBehaviour[] scripts = target.GetComponents<MonoBehaviour>();
				bool received = false;
				foreach (MonoBehaviour mb in scripts)
				{
					MethodInfo method = EngineLoop.find_message(mb.GetType(), functionName);
					if (method == null)
					{
						continue;
					}
					ParameterInfo[] p = method.GetParameters();
					Type t = p.Length == 1 ? p[0].ParameterType : null;
					object arg = t == typeof(string) ? stringParameter : t == typeof(float) ? floatParameter : t == typeof(int) ? (object)intParameter : t == typeof(AnimationEvent) ? this : null;
					received |= EngineLoop.send(mb, functionName, arg);
				}
				if (received)
				{
					return;
				}
				if (scripts.Length > 0 || !target.m_placeholder)
				{
					break;
				}
			}
			Debug.LogError("AnimationEvent '" + functionName + "' on animation '" + clip_name + "' on object '" + go.name + "' has no receiver!");
		}

		/// <summary>Sends the events of the clip whose time lies in [from, to); the clip's end is included once reached.</summary>
		internal static void send_between(AnimationEvent[] events, float from, float to, float length, GameObject go, string clip_name)
		{
			foreach (AnimationEvent e in events)
			{
				if (e.time >= from && (e.time < to || (to >= length && e.time <= length && from < length)))
				{
					e.send(go, clip_name);
				}
			}
		}
	}

	/// <summary>An animation or animator that the frame loop advances.</summary>
	interface IAnimationPlayer
	{
		void engine_update();
		void engine_disabled();
	}

	public class AnimationState
	{
		internal AnimationState(AnimationClip clip) { this.clip = clip; }

		internal bool m_playing;
		internal int m_play_count;

		public AnimationClip clip { get; }
		public string name { get { return clip.name; } }
		public float length { get { return clip.length; } }
		public float time { get; set; }
		public float speed { get; set; } = 1f;

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}
	}

	/// <summary>
	/// Legacy animation: its clips (data: "m_clip", the default clip, and "m_clips", each a clip asset's path);
	/// Play runs a clip on the engine's clock and sends its events as its time passes them. A clip that is
	/// played once stops at its end and rewinds; ClampForever holds the end; Loop starts over.
	/// </summary>
	public class Animation : Behaviour, IEnumerable, IAnimationPlayer
	{
		[SerializeField] AnimationClip m_clip;
		[SerializeField] AnimationClip[] m_clips = new AnimationClip[0];
		[NonSerialized] List<AnimationState> m_states;

		public AnimationClip clip
		{
			get { return m_clip; }
			set { m_clip = value; }
		}

		public bool isPlaying { get { return states.Any(s => s.m_playing); } }

		public AnimationState this[string name] { get { return states.FirstOrDefault(s => s.name == name); } }

		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }

		/// <summary>A state for each clip, made when first asked for.</summary>
		List<AnimationState> states
		{
			get
			{
				if (m_states == null)
				{
					m_states = new List<AnimationState>();
				}
				foreach (AnimationClip c in new[] { m_clip }.Concat(m_clips))
				{
					if (c != null && !m_states.Any(s => s.clip == c))
					{
						m_states.Add(new AnimationState(c));
					}
				}
				return m_states;
			}
		}

		public void AddClip(AnimationClip clip, string newName)
		{
			clip.name = newName;
			if (!m_clips.Contains(clip))
			{
				m_clips = m_clips.Concat(new[] { clip }).ToArray();
			}
			if (m_clip == null)
			{
				m_clip = clip;
			}
		}

		public bool Play() { return m_clip != null && Play(m_clip.name); }

		/// <summary>Stops the other clips; a clip that is already playing goes on without rewinding.</summary>
		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null)
			{
				return false;
			}
			foreach (AnimationState other in states)
			{
				if (other != s && other.m_playing)
				{
					other.m_playing = false;
					other.time = 0f;
				}
			}
			if (!s.m_playing)
			{
				s.m_playing = true;
				s.m_play_count++;
				s.time = 0f;
			}
			return true;
		}

		public void CrossFade(string animation) { Play(animation); }
		public void Sample() { }

		public void Stop()
		{
			foreach (AnimationState s in states)
			{
				s.m_playing = false;
				s.time = 0f;
			}
		}

		void IAnimationPlayer.engine_disabled() { }

		void IAnimationPlayer.engine_update()
		{
			if (m_states == null || !isActiveAndEnabled)
			{
				return;
			}
			foreach (AnimationState s in m_states.ToArray())
			{
				if (!s.m_playing)
				{
					continue;
				}
				int play = s.m_play_count;
				float length = s.length;
				float from = s.time;
				float to = from + Time.deltaTime * s.speed;
				bool loop = s.clip.wrapMode == WrapMode.Loop && length > 0f;
				s.time = loop ? to % length : to;
				AnimationEvent.send_between(s.clip.events, from, to, length, gameObject, s.name);
				if (loop && to >= length)
				{
					AnimationEvent.send_between(s.clip.events, 0f, to % length, length, gameObject, s.name);
				}
				if (loop || to < length || !s.m_playing || s.m_play_count != play)
				{
					continue;
				}
				if (s.clip.wrapMode == WrapMode.ClampForever)
				{
					s.time = length;
				}
				else
				{
					s.m_playing = false;
					s.time = 0f;
				}
			}
		}
	}

	[Serializable]
	public struct Keyframe
	{
		public float time;
		public float value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	/// <summary>Keys joined by straight lines; no keys gives 0.</summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					return b.time > a.time ? Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time)) : b.value;
				}
			}
			return keys[keys.Length - 1].value;
		}
	}

	public struct AnimatorStateInfo
	{
		public int shortNameHash { get; internal set; }
		public int fullPathHash { get; internal set; }
		public float normalizedTime { get; internal set; }
	}

	public struct AnimatorClipInfo
	{
		public AnimationClip clip { get; internal set; }
	}

	public enum AnimatorControllerParameterType
	{
		Float = 1,
		Int = 3,
		Bool = 4,
		Trigger = 9,
	}

	[Serializable]
	public class AnimatorControllerParameter
	{
		public string name = "";
		public AnimatorControllerParameterType type = AnimatorControllerParameterType.Trigger;

		public int nameHash { get { return Animator.StringToHash(name); } }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	/// <summary>
	/// An animator controller as a data asset (JSON at a Resources path): its parameters, the state it starts in,
	/// the StateMachineBehaviour classes on every state, and its states. A state's clip is given in the state
	/// (its "length" and "events"; no length and no events: no clip); its transitions are taken in order, the
	/// first whose exit time has come (when it has one) and whose conditions hold; the triggers it used are reset.
	/// </summary>
	public class RuntimeAnimatorController : ScriptableObject
	{
		[SerializeField] internal AnimatorControllerParameter[] m_parameters = new AnimatorControllerParameter[0];
		[SerializeField] internal string m_default_state = "";
		[SerializeField] internal string[] m_behaviours = new string[0];
		[SerializeField] internal State[] m_states = new State[0];

		internal State find(int hash) { return m_states.FirstOrDefault(s => Animator.StringToHash(s.name) == hash); }

		internal enum ConditionMode
		{
			If = 1,
			IfNot = 2,
			Greater = 3,
			Less = 4,
			Equals = 6,
			NotEqual = 7,
		}

		[Serializable]
		internal class State
		{
			public string name = "";
			public float length;
			public float speed = 1f;
			public AnimationEvent[] events = new AnimationEvent[0];
			public string[] behaviours = new string[0];
			public Transition[] transitions = new Transition[0];
			[NonSerialized] AnimationClip m_clip;

			internal AnimationClip clip
			{
				get
				{
					if (m_clip == null && (length > 0f || events.Length > 0))
					{
						m_clip = new AnimationClip { name = name, length = length, events = events };
					}
					return m_clip;
				}
			}
		}

		[Serializable]
		internal class Transition
		{
			public string destination = "";
			public bool hasExitTime;
			public float exitTime = 1f;
			public Condition[] conditions = new Condition[0];
		}

		[Serializable]
		internal class Condition
		{
			public ConditionMode mode = ConditionMode.If;
			public string parameter = "";
			public float threshold;
		}
	}

	/// <summary>
	/// Plays its controller (data: "m_controller", a controller asset's path) on the engine's clock: enters the
	/// default state on the first frame that it is active (again after being disabled, which resets its parameters),
	/// advances the state's clip, sends the clip's events, calls the state's behaviours and takes transitions.
	/// With no controller it keeps nothing and plays nothing.
	/// </summary>
	public class Animator : Behaviour, IAnimationPlayer
	{
		[SerializeField] RuntimeAnimatorController m_controller;
		[NonSerialized] readonly Dictionary<int, float> m_values = new Dictionary<int, float>();
		[NonSerialized] readonly Dictionary<string, StateMachineBehaviour> m_behaviours = new Dictionary<string, StateMachineBehaviour>();
		[NonSerialized] RuntimeAnimatorController.State m_state;
		[NonSerialized] float m_time;
		[NonSerialized] bool m_reset_pending = true;

		public float speed { get; set; } = 1f;

		internal RuntimeAnimatorController controller
		{
			get { return m_controller; }
			set { m_controller = value; }
		}

		public AnimatorControllerParameter[] parameters
		{
			get { return m_controller == null ? new AnimatorControllerParameter[0] : m_controller.m_parameters.ToArray(); }
		}

		/// <summary>This animator's own instance of the controller's behaviour of that type; null when it has none.</summary>
		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			if (m_controller == null)
			{
				return null;
			}
			foreach (string name in m_controller.m_behaviours.Concat(m_controller.m_states.SelectMany(s => s.behaviours)))
			{
				if (behaviour(name) is T found)
				{
					return found;
				}
			}
			return null;
		}

		StateMachineBehaviour behaviour(string name)
		{
			if (!m_behaviours.TryGetValue(name, out StateMachineBehaviour b))
			{
				Type type = Resources.find_type(name);
				b = type != null && typeof(StateMachineBehaviour).IsAssignableFrom(type) ? (StateMachineBehaviour)ScriptableObject.CreateInstance(type) : null;
				m_behaviours[name] = b;
			}
			return b;
		}

		IEnumerable<StateMachineBehaviour> behaviours_of(RuntimeAnimatorController.State state)
		{
			return m_controller.m_behaviours.Concat(state.behaviours).Select(behaviour).Where(b => b != null).ToArray();
		}

		public bool HasState(int layerIndex, int stateID) { return m_controller != null && m_controller.find(stateID) != null; }

		public static int StringToHash(string name)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char c in name) hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		/// <summary>Enters the state (again, when a time is given); with no time a state that is already playing goes on.</summary>
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			RuntimeAnimatorController.State state = m_controller?.find(stateNameHash);
			if (state == null || !isActiveAndEnabled)
			{
				return;
			}
			if (m_reset_pending)
			{
				reset(false);
			}
			if (float.IsNegativeInfinity(normalizedTime))
			{
				if (state == m_state)
				{
					return;
				}
				normalizedTime = 0f;
			}
			enter(state, normalizedTime);
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

		float value(int id) { return m_values.TryGetValue(id, out float v) ? v : 0f; }

		void set(int id, float v)
		{
			if (m_controller != null && m_controller.m_parameters.Any(p => p.nameHash == id))
			{
				m_values[id] = v;
			}
		}

		public bool GetBool(int id) { return value(id) != 0f; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public void SetBool(int id, bool value) { set(id, value ? 1f : 0f); }
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetInteger(int id, int value) { set(id, value); }
		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetTrigger(int id) { set(id, 1f); }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			if (m_state == null)
			{
				return new AnimatorStateInfo();
			}
			int hash = StringToHash(m_state.name);
			float length = m_state.clip != null ? m_state.clip.length : 0f;
			float normalized = length > 0f ? m_time / length : (m_time > 0f ? 1f : 0f);
			return new AnimatorStateInfo { shortNameHash = hash, fullPathHash = hash, normalizedTime = normalized };
		}

		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
		{
			return m_state == null || m_state.clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = m_state.clip } };
		}

		/// <summary>Starts over: into the default state, unless a state is about to be played.</summary>
		void reset(bool enter_default)
		{
			m_reset_pending = false;
			m_state = null;
			RuntimeAnimatorController.State state = m_controller.m_states.FirstOrDefault(s => s.name == m_controller.m_default_state) ?? m_controller.m_states.FirstOrDefault();
			if (enter_default && state != null)
			{
				enter(state, 0f);
			}
		}

		void enter(RuntimeAnimatorController.State state, float normalized_time)
		{
			if (m_state != null)
			{
				AnimatorStateInfo old = GetCurrentAnimatorStateInfo(0);
				foreach (StateMachineBehaviour b in behaviours_of(m_state))
				{
					b.OnStateExit(this, old, 0);
				}
			}
			m_state = state;
			m_time = normalized_time * state.length;
			AnimatorStateInfo info = GetCurrentAnimatorStateInfo(0);
			foreach (StateMachineBehaviour b in behaviours_of(state))
			{
				b.OnStateEnter(this, info, 0);
			}
		}

		bool holds(RuntimeAnimatorController.Condition c)
		{
			float v = value(StringToHash(c.parameter));
			switch (c.mode)
			{
				case RuntimeAnimatorController.ConditionMode.If: return v != 0f;
				case RuntimeAnimatorController.ConditionMode.IfNot: return v == 0f;
				case RuntimeAnimatorController.ConditionMode.Greater: return v > c.threshold;
				case RuntimeAnimatorController.ConditionMode.Less: return v < c.threshold;
				case RuntimeAnimatorController.ConditionMode.Equals: return v == c.threshold;
				default: return v != c.threshold;
			}
		}

		/// <summary>Disabled, it forgets its state and its parameters go back to their defaults, as Unity's does.</summary>
		void IAnimationPlayer.engine_disabled()
		{
			m_reset_pending = true;
			m_values.Clear();
		}

		void IAnimationPlayer.engine_update()
		{
			if (m_controller == null || !isActiveAndEnabled)
			{
				return;
			}
			if (m_reset_pending)
			{
				reset(true);
				return;
			}
			RuntimeAnimatorController.State state = m_state;
			if (state == null)
			{
				return;
			}
			float from = m_time;
			m_time += Time.deltaTime * speed * state.speed;
			AnimationEvent.send_between(state.events, from, m_time, state.length, gameObject, state.name);
			if (m_state != state)
			{
				return;
			}
			AnimatorStateInfo info = GetCurrentAnimatorStateInfo(0);
			foreach (StateMachineBehaviour b in behaviours_of(state))
			{
				b.OnStateUpdate(this, info, 0);
			}
			if (m_state != state)
			{
				return;
			}
			foreach (RuntimeAnimatorController.Transition t in state.transitions)
			{
				if ((t.hasExitTime && GetCurrentAnimatorStateInfo(0).normalizedTime < t.exitTime) || (!t.hasExitTime && t.conditions.Length == 0) || !t.conditions.All(holds))
				{
					continue;
				}
				foreach (RuntimeAnimatorController.Condition c in t.conditions)
				{
					if (m_controller.m_parameters.Any(p => p.name == c.parameter && p.type == AnimatorControllerParameterType.Trigger))
					{
						m_values[StringToHash(c.parameter)] = 0f;
					}
				}
				RuntimeAnimatorController.State next = m_controller.m_states.FirstOrDefault(s => s.name == t.destination);
				if (next != null)
				{
					enter(next, 0f);
				}
				return;
			}
		}

		/// <summary>
		/// The controller for a blank Animator that the stand-in gives a placeholder (where its missing art would carry
		/// one): Animators/&lt;class&gt;.json, named after a script of the nearest scripted placeholder object at or
		/// above it, when that data exists.
		/// </summary>
		internal static RuntimeAnimatorController placeholder_controller(GameObject go)
		{
			if (Resources.DataRoot == null)
			{
				return null;
			}
			for (Transform t = go.transform; !ReferenceEquals(t, null) && t.gameObject.m_placeholder; t = t.parent)
			{
				MonoBehaviour[] scripts = t.gameObject.GetComponents<MonoBehaviour>();
				foreach (MonoBehaviour mb in scripts)
				{
					string path = "Animators/" + mb.GetType().Name;
					if (File.Exists(Path.Combine(Resources.DataRoot, path + ".json")))
					{
						return Resources.Load<RuntimeAnimatorController>(path);
					}
				}
				if (scripts.Length > 0)
				{
					break;
				}
			}
			return null;
		}
	}
}
