// Stand-in for ARToolKit for Unity's ARController: the (stand-in) camera is running once the controller has started. Not ARToolKit's code.
using System;
using UnityEngine;

public class ARController : MonoBehaviour
{
	// Receives the plug-in's log lines.
	public static Action<string> logCallback { get; set; }

	// True once the video source is running (from Start on).
	public bool IsRunning { get; private set; }

	void Start()
	{
		IsRunning = true;
		if (logCallback != null) logCallback("ARController: video started (stand-in camera)");
	}
}
