/*
 * Tests single script steps by kind: object switches and focus, value setting and animation,
 * pointing markers, particle and animation effects, and camera turns and moves. Each test builds
 * the scene with ScriptScene.Scene and adds named objects whose paths the steps use. It plays the
 * steps inline through Play, then advances frames and clicks to check the state partway and after
 * the script ends. The end of a script is checked as well, since it puts back most changes:
 * layers, visibility, markers, the door's state and the camera.
 */
using UnityEngine;
using Xunit;

public class ScriptStepTests : ScriptScene
{
	[Fact]
	public void ObjectStepsSwitchShowAndFocus()
	{
		Scene();
		GameObject Plant = Make("Plant");
		// Pump and Motor both start hidden, with Motor under Pump, so Motor's state shows whether
		// activate reaches children that were off.
		GameObject Pump = Hidden("Pump", Plant);
		GameObject Motor = Hidden("Motor", Pump);
		// Two objects share the name Valve, one under Pump and one at the root. The deactivate
		// step runs after focusing Pump, so its name resolves under the focus.
		GameObject PumpValve = Make("Valve", Pump), OtherValve = Make("Valve");
		GameObject Lamp = Hidden("Lamp", Plant);
		// Bulb's renderer sits on a child of Alarm. hideobject turns both off, while showobject
		// with andchildren='no' turns Alarm back on and leaves Bulb off.
		Renderer Alarm = Add<Renderer>("Alarm"), Bulb = Add<Renderer>("Bulb", Alarm.gameObject);
		// Every step before waitforclick takes effect in the first frame, and the click releases
		// the rest.
		ScriptSystem S = Play("<activate target='Plant/Pump'/><enable target='Plant/Lamp'/><hideobject target='Alarm'/>" +
			"<behaviour target='DataCore' script='PlayerControls' enable='no'/><waitforclick/>" +
			"<focus target='Pump'/><deactivate target='Valve'/><focus target='none'/>" +
			"<disable target='Lamp'/><showobject target='Alarm' andchildren='no'/>");
		Frames(1);
		Assert.True(Motor.activeSelf);                  // activate takes the children too
		Assert.True(Lamp.activeSelf);
		Assert.False(Alarm.enabled || Bulb.enabled);
		// The behaviour step clears the component's enabled flag, which is separate from On, the
		// flag that the script's lock sets.
		Assert.False(Control.enabled);
		Click();
		Assert.False(PumpValve.activeSelf);             // the focused pump's valve, not the other one
		Assert.True(OtherValve.activeSelf);
		Assert.False(Lamp.activeSelf);
		Assert.True(Alarm.enabled);
		Assert.False(Bulb.enabled);
		// One more frame after the last step is needed before Playing reads false.
		Frames(1);
		Assert.False(S.Playing);
	}

	[Fact]
	public void ValueStepsSetAnimateAndPutBack()
	{
		Scene();
		GameObject Pump = Make("Pump");
		// Three SharedProperty components on one object, told apart by Name and addressed as
		// Pump.Speed, Pump.Flow and Pump.Mode.
		SharedProperty Speed = Pump.AddComponent<SharedProperty>(), Flow = Pump.AddComponent<SharedProperty>(), Mode = Pump.AddComponent<SharedProperty>();
		Speed.Name = "Speed"; Speed.Value = "0";
		Flow.Name = "Flow"; Flow.Value = "0";
		Mode.Name = "Mode"; Mode.Value = "off";
		// The rulesystem steps act on the object named Plant Rules. With on='no' it is hidden, and
		// on='yes' still finds it while it is hidden.
		GameObject Rules = Make("Plant Rules"), Lamp = Make("Lamp"), Beacon = Hidden("Beacon", Pump);
		// Pump has no Pressure property, yet the steps after that setvalue still run. The block
		// step holds the last rulesystem step until both 2 s animations end.
		ScriptSystem S = Play("<setvalue target='Pump' property='layer' value='5'/><setvalue target='Pump' property='Pressure' value='1'/><setvalue target='Lamp' property='active' value='false'/>" +
			"<setvalue target='Pump/Beacon' property='active' value='true'/><setproperty target='Pump.Mode' amount='auto'/><rulesystem on='no'/>" +
			"<animateproperty target='Pump.Speed' value='100' duration='2'/><animatepropertysmooth target='Pump.Flow' value='100' duration='2'/><block/><rulesystem on='yes'/>");
		Frames(16);   // a quarter of the way
		Assert.Equal(5, Pump.layer);
		Assert.False(Lamp.activeSelf);
		Assert.True(Beacon.activeSelf);                 // 'true' reads as true
		Assert.Equal("auto", Mode.Value);
		Assert.False(Rules.activeSelf);
		// Values are held as text, so they are parsed before the range checks.
		float Linear = float.Parse(Speed.Value), Smooth = float.Parse(Flow.Value);
		Assert.InRange(Linear, 10f, 20f);
		Assert.InRange(Smooth, 2f, Linear - 5f);        // the smooth one starts slower
		RunUntil(() => !S.Playing);
		Assert.Equal("100", Speed.Value);
		Assert.Equal("100", Flow.Value);
		// The layer, Lamp and Beacon values set by setvalue go back to where they started, while
		// the animated values keep their end value of 100.
		Assert.Equal(0, Pump.layer);                    // put back at cleanup
		Assert.True(Lamp.activeSelf && !Beacon.activeSelf);
		Assert.True(Rules.activeSelf);                  // found again while off
	}

