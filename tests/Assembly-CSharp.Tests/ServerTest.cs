using System;
using System.Collections;
using System.IO;
using System.Reflection;
using ArdiServerReplacement;
using UnityEngine;

// A test of the AR client against the server replacement, run in-process on a copy of its demo data file.
public abstract class ServerTest : EngineTest
{
	protected readonly string DataFile = Path.GetTempFileName();
	protected ReplacementServer Server;

	protected ServerTest()
	{
		// GetTempFileName has already made an empty file, so the copy must overwrite it. Each test
		// gets its own copy, and the demo data file is left unchanged.
		File.Copy(ReplacementServer.DefaultDataFile, DataFile, true);
		Server = new ReplacementServer(DataFile, 0, 0, -1);
		Server.Start();
		// Statics left by an earlier test in the same process would otherwise leak into this one.
		FreshStart();
	}

	// The scripts keep scans, locks, history and pins in statics, which outlive the engine's objects but not
	// the program: a fresh start of the app clears them
	protected static void FreshStart()
	{
		// Only static lists and dictionaries are emptied. A static that is null or of another type
		// is skipped.
		foreach (Type T in new[] { typeof(MultiTagger), typeof(RecentScans), typeof(PinList), typeof(SearchUI) })
			foreach (FieldInfo F in T.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
			{
				(F.GetValue(null) as IList)?.Clear();
				(F.GetValue(null) as IDictionary)?.Clear();
			}
	}

	// An object by name anywhere under root, shown or not
	protected static GameObject Find(GameObject root, string name)
	{
		foreach (Transform T in root.GetComponentsInChildren<Transform>(true))
			if (T.name == name)
				return T.gameObject;
		return null;
	}

	public override void Dispose()
	{
		base.Dispose();
		Server.Dispose();
		// The data file is removed last, once the server that uses it has been disposed.
		File.Delete(DataFile);
	}
}
