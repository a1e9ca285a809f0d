// Stand-in for Unity's Application: OpenURL prints and remembers the URL, Quit and LoadLevel are recorded for the host. Not Unity's code.
using System;

namespace UnityEngine
{
	public static class Application
	{
		internal static string LastURL;
		internal static bool QuitRequested;
		internal static string LoadedLevel;

		public static void OpenURL(string url) { LastURL = url; Console.WriteLine("Application.OpenURL: " + url); }

		public static void Quit() { QuitRequested = true; }

		public static void LoadLevel(string name) { LoadedLevel = name; }

		internal static void HostClear() { LastURL = null; QuitRequested = false; LoadedLevel = null; }
	}
}
