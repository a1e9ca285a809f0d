// Stand-in for Unity's host side (not Unity API; src/ never calls it): run one frame, or destroy everything. Not Unity's code.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static partial class Host
	{
		internal static int frameCount;

		// One frame: time, input, Start, Update, coroutines, built-ins, LateUpdate, OnGUI, then the deferred destroys.
		public static void Frame(float deltaTime = 1f / 30f)
		{
			frameCount++;
			Time.deltaTime = deltaTime;
			Time.time += deltaTime;
			Input.HostFrame();
			foreach (MonoBehaviour b in Behaviours())
				if (!b.started && b.Running) { b.started = true; b.Message("Start"); }
			Send("Update");
			Coroutine.ResumeAll();
			foreach (Component c in Components()) if (c.Running) c.EngineFrame();
			Send("LateUpdate");
			GUI.HostBeginPass();
			Send("OnGUI");
			GUI.HostEndPass();
			Object.DestroyPending();
		}

		// Destroys every GameObject at once (OnDisable, OnDestroy) and resets time, input, application and GUI state.
		public static void Clear()
		{
			foreach (GameObject g in GameObject.All.ToArray())
				if (g.transform.parent is null) g.DestroyNow();
			GameObject.All.Clear();
			Object.pending.Clear();
			Coroutine.Running.Clear();
			Time.time = 0f;
			Time.deltaTime = 0f;
			frameCount = 0;
			Input.HostClear();
			Application.HostClear();
			GUI.HostClear();
		}

		static List<Component> Components() { return GameObject.All.ToArray().SelectMany(g => g.components.ToArray()).ToList(); }
		static IEnumerable<MonoBehaviour> Behaviours() { return Components().OfType<MonoBehaviour>(); }

		static void Send(string message)
		{
			foreach (MonoBehaviour b in Behaviours()) if (b.started && b.Running) b.Message(message);
		}
	}
}
