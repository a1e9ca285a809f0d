using System;
using System.Diagnostics;
using System.IO;
using UnityEngine;

// The example: connects the AR client to the server address given and shows it the marker given.
//   dotnet run --project examples/ArdiClient -- <[user:password@]host:port[/s/site]> <marker 0-99>
// Prints what the overlay shows on standard output (the scripts' log goes to standard error).
public static class Program
{
	const double TimeLimit = 20; // seconds

	public static int Main(string[] args)
	{
		int Marker;
		if (args.Length != 2 || !int.TryParse(args[1], out Marker) || Marker < 0 || Marker > 99)
		{
			Console.Error.WriteLine("usage: dotnet run --project examples/ArdiClient -- <[user:password@]host:port[/s/site]> <marker 0-99>");
			return 2;
		}

		TextWriter Output = Console.Out;
		Console.SetOut(Console.Error); // Unity's log is not the program's output
		Host.PlayerPrefsPath = Path.GetTempFileName(); // a fresh device: no stored servers, scans or pins
		try
		{
			return Run(args[0], Marker, Output);
		}
		finally
		{
			Host.Clear();
			Host.PlayerPrefsPath = Host.PlayerPrefsPath; // drops unsaved values, so nothing writes the file again at exit
			File.Delete(Host.PlayerPrefsPath);
		}
	}

	static int Run(string address, int marker, TextWriter output)
	{
		ClientScene Scene = new ClientScene();
		Scene.Server.WebServerURL = address; // ARDIServer.Start connects to it
		Stopwatch Clock = Stopwatch.StartNew();

		while (!Scene.Server.Connected || Scene.Details.IsOpen) // as a user, until the connection panel has closed
		{
			ARDIServer.ConnectionStatus Status = Scene.Server.Connection;
			if (Status == ARDIServer.ConnectionStatus.failed || Status == ARDIServer.ConnectionStatus.authrequired)
				return Fail("cannot connect to " + address + ": " + Status);
			UISiteButton Site = Scene.Canvas.GetComponentInChildren<UISiteButton>(); // a shown site list's first button
			if (Status == ARDIServer.ConnectionStatus.selecting && Site != null)
				Site.OpenServer(); // the user picks the first site of the server
			if (!Step(Clock))
				return Fail("no connection to " + address + " within " + TimeLimit + " s");
		}

		Scene.ShowMarker(marker, new Vector3(0, 0, 1)); // 1 m in front of the camera
		GameObject Shown;
		while ((Shown = View(Scene)) == null || Scene.Data.DataList.Count > 0 && Scene.Data.RefreshCount == 0) // and the live values
		{
			if (!Step(Clock))
				return Fail("no overlay for marker " + marker + " within " + TimeLimit + " s");
		}

		output.WriteLine("Marker " + marker + " at " + Scene.Server.WebURL + " (" + Scene.Mode.CurrentMode + " mode):");
		foreach (string Line in Scene.OverlayLines())
			output.WriteLine(Line);
		return Shown.name.StartsWith("Error") ? Fail("the server could not give the asset's details") : 0;
	}

	// The view an overlay shows, other than the loading one; null while there is none
	static GameObject View(ClientScene scene)
	{
		foreach (GameObject O in scene.Overlays())
			for (int i = 0; i < O.transform.childCount; i++)
				if (O.transform.GetChild(i).gameObject.activeSelf && !O.transform.GetChild(i).name.StartsWith("Loading"))
					return O.transform.GetChild(i).gameObject;
		return null;
	}

	static bool Step(Stopwatch clock)
	{
		Host.Frame();
		System.Threading.Thread.Sleep(5);
		return clock.Elapsed.TotalSeconds < TimeLimit && !Host.QuitRequested;
	}

	static int Fail(string why)
	{
		Console.Error.WriteLine("ArdiClient: " + why);
		return 1;
	}
}
