/*
 * Tests the two look-and-click front ends, ClickUI and IndustrialUI, on a camera at the origin
 * looking along +Z that ray-casts into parts placed around it. Each part carries a SharedVariable
 * and AnimateAndSet actions without animations, so a chosen action sets its value at once. Input
 * reaches the engine through Host, with a key, axis or mouse button held for one frame. The
 * assertions read the texts and textures Host reports as drawn.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class LookAndClickTests : EngineTest
{
	// A part the ray can hit (a unit box at `at`), with a property and an action that sets it.
	static GameObject Part(string name, Vector3 at, string property, string action, string value)
	{
		GameObject G = Add<MeshRenderer>(name).gameObject;
		G.transform.position = at;
		SharedVariable V = G.AddComponent<SharedVariable>();
		V.Name = property;
		V.Value = "0";
		// Values show through this format, so "0" reads "Stopped" and "1" reads "Running", as in
		// "State = Stopped" below.
		V.Format = "|0=Stopped|1=Running";
		Set(G, action, property, value);
		return G;
	}

	static void Set(GameObject G, string action, string property, string value)
	{
		AnimateAndSet A = G.AddComponent<AnimateAndSet>();
		A.Name = action;
		A.Conditions = new InteractionLink[0];
		A.VariableName = property;
		A.VariableValue = value;
	}

	// DataCore with the property and control systems; the camera at the origin looking along +Z, moved by the mouse.
	static GameObject Scene(CameraAndMovement.ControlMethod control)
	{
		GameObject Core = Make("DataCore");
		Core.AddComponent<InteractionSystem>();
		Core.AddComponent<ControlSystem>();
		GameObject Cam = Add<Camera>("Main Camera").gameObject;
		Cam.AddComponent<CharacterMotor>();
		Cam.AddComponent<CameraAndMovement>().Mode = control;
		return Cam;
	}

	/// <summary>
	/// The key is released without a further frame, while Turn and Click also run a frame after
	/// releasing.
	/// </summary>
	static void Press(KeyCode key) { Host.SetKey(key, true); Frames(1); Host.SetKey(key, false); }

	static void Turn(float mouseX) { Host.SetAxis("Mouse X", mouseX); Frames(1); Host.SetAxis("Mouse X", 0); Frames(1); }

	static void Click() { Host.SetMouseButton(0, true); Frames(1); Host.SetMouseButton(0, false); Frames(1); }

	static void PressButton(string text) { Host.PressButton(text); Frames(1); }

	[Fact]
	public void ClickUIRunsTheOnlyActionOrOpensAMenuThatLocksTheCamera()
	{
		GameObject Cam = Scene(CameraAndMovement.ControlMethod.MouseMove);
		ClickUI UI = Cam.AddComponent<ClickUI>();
		UI.ColliderLayer = 1;
		UI.Black = new Texture2D(4, 4);
		Part("Valve", new Vector3(0, 0, 3), "Open", "Open valve", "1");
		GameObject Panel = Part("Panel", new Vector3(3, 0, 0), "Running", "Start pump", "1");
		Set(Panel, "Stop pump", "Running", "0");
		Panel.AddComponent<InteractionNamer>().Name = "Control panel";
		Frames(1);
		// The valve at (0,0,3) lies straight ahead, and since it has a single action, that
		// action's name is shown and E runs it.
		Assert.Equal(new[] { "Open valve" }, Host.Drawn);

		Press(KeyCode.E);
		Assert.Equal("1", InteractionSystem.GetValue("Valve.Open"));
		Turn(90f / 8f);   // mouse sensitivity 8
		// At sensitivity 8, 90/8 turns the camera 90° to face the panel at (3,0,0); it has two
		// actions and an InteractionNamer, so "Use" and its name are shown instead.
		Assert.Equal(new[] { "Use Control panel" }, Host.Drawn);
		Click();
		Assert.Equal(new[] { "Use Control panel", "Start pump", "Stop pump", "Cancel" }, Host.Drawn);
		Turn(-90f / 8f);
		Assert.Equal(90f, Cam.transform.eulerAngles.y, 2);   // locked while the menu is open
		PressButton("Start pump");
		Assert.Equal("1", InteractionSystem.GetValue("Panel.Running"));
		Frames(1);
		Assert.Equal(new[] { "Use Control panel" }, Host.Drawn);

		// Cancel also closes the menu and frees the camera, so turning back faces the valve again.
		Click();
		PressButton("Cancel");
		Frames(1);
		Assert.DoesNotContain("Cancel", Host.Drawn);
		Turn(-90f / 8f);
		Assert.Equal(new[] { "Open valve" }, Host.Drawn);
	}

	[Fact]
	public void IndustrialUIHoverShowsThePartAndAClickOpensItsActionsAndDocuments()
	{
		GameObject Cam = Scene(CameraAndMovement.ControlMethod.MouseClick);
		Add<Escapable>("Escapable");
		IndustrialUI UI = Cam.AddComponent<IndustrialUI>();
		UI.Mode = IndustrialUI.UsageMode.click;
		UI.ColliderLayer = 1;
		GameObject Pump = Part("Pump", new Vector3(0, 0, 5), "State", "Start", "1");
		Identity Id = Pump.AddComponent<Identity>();
		Id.Name = "Feed pump";
		Id.Description = "Boiler feed water";
		Documentation D = Pump.AddComponent<Documentation>();
		D.Name = "Manuals";
		D.Conditions = new InteractionLink[0];
		D.Documents = new[] {
			new DocumentationDoc { Name = "Wiring", URL = "http://127.0.0.1/docs/wiring.pdf" },
			new DocumentationDoc { Name = "Parts list", URL = "http://127.0.0.1/docs/parts.pdf" } };
		GameObject Casing = Add<MeshRenderer>("Casing", Pump).gameObject;   // in front: the ray hits it
		Casing.transform.localPosition = new Vector3(0, 0, -1);
		// The casing sits at z 4, in front of the pump at z 5, and its Redirect makes the hover
		// show the pump's name, description and State.
		Casing.AddComponent<Identity>().Redirect = Pump;
		Host.SetMousePosition(new Vector3(640, 360, 0));
		Frames(1);
		string[] Popup = { "Feed pump", "Boiler feed water", "State = Stopped" };
		Assert.Equal(Popup, Host.Drawn);

		Click();
		Assert.Equal(Popup.Concat(new[] { "Manuals", "Start", "Cancel / Close" }), Host.Drawn);
		PressButton("Manuals");
		// The first six drawn entries are the three popup lines and the three menu entries.
		Assert.Equal(new[] { "Wiring", "Parts list" }, Host.Drawn.Skip(6));
		PressButton("Parts list");
		// Choosing a document opens its URL and closes the menu.
		Assert.Equal("http://127.0.0.1/docs/parts.pdf", Host.LastURL);
		Frames(1);
		Assert.DoesNotContain("Cancel / Close", Host.Drawn);

		Click();
		PressButton("Start");
		Frames(1);
		Assert.Equal(new[] { "Feed pump", "Boiler feed water", "State = Running" }, Host.Drawn);
		Click();
		Press(KeyCode.Escape);
		Frames(1);
		Assert.Equal(new[] { "Feed pump", "Boiler feed water", "State = Running" }, Host.Drawn);

		UI.Select(Pump);   // chosen elsewhere than by a click: its menu, closed by Escape
		Frames(1);
		Assert.Equal(new[] { "Feed pump", "Boiler feed water", "State = Running", "Manuals", "Start", "Cancel / Close" }, Host.Drawn);
		Press(KeyCode.Escape);
		Frames(1);
		Assert.DoesNotContain("Cancel / Close", Host.Drawn);
		Identity Tank = Make("Tank").AddComponent<Identity>();
		Tank.transform.position = new Vector3(1, 0, 5);
		Tank.Name = "Tank";
		Tank.Description = "Feed water";
		// Tank has no actions or property of its own, so only its name, description and Cancel /
		// Close appear.
		IndustrialUI.Interact(Tank.gameObject);   // the pump's property is not shown for it
		Frames(1);
		Assert.Equal(new[] { "Tank", "Feed water", "Cancel / Close" }, Host.Drawn);
		Assert.DoesNotContain("Exception", ErrorsOf(() => { IndustrialUI.Interact(Make("Pipe")); Frames(2); }));   // no identity: nothing to show
	}

	[Fact]
	public void IndustrialUIViewModeCrosshairMarksPartsThatCanBeUsed()
	{
		GameObject Core = Make("DataCore");
		Core.AddComponent<InteractionSystem>();
		Core.AddComponent<ControlSystem>();
		Camera Cam = Add<Camera>("Main Camera");
		IndustrialUI UI = Cam.gameObject.AddComponent<IndustrialUI>();
		UI.ColliderLayer = 1;
		UI.Crosshair = new Texture2D(30, 30);
		UI.ActiveCrosshair = new Texture2D(40, 40);
		Part("Valve", new Vector3(0, 0, 3), "Open", "Open valve", "1");
		Add<MeshRenderer>("Pipe").transform.position = new Vector3(3, 0, 0);
		// Shown runs a frame and requires exactly one drawn texture, the crosshair.
		Texture Shown() { Frames(1); return Host.DrawnTextures.Single().texture; }

		// Facing the valve, which has an action, draws the active crosshair; facing the pipe at
		// 90° (no actions) or nothing at 180° draws the plain one.
		Assert.Same(UI.ActiveCrosshair, Shown());
		Cam.transform.rotation = Quaternion.Euler(0, 90, 0);
		Assert.Same(UI.Crosshair, Shown());
		Cam.transform.rotation = Quaternion.Euler(0, 180, 0);
		Assert.Same(UI.Crosshair, Shown());
		Cam.transform.rotation = Quaternion.identity;
		Assert.Same(UI.ActiveCrosshair, Shown());
		// Locking the UI through the control system leaves no crosshair drawn.
		ControlSystem.LockUI(Core);
		Frames(1);
		Assert.Empty(Host.DrawnTextures);
	}
}
