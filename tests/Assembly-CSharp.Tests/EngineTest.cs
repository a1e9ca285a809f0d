using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's state is global: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a cleared engine and its own PlayerPrefs file.
public abstract class EngineTest : IDisposable
{
	/// <summary>
	/// A separate PlayerPrefs file per test keeps stored servers and sites from leaking between
	/// tests.
	/// </summary>
	readonly string Prefs = Path.GetTempFileName();

	protected EngineTest()
	{
		Host.Clear();
		Host.PlayerPrefsPath = Prefs;
	}

	public virtual void Dispose()
	{
		Host.Clear();
		Host.PlayerPrefsPath = Prefs; // drops unsaved values, so nothing writes the file again at exit
		File.Delete(Prefs);
	}

	/// <summary>
	/// Frames default to 1/30 s, so 30 frames make one second of game time.
	/// </summary>
	protected static void Frames(int n, float deltaTime = 1f / 30f)
	{
		for (int i = 0; i < n; i++)
			Host.Frame(deltaTime);
	}

	// Runs frames until the condition holds; network replies arrive in the background.
	protected static void RunUntil(Func<bool> done, double seconds = 10)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		// The deadline is in real time, not frames, because replies come from other threads; the
		// short sleep gives them time to arrive.
		while (!done())
		{
			if (DateTime.UtcNow > end)
				throw new TimeoutException("condition not reached in " + seconds + " s");
			Host.Frame();
			System.Threading.Thread.Sleep(2);
		}
	}

	// What the scripts log as errors (and the engine logs of their exceptions) while act runs.
	protected static string ErrorsOf(Action act)
	{
		TextWriter Old = Console.Error;
		StringWriter Log = new StringWriter();
		Console.SetError(Log);
		try { act(); } finally { Console.SetError(Old); }
		return Log.ToString();
	}

	protected static GameObject Make(string name, GameObject parent = null)
	{
		GameObject G = new GameObject(name);
		if (parent != null)
			G.transform.SetParent(parent.transform, false);
		return G;
	}

	protected static T Add<T>(string name, GameObject parent = null) where T : Component
	{
		return Make(name, parent).AddComponent<T>();
	}
}