	[Fact]
	public void PointingStepsMarkTheirTargetsWhileTheScriptRuns()
	{
		Scene();
		Renderer Pump = Add<Renderer>("Pump");
		// Pump sits at x=2. The pointer's offset of 0,0,-2 puts Arrow at (2,0,-2), facing +z
		// toward it.
		Pump.transform.position = new Vector3(2, 0, 0);
		Renderer Glow = Add<Renderer>("Glow");
		// Glow gets a material whose colour alpha the alphapulse step drives and the test reads.
		Glow.materials = new[] { new Material() };
		GameObject Markers = Make("Markers");
		GameObject Arrow = Hidden("Arrow", Markers);
		// Pin, Bubble and Flag start hidden under Markers, and the steps reach them as
		// Markers/<name>.
		Add<Renderer>("Pin", Markers).gameObject.SetActive(false);
		Renderer Bubble = Add<Renderer>("Bubble", Markers);
		Bubble.materials = new[] { new Material() };
		Bubble.gameObject.SetActive(false);
		Renderer Flag = Add<Renderer>("Flag", Markers);
		Flag.materials = new[] { new Material() };
		Flag.gameObject.SetActive(false);
		Add<Renderer>("Tower").transform.position = new Vector3(0, 4, 0);   // wholly above the ground
		ScriptSystem S = Play("<risingindicator target='Nowhere' with='Markers/Bubble'/><pointat target='Pump' with='Markers/Nothing'/>" +   // not found: done at once
			"<risingindicator target='Tower' with='Markers/Flag' duration='1'/><pointer target='Pump' obj='Markers/Arrow' offset='0,0,-2'/><risingindicator target='Pump' with='Markers/Bubble' duration='1'/>" +
			"<pointat target='Pump' with='Markers/Pin'/><alphapulse target='Glow' speed='1'/><waitforclick/>");
		Frames(1);
		Assert.True(Arrow.activeSelf);
		Near(new Vector3(2, 0, -2), Arrow.transform.position);
		Near(Vector3.forward, Arrow.transform.forward);
		// pointat leaves an active Pin as Pump's only child. It stays there until the script ends,
		// after which Pump has no children.
		Transform Pin = Pump.transform.GetChild(0);
		Assert.True(Pin.gameObject.activeSelf);
		Near(new Vector3(2, 1, 0), Pin.position);      // above the target's bounds
		Frames(15);
		// risingindicator moves a copy carrying the (Clone) suffix, not the hidden marker. At 16
		// frames into its 1 s it is near 0.5 on its way up from the target's height.
		Transform Rising = GameObject.Find("Bubble(Clone)").transform;
		Assert.InRange(Rising.position.y, 0.3f, 0.7f);  // rising over a second
		Assert.InRange(GameObject.Find("Flag(Clone)").transform.position.y, 4.3f, 4.7f);   // by the tower's own height
		Assert.InRange(Glow.material.color.a, 0.3f, 0.7f);
		Frames(20);
		// After 36 frames, past the 1 s duration, the bubble copy is gone.
		Assert.Null(GameObject.Find("Bubble(Clone)"));
		Assert.Equal(1, Pump.transform.childCount);     // pointat stays
		Click();
		Assert.Equal(0, Pump.transform.childCount);
		// After the script ends, the pulsed alpha is left at 0.
		Assert.Equal(0f, Glow.material.color.a);
		Assert.False(S.Playing);
	}

