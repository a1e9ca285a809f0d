// Stand-in for Unity's Input, KeyCode, Touch, TouchPhase and Gyroscope: per-frame input state that the host sets. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		Tab = 9, Return = 13, Escape = 27, Space = 32, E = 101, LeftShift = 304,
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public Touch(int fingerId, Vector2 position, Vector2 deltaPosition, TouchPhase phase)
		{
			this.fingerId = fingerId; this.position = position; this.deltaPosition = deltaPosition; this.phase = phase;
		}
		public int fingerId { get; }
		public Vector2 position { get; }
		public Vector2 deltaPosition { get; }
		public TouchPhase phase { get; }
	}

	public class Gyroscope
	{
		internal Gyroscope() { }
		public bool enabled { get; set; }
		public Quaternion attitude { get; internal set; }
		public Vector3 gravity { get; internal set; }
	}

	// The host's calls (Host.SetKey, ...) are pending until Input.HostFrame makes them this frame's state.
	public static class Input
	{
		// Buttons: keys and mouse buttons (mouse button n is stored as -1 - n).
		static readonly HashSet<int> pendHeld = new HashSet<int>(), pendDown = new HashSet<int>(), pendUp = new HashSet<int>();
		static HashSet<int> held = new HashSet<int>(), down = new HashSet<int>(), up = new HashSet<int>();
		static readonly Dictionary<string, float> pendAxes = new Dictionary<string, float>();
		static Dictionary<string, float> axes = new Dictionary<string, float>();
		static Vector3 pendMouse, mouse;
		static Touch[] pendTouches, frameTouches = new Touch[0];

		public static Vector3 mousePosition { get { return mouse; } }
		public static bool anyKeyDown { get { return down.Count > 0; } }
		public static bool multiTouchEnabled { get; set; } = true;
		public static Gyroscope gyro { get; } = new Gyroscope { attitude = Quaternion.identity };
		public static Touch[] touches { get { return (Touch[])frameTouches.Clone(); } }
		public static int touchCount { get { return frameTouches.Length; } }

		public static float GetAxis(string axisName) { float v; return axes.TryGetValue(axisName, out v) ? v : 0f; }
		public static bool GetKey(KeyCode key) { return held.Contains((int)key); }
		public static bool GetKeyDown(KeyCode key) { return down.Contains((int)key); }
		public static bool GetMouseButton(int button) { return held.Contains(-1 - button); }
		public static bool GetMouseButtonDown(int button) { return down.Contains(-1 - button); }
		public static bool GetMouseButtonUp(int button) { return up.Contains(-1 - button); }

		internal static void HostButton(int id, bool isDown)
		{
			if (isDown && pendHeld.Add(id)) pendDown.Add(id);
			if (!isDown && pendHeld.Remove(id)) pendUp.Add(id);
		}
		internal static void HostMouse(Vector3 p) { pendMouse = p; }
		internal static void HostAxis(string name, float value) { pendAxes[name] = value; }
		internal static void HostTouches(Touch[] t) { pendTouches = (Touch[])(t ?? new Touch[0]).Clone(); }

		// A key pressed and released between two frames is down, held and up in the next frame.
		// Touches set by the host last one frame as given; if not set again, Began/Moved ones become
		// Stationary (no delta) and Ended/Canceled ones go away. Axes and mouse position stay until set again.
		internal static void HostFrame()
		{
			held = new HashSet<int>(pendHeld); held.UnionWith(pendDown);
			down = new HashSet<int>(pendDown); up = new HashSet<int>(pendUp);
			pendDown.Clear(); pendUp.Clear();
			axes = new Dictionary<string, float>(pendAxes);
			mouse = pendMouse;
			if (pendTouches != null) { frameTouches = pendTouches; pendTouches = null; }
			else
			{
				var next = new List<Touch>();
				foreach (Touch t in frameTouches)
					if (t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled)
						next.Add(new Touch(t.fingerId, t.position, default(Vector2), TouchPhase.Stationary));
				frameTouches = next.ToArray();
			}
		}

		internal static void HostClear()
		{
			pendHeld.Clear(); pendDown.Clear(); pendUp.Clear(); held.Clear(); down.Clear(); up.Clear();
			pendAxes.Clear(); axes.Clear();
			pendMouse = mouse = default(Vector3);
			pendTouches = null; frameTouches = new Touch[0];
			multiTouchEnabled = true;
			gyro.enabled = false; gyro.attitude = Quaternion.identity; gyro.gravity = default(Vector3);
			SystemInfo.supportsGyroscope = false;
			Screen.width = 1280; Screen.height = 720; Screen.dpi = 96f; Screen.sleepTimeout = SleepTimeout.SystemSetting;
			Cursor.visible = true;
		}
	}
}
