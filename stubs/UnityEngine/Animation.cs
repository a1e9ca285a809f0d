// Stand-in for Unity's legacy Animation, AnimationState, AnimationClip and Animator: clips play by time, Animator keeps parameters. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		// Settable here (Unity reads it from the clip's keys): the scene says how long the clip runs.
		public float length { get; set; }
	}

	public class AnimationState
	{
		internal AnimationClip clip;
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public bool enabled { get; set; }
		public float length { get { return clip != null ? clip.length : 0f; } }
		public float normalizedTime { get { return length > 0f ? time / length : 0f; } set { time = value * length; } }
		public float normalizedSpeed { get { return length > 0f ? speed / length : 0f; } set { speed = value * length; } }
	}

	public class Animation : Behaviour
	{
		// The clips the scene added, by name (serialized so Instantiate copies them); states are made on demand.
		[SerializeField] List<AnimationClip> m_Clips = new List<AnimationClip>();
		[SerializeField] List<string> m_Names = new List<string>();
		Dictionary<string, AnimationState> states;

		public void AddClip(AnimationClip clip, string newName)
		{
			int i = m_Names.IndexOf(newName);
			if (i >= 0) { m_Clips[i] = clip; if (states != null) states.Remove(newName); }
			else { m_Clips.Add(clip); m_Names.Add(newName); }
		}

		Dictionary<string, AnimationState> States()
		{
			if (states == null) states = new Dictionary<string, AnimationState>();
			for (int i = 0; i < m_Names.Count; i++)
				if (!states.ContainsKey(m_Names[i])) states[m_Names[i]] = new AnimationState { clip = m_Clips[i] };
			return states;
		}

		// Unknown name: null, as in Unity.
		public AnimationState this[string name]
		{
			get { AnimationState s; return name != null && States().TryGetValue(name, out s) ? s : null; }
		}

		public bool isPlaying { get { foreach (AnimationState s in States().Values) if (s.enabled) return true; return false; } }

		// Plays the named state and stops the others; a state already playing is not rewound, a stopped one starts at its time.
		public bool Play(string animation)
		{
			AnimationState st = this[animation];
			if (st == null) { Debug.LogWarning("The animation state " + animation + " could not be played because it couldn't be found!"); return false; }
			foreach (AnimationState s in States().Values) if (s != st && s.enabled) { s.enabled = false; s.time = 0f; }
			st.enabled = true;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in States().Values) { s.enabled = false; s.time = 0f; }
		}

		internal override void EngineFrame()
		{
			foreach (AnimationState s in States().Values)
			{
				if (!s.enabled) continue;
				s.time += s.speed * Time.deltaTime;
				if ((s.speed > 0f && s.time >= s.length) || (s.speed < 0f && s.time <= 0f)) { s.enabled = false; s.time = 0f; }
			}
		}
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();

		public void SetBool(string name, bool value) { parameters[name] = value; }
		// No state machine runs here, so a trigger stays set; GetBool reads it.
		public void SetTrigger(string name) { parameters[name] = true; }
		public bool GetBool(string name) { bool v; return parameters.TryGetValue(name, out v) && v; }
	}
}
