// Stands in for the Unity engine: Animation, AnimationClip/State/Event/Curve and Animator (plain values, no playback).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public class AnimationEvent
	{
		public float time { get; set; }
		public string stringParameter { get; set; }
		public string functionName { get; set; }
	}

	public class AnimationState
	{
		internal AnimationState(AnimationClip clip) { this.clip = clip; }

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

	/// <summary>Keeps its clips; Play starts a clip, which counts as playing until its length has passed.</summary>
	public class Animation : Behaviour, IEnumerable
	{
		readonly List<AnimationState> m_states = new List<AnimationState>();
		AnimationClip m_clip;
		float m_play_end = -1f;

		public AnimationClip clip
		{
			get { return m_clip; }
			set { m_clip = value; if (value != null) state_of(value); }
		}

		public bool isPlaying { get { return m_play_end >= 0f && Time.time < m_play_end; } }

		public AnimationState this[string name] { get { return m_states.FirstOrDefault(s => s.name == name); } }

		public IEnumerator GetEnumerator() { return m_states.ToArray().GetEnumerator(); }

		public void AddClip(AnimationClip clip, string newName)
		{
			clip.name = newName;
			state_of(clip);
			if (m_clip == null) m_clip = clip;
		}

		AnimationState state_of(AnimationClip c)
		{
			AnimationState s = m_states.FirstOrDefault(x => x.clip == c);
			if (s == null) m_states.Add(s = new AnimationState(c));
			return s;
		}

		public bool Play() { return m_clip != null && Play(m_clip.name); }

		public bool Play(string animation)
		{
			AnimationState s = this[animation];
			if (s == null) return false;
			s.time = 0f;
			m_play_end = Time.time + s.length;
			return true;
		}

		public void CrossFade(string animation) { Play(animation); }
		public void Sample() { }
		public void Stop() { m_play_end = -1f; }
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

	public class AnimatorControllerParameter
	{
		public int nameHash { get; internal set; }
	}

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	/// <summary>
	/// Keeps its parameters and the state last played; no controller graph runs. Its controller holds one
	/// behaviour of each type asked for, and Play tells them that the state was left and entered.
	/// A controller with no art, as its stand-in data (data files may set it) describes it: the entry state
	/// (entered on the frame after its behaviours are first asked for), whose blank clip plays through by the
	/// next frame, back to the default state; and bool parameters that hold their state while true.
	/// </summary>
	public class Animator : Behaviour
	{
		readonly Dictionary<int, object> m_parameters = new Dictionary<int, object>();
		[NonSerialized] readonly List<StateMachineBehaviour> m_behaviours = new List<StateMachineBehaviour>();
		AnimatorStateInfo m_state;
		[SerializeField] string m_entry_state = "";
		[SerializeField] string m_default_state = "";
		[SerializeField] string[] m_bool_parameters = new string[0];
		[SerializeField] string[] m_bool_states = new string[0];
		bool m_started;

		public float speed { get; set; } = 1f;

		public AnimatorControllerParameter[] parameters
		{
			get { return m_parameters.Keys.Union(m_bool_parameters.Select(StringToHash)).Select(k => new AnimatorControllerParameter { nameHash = k }).ToArray(); }
		}

		public T GetBehaviour<T>() where T : StateMachineBehaviour
		{
			if (!m_started && !string.IsNullOrEmpty(m_entry_state))
			{
				m_started = true;
				EngineLoop.post(() =>
				{
					int entry = StringToHash(m_entry_state);
					Play(entry);
					EngineLoop.post(() => { if (m_state.shortNameHash == entry) Play(m_default_state); });
				});
			}
			T found = m_behaviours.OfType<T>().FirstOrDefault();
			if (found == null)
			{
				found = ScriptableObject.CreateInstance<T>();
				m_behaviours.Add(found);
			}
			return found;
		}

		public bool HasState(int layerIndex, int stateID) { return false; }

		public static int StringToHash(string name)
		{
			unchecked
			{
				int hash = (int)2166136261;
				foreach (char c in name) hash = (hash ^ c) * 16777619;
				return hash;
			}
		}

		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			if (float.IsNegativeInfinity(normalizedTime)) normalizedTime = 0f;
			AnimatorStateInfo old = m_state;
			m_state = new AnimatorStateInfo { shortNameHash = stateNameHash, fullPathHash = stateNameHash, normalizedTime = normalizedTime };
			foreach (StateMachineBehaviour b in m_behaviours.ToArray())
			{
				if (old.shortNameHash != 0) b.OnStateExit(this, old, layer);
				b.OnStateEnter(this, m_state, layer);
			}
		}

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

		public bool GetBool(int id) { return m_parameters.TryGetValue(id, out object v) && v is bool b && b; }
		public bool GetBool(string name) { return GetBool(StringToHash(name)); }
		public void SetBool(int id, bool value)
		{
			m_parameters[id] = value;
			int i = Array.FindIndex(m_bool_parameters, x => StringToHash(x) == id);
			if (i < 0 || i >= m_bool_states.Length) return;
			int state = StringToHash(m_bool_states[i]);
			if (value && m_state.shortNameHash != state) Play(state);
			else if (!value && m_state.shortNameHash == state) Play(m_default_state);
		}
		public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
		public void SetInteger(int id, int value) { m_parameters[id] = value; }
		public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
		public void SetTrigger(int id) { m_parameters[id] = true; }
		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void ResetTrigger(int id) { m_parameters[id] = false; }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return m_state; }
		public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
	}
}