	[Fact]
	public void EffectStepsRunUntilTheirEmissionAndAnimationEnd()
	{
		Scene();
		GameObject Plant = Make("Plant");
		ParticleSystem Steam = Add<ParticleSystem>("Steam");
		// Steam's 1 s duration is over before the check 41 frames in. Drips starts with emission
		// off, so the pulseemitter's effect can be seen.
		Steam.duration = 1;
		ParticleSystem Drips = Add<ParticleSystem>("Drips");
		Drips.enableEmission = false;
		Animation Door = Add<Animation>("Door", Plant);
		// The clip lasts 1.5 s and the block waits for it, so Lamp is still hidden at 41 frames
		// and on by 51. Door starts hidden: playanimation shows it, and the end of the script
		// hides it again.
		Door.AddClip(new AnimationClip { length = 1.5f }, "Open");
		Door.gameObject.SetActive(false);
		GameObject Lamp = Hidden("Lamp", Plant);
		ScriptSystem S = Play("<emit target='Steam'/><pulseemitter target='Drips'/><playanimation target='Plant/Door' animationname='Open'/>" +
			"<block/><activate target='Plant/Lamp'/><waitforclick/>");
		Frames(1);
		Assert.True(Steam.isPlaying);
		Assert.True(Drips.enableEmission);
		Assert.True(Door.gameObject.activeSelf);
		Assert.True(Door.isPlaying);
		Frames(40);
		Assert.False(Steam.isPlaying);
		Assert.False(Lamp.activeSelf);                  // the door is still opening
		Frames(10);
		Assert.True(Lamp.activeSelf);
		Click();
		Assert.False(S.Playing);
		Assert.False(Door.gameObject.activeSelf);       // reset: the door goes back as it was
	}

	[Fact]
	public void CameraStepsTurnAndMoveTheCameraAndTheEndRestoresIt()
	{
		Scene();
		Make("Pump").transform.position = new Vector3(10, 0, 0);
		Make("Tank").transform.position = new Vector3(0, 0, 10);
		GameObject Vane = Make("Vane");
		// Turned -90° about y, Vane's forward is (-1,0,0), the value checked after the script
		// ends.
		Vane.transform.rotation = Quaternion.Euler(0, -90, 0);
		// The lookat steps that name a missing target or object change nothing, and the script
		// goes on. The delays space the camera turns so each is checked after it finishes: right
		// toward Pump, forward toward Tank, then right again.
		ScriptSystem S = Play("<lookat target='Tank' obj='Vane' timing='1'/><lookat target='Nowhere' obj='Vane'/><lookat target='Tank' obj='Nowhere'/><cameralookat target='Pump' timing='1'/><delay duration='1.5'/><rotatecamera target='Tank' duration='1'/>" +
			"<delay duration='1.5'/><lookat target='Pump' obj='Main Camera' timing='1'/><delay duration='1.5'/>" +
			"<movecamera target='Tank' offset='0,0,-4'/><waitforclick/>");
		Frames(16);
		Assert.InRange(Cam.transform.forward.x, 0.3f, 0.9f);   // half way round
		Frames(20);
		Near(Vector3.right, Cam.transform.forward);
		Frames(49);
		Near(Vector3.forward, Cam.transform.forward);
		Frames(45);
		Near(Vector3.right, Cam.transform.forward);
		Frames(100);
		// movecamera puts the camera at Tank's (0,0,10) plus the offset (0,0,-4), which is
		// (0,0,6), facing the tank.
		Near(new Vector3(0, 0, 6), Cam.transform.position);
		Near(Vector3.forward, Cam.transform.forward);
		Click();
		Assert.False(S.Playing);
		// After the script ends, the camera is back at the origin facing +z.
		Near(Vector3.zero, Cam.transform.position);
		Near(Vector3.forward, Cam.transform.forward);
		Near(new Vector3(-1, 0, 0), Vane.transform.forward);   // the vane's own start, not the camera's
		Assert.True(Control.On);
	}
}
