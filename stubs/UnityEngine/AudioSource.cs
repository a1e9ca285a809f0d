// Stand-in for Unity's AudioSource and ParticleSystem: they play for a length of time and then stop. Not Unity's code.
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		[SerializeField] AudioClip m_Clip;
		[SerializeField] bool m_Loop;
		[SerializeField] bool m_BypassEffects;
		bool playing;
		float time;

		public AudioClip clip { get { return m_Clip; } set { m_Clip = value; } }
		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool bypassEffects { get { return m_BypassEffects; } set { m_BypassEffects = value; } }

		bool Live { get { return enabled && gameObject.activeInHierarchy; } }

		// A disabled or inactive source stops, as in Unity.
		public bool isPlaying { get { if (playing && !Live) playing = false; return playing; } }

		public void Play()
		{
			if (!Live) { Debug.LogWarning("Can not play a disabled audio source"); return; }
			time = 0f;
			playing = m_Clip != null;
		}

		public void Stop() { playing = false; time = 0f; }

		internal override void EngineFrame()
		{
			if (!playing) return;
			if (m_Clip == null) { Stop(); return; }
			// This uses scaled game time, so a Time.timeScale of 0 pauses it; Unity audio keeps
			// playing then.
			time += Time.deltaTime;
			float len = m_Clip.length;
			if (time < len) return;
			if (!m_Loop) Stop();
			else time = len > 0f ? time % len : 0f;
		}
	}

	public class ParticleSystem : Component
	{
		// Host surface / scene state: how long one Play runs (Unity's default is 5 seconds).
		public float duration = 5f;
		[SerializeField] bool m_EnableEmission = true;
		bool playing;
		float time;

		public bool enableEmission { get { return m_EnableEmission; } set { m_EnableEmission = value; } }
		public bool isPlaying { get { return playing; } }
		public void Play() { if (!playing) { playing = true; time = 0f; } }

		internal override void EngineFrame()
		{
			if (!playing) return;
			time += Time.deltaTime;
			// This always stops after one duration; a new Unity particle system loops by default.
			if (time >= duration) { playing = false; time = 0f; }
		}
	}
}
