using UnityEngine;
using UnityEngine.EventSystems;

// Does Unity's part for the AR client: builds the objects its scene would hold (docs/SCENE.md).
// The example's Program and the tests both build the client through this class.
public partial class ClientScene
{
	public GameObject Camera;
	public GameObject Core;
	public GameObject Canvas;
	public ARDIServer Server;
	public ARMode Mode;
	public DynamicServerSource Data;

	public ClientScene()
	{
		BuildCore();
		BuildConnection();
		BuildScanning();
		BuildLive();
	}

	// The main camera, DataCore with its components, the 2D canvas and the event system
	void BuildCore()
	{
		Camera = new GameObject("Main Camera");
		Camera.AddComponent<Camera>();

		Core = new GameObject("DataCore");
		Core.AddComponent<DataCore>();
		Server = Core.AddComponent<ARDIServer>();
		Server.DiscoveryAddress = "127.0.0.1"; // discovery stays on this machine
		Server.ButtonAnimator = new GameObject("ServerButton Animator").AddComponent<Animator>();
		Mode = Core.AddComponent<ARMode>();
		Core.AddComponent<InteractionSystem>();
		Data = Core.AddComponent<DynamicServerSource>();

		Canvas = new GameObject("Canvas");
		Canvas.AddComponent<AR2DCanvas>();
		Canvas.AddComponent<EventSystem>();
	}

	// Makes a child object under a parent, inactive when it is a template
	public static GameObject Child(GameObject parent, string name, bool active = true)
	{
		GameObject G = new GameObject(name);
		G.SetActive(active);
		if (parent != null)
			G.transform.SetParent(parent.transform, false);
		return G;
	}

	public static T Child<T>(GameObject parent, string name, bool active = true) where T : Component
	{
		return Child(parent, name, active).AddComponent<T>();
	}
}
