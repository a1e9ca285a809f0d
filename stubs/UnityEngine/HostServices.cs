// Stand-in host surface for the services (input, screen, gyroscope, PlayerPrefs file, Application records). Not Unity's code; src/ does not call these.
namespace UnityEngine
{
	public static partial class Host
	{
		// Input for the next frame (made current by Input.HostFrame at the start of Host.Frame).
		public static void SetKey(KeyCode key, bool down) { Input.HostButton((int)key, down); }
		public static void SetMouseButton(int button, bool down) { Input.HostButton(-1 - button, down); }
		public static void SetMousePosition(Vector3 p) { Input.HostMouse(p); }
		public static void SetAxis(string name, float value) { Input.HostAxis(name, value); }
		public static void SetTouches(params Touch[] touches) { Input.HostTouches(touches); }

		// Takes effect at once.
		public static void SetGyro(bool supported, Quaternion attitude, Vector3 gravity)
		{
			SystemInfo.supportsGyroscope = supported;
			Input.gyro.attitude = attitude;
			Input.gyro.gravity = gravity;
		}

		public static void SetScreen(int w, int h, float dpi = 96f) { Screen.width = w; Screen.height = h; Screen.dpi = dpi; }

		// The PlayerPrefs file (default ~/.config/unity-standin/playerprefs); setting it reloads from the new file.
		public static string PlayerPrefsPath { get { return PlayerPrefs.FilePath; } set { PlayerPrefs.FilePath = value; } }

		public static string LastURL { get { return Application.LastURL; } }
		public static bool QuitRequested { get { return Application.QuitRequested; } }
		public static string LoadedLevel { get { return Application.LoadedLevel; } }
	}
}
