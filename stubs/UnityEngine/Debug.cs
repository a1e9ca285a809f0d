// Stand-in for Unity's Debug: Log and LogWarning to standard output, LogError to standard error. Not Unity's code.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) { Console.Out.WriteLine(Text(message)); }
		public static void LogWarning(object message) { Console.Out.WriteLine(Text(message)); }
		public static void LogError(object message) { Console.Error.WriteLine(Text(message)); }

		static string Text(object message) { return message == null ? "Null" : message.ToString(); }
	}
}
