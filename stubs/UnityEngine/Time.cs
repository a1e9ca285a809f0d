// Stand-in for Unity's Time: seconds since the start and the last frame's step, set by Host.Frame. Not Unity's code.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; internal set; }
		public static float deltaTime { get; internal set; }
	}
}
