/*
 * Checks the response components that follow InteractionSystem values. Each test adds an
 * InteractionSystem on DataCore and creates SharedVariable objects addressed as object and name
 * joined by a dot. It wires responses to them, changes values through InteractionSystem.SetValue,
 * and asserts animation state, Animator bools, text, material colours and sound. Time passes only
 * in Frames calls, mostly in .25f steps, and the worked timings below count those steps. The last
 * test adds its responses before the InteractionSystem and the variables exist.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ResponseTests : EngineTest
{
	/// <summary>
	/// Creates the variable on a new object named obj, so tests refer to it as obj and Name joined
	/// by a dot, e.g. "Pump.Running"; Format stays null unless given.
	/// </summary>
	static SharedVariable Variable(string obj, string name, string value, string format = null)
	{
		SharedVariable V = Make(obj).AddComponent<SharedVariable>();
		V.Name = name;
		V.Value = value;
		V.Format = format;
		return V;
	}

	/// <summary>
	/// Reuses the object's Animation when there is one, so several clips, such as Spin Up and Spin
	/// Down, share one component; the clip is registered under name.
	/// </summary>
	static AnimationClip Clip(GameObject G, string name, float length)
	{
		AnimationClip C = new AnimationClip { name = name, length = length };
		Animation A = G.GetComponent<Animation>();
		if (A == null) A = G.AddComponent<Animation>();
		A.AddClip(C, name);
		return C;
	}

	/// <summary>
	/// The asserts straight after each Set, with no frame between, show that the responses react
	/// within the SetValue call.
	/// </summary>
	static void Set(string name, string value) { InteractionSystem.SetValue(name, value); }

	[Fact]
	public void RunningStateDrivesAnimationLampLabelAndColour()
	{
		Add<InteractionSystem>("DataCore");
		// Format maps each raw value to a label, with ^ for no data, and the TextMesh shows Prefix
		// plus the label, so "1" becomes "Pump: Running".
		Variable("Pump", "Running", "0", "|0=Stopped|1=Running|^=No data");
		GameObject Fan = Make("Fan");
		AnimateResponse A = Fan.AddComponent<AnimateResponse>();
		A.VarName = "Pump.Running";
		A.VarValue = "1";
		A.Anim = Clip(Fan, "Spin", 2f);
		Animator Lamp = Add<Animator>("Lamp");
		BooleanAnimationResponse B = Lamp.gameObject.AddComponent<BooleanAnimationResponse>();
		B.PropertyName = "Pump.Running";
		B.BooleanName = "On";
		TextMesh Label = Add<TextMesh>("Label");
		TextMeshUpdateResponse T = Label.gameObject.AddComponent<TextMeshUpdateResponse>();
		T.ToUpdate = Label;
		T.VarName = "Pump.Running";
		T.Prefix = "Pump: ";
		MeshRenderer Body = Add<MeshRenderer>("Body");
		// The emission starts black, so reading red after the first frame shows the response
		// applied the initial value 0.
		Material Glow = new Material();
		Glow.SetColor("_EmissionColor", Color.black);
		Body.materials = new[] { Glow, new Material() };
		StateColorResponse C = Body.gameObject.AddComponent<StateColorResponse>();
		C.PropertyName = "Pump.Running";
		C.ShaderProperty = "_EmissionColor";
		C.Colours = new[] {
			new StateColorResponse.StateColorSet { Value = "0", Colour = Color.red },
			new StateColorResponse.StateColorSet { Value = "1", Colour = Color.green } };
		Image Dot = Add<Image>("Dot");
		SpriteUIColourResponse D = Dot.gameObject.AddComponent<SpriteUIColourResponse>();
		D.ToUpdate = Dot;
		D.VarName = "Pump.Running";
		D.States.Add(new SpriteUIColourResponse.State("0", Color.red));
		Image Copy = Object.Instantiate(Dot);   // a copy, as of a prefab, keeps the states
		// One quarter-second frame lets each response start and apply the initial value "0".
		Frames(1, .25f);
		Color Emission() { return Body.materials[0].GetColor("_EmissionColor"); }
		AnimationState Spin = Fan.GetComponent<Animation>()["Spin"];
		Assert.Equal("Pump: Stopped", Label.text);
		Assert.Equal(Color.red, Emission());
		Assert.Equal(Color.red, Copy.color);
		// Spin is a 2 s clip, and AnimateResponse runs it only once the value has matched VarValue
		// "1".
		Assert.False(Spin.enabled);

		Set("Pump.Running", "1");
		Assert.True(Spin.enabled);
		Assert.Equal(0f, Spin.time);
		Assert.Equal(1f, Spin.speed);   // winds down forwards
		Assert.True(Lamp.GetBool("On"));
		Assert.Equal("Pump: Running", Label.text);
		Assert.Equal(Color.green, Emission());
		Assert.False(Body.materials[1].HasProperty("_EmissionColor"));   // only materials with the property

		Frames(3, .25f);
		Set("Pump.Running", "0");
		// After three 0.25 s frames the clip is reversed from its full 2 s length at speed -2, so
		// winding back takes 1 s rather than 2.
		Assert.Equal(2f, Spin.time);    // winds back up from its end, twice as fast
		Assert.Equal(-2f, Spin.speed);
		Assert.False(Lamp.GetBool("On"));
		Assert.Equal(Color.red, Emission());

		Set("Pump.Running", "^");
		// The no-data value sets a separate Unknown bool on the lamp.
		Assert.True(Lamp.GetBool("Unknown"));
		Assert.Equal("Pump: No data", Label.text);
		Assert.Equal(Color.red, Emission());   // no colour for it: the last one stays
	}

	[Fact]
	public void SpeedTurnsTheShaftSlidesTheTapeAndHoldsTheNeedles()
	{
		Add<InteractionSystem>("DataCore");
		// Maximum 60 sets the scale, so 15 is a quarter of it.
		Variable("Pump", "Speed", "0").Maximum = 60;
		GameObject Shaft = Make("Shaft");
		Shaft.AddComponent<RotationSpeedResponse>().VarName = "Pump.Speed";
		MeshRenderer Tape = Add<MeshRenderer>("Tape");
		Tape.materials = new[] { new Material() };
		TextureOffsetResponse T = Tape.gameObject.AddComponent<TextureOffsetResponse>();
		T.VarName = "Pump.Speed";
		// Offset 0.1 is the tape's offset at speed 0, as the first assert shows.
		T.Offset = 0.1f;
		AnimationState[] Needles = new AnimationState[2];
		for (int i = 0; i < 2; i++)
		{
			GameObject Needle = Make("Needle" + i);
			AnalogAnimateResponse N = Needle.AddComponent<AnalogAnimateResponse>();
			N.VarName = "Pump.Speed";
			N.Anim = Clip(Needle, "Sweep", 2f);
			// Needle 1 runs the clip backwards, so at speed 0 it sits at normalizedTime 1.
			N.Reverse = i == 1;
			Needles[i] = Needle.GetComponent<Animation>()["Sweep"];
		}
		Frames(1, .25f);
		Assert.Equal(0.1f, Tape.material.mainTextureOffset.y, 4);
		Assert.Equal(1f, Needles[1].normalizedTime, 4);

		Set("Pump.Speed", "15");   // 90 degrees a second; a quarter of 0..60
		Frames(1, .25f);
		Assert.Equal(0.1f + 0.125f, Tape.material.mainTextureOffset.y, 4);   // half of its 0.5 s, smoothed
		Frames(3, .25f);
		// Four quarter-second frames make 1 s at 90 degrees a second.
		Assert.Equal(90f, Shaft.transform.localEulerAngles.y, 2);
		// The tape settles at 0.1 + 15/60 = 0.35, having covered half of the 0.25 step in the
		// first frame.
		Assert.Equal(0.35f, Tape.material.mainTextureOffset.y, 4);
		// The needles map 15/60 = 0.25 onto the clip, reversed for needle 1 as 1 - 0.25 = 0.75,
		// and hold there with the state enabled at speed 0.
		Assert.Equal(0.25f, Needles[0].normalizedTime, 4);
		Assert.Equal(0.75f, Needles[1].normalizedTime, 4);
		Assert.True(Needles[0].enabled);
		Assert.Equal(0f, Needles[0].speed);
	}

	[Fact]
	public void StateColorAnimationShowsAndRecoloursItsIndicator()
	{
		Add<InteractionSystem>("DataCore");
		Variable("Tank", "Alarm", "0");
		MeshRenderer Flag = Add<MeshRenderer>("Flag");
		Flag.materials = new[] { new Material() };
		StateColorAnimation S = Flag.gameObject.AddComponent<StateColorAnimation>();
		S.VarName = "Tank.Alarm";
		S.VarValue = "0";   // at rest the flag is wound up
		S.MaterialProperty = "_Color";
		S.Anim = Clip(Flag.gameObject, "Raise", 1f);
		S.States = new[] {
			new StateColorStages { Value = "0", Color = Color.grey },
			new StateColorStages { Value = "1", Color = Color.yellow },
			new StateColorStages { Value = "2", Color = Color.red } };
		Frames(1, .25f);
		AnimationState Raise = Flag.GetComponent<Animation>()["Raise"];
		// Grey for the starting value 0, with the clip not running.
		Assert.Equal(Color.grey, Flag.material.color);
		Assert.False(Raise.enabled);

		Set("Tank.Alarm", "1");
		// Leaving the rest value sets the new colour at once and plays the 1 s clip forward.
		Assert.Equal(Color.yellow, Flag.material.color);
		Assert.Equal(1f, Raise.speed);
		Frames(4, .25f);
		Set("Tank.Alarm", "2");
		Assert.Equal(Color.yellow, Flag.material.color);   // the new colour waits for the wind-up
		Assert.Equal(-1f, Raise.speed);
		// The colour waits out the reversed 1 s clip: still yellow after 0.75 s, red after 1.25 s.
		Frames(3, .25f);
		Assert.Equal(Color.yellow, Flag.material.color);
		Frames(2, .25f);
		Assert.Equal(Color.red, Flag.material.color);
		Set("Tank.Alarm", "0");
		// Back at rest, the clip starts from its end and runs backwards.
		Assert.Equal(1f, Raise.normalizedTime);
		Assert.Equal(-1f, Raise.speed);
	}

	[Fact]
	public void AudioActiveWhenPlaysStartRunningAndStopSounds()
	{
		Add<InteractionSystem>("DataCore");
		Variable("Gen", "On", "0");
		// These lengths set the timings below: a 0.5 s startup, a looping 1 s hum and a 0.5 s
		// shutdown.
		AudioClip Startup = new AudioClip { length = 0.5f }, Hum = new AudioClip { length = 1f }, Shutdown = new AudioClip { length = 0.5f };
		AudioActiveWhen A = Add<AudioActiveWhen>("Generator");
		A.PropertyName = "Gen.On";
		A.OnValue = "1";
		A.StartupSound = Startup;
		A.RunningSound = Hum;
		A.ShutdownSound = Shutdown;
		Variable("Fan", "On", "1");
		AudioActiveWhen F = Add<AudioActiveWhen>("Blower");   // on already at Start
		F.PropertyName = "Fan.On";
		F.OnValue = "1";
		F.RunningSound = Hum;
		F.ShutdownSound = Shutdown;
		Frames(1, .25f);
		AudioSource S = A.GetComponent<AudioSource>(), FS = F.GetComponent<AudioSource>();
		// At "0" the generator's AudioSource stays disabled.
		Assert.False(S.enabled);
		// A variable already on at Start goes straight to the looping running sound, with no
		// startup clip.
		Assert.True(FS.isPlaying && FS.loop);

		Set("Gen.On", "1");
		Assert.Same(Startup, S.clip);
		Assert.True(S.isPlaying);
		Frames(3, .25f);
		// The 0.5 s startup has ended within 0.75 s, and the hum has replaced it.
		Assert.Same(Hum, S.clip);
		Frames(6, .25f);
		// Looping keeps the 1 s hum going after 2.25 s in all.
		Assert.True(S.isPlaying && S.loop);
		Set("Gen.On", "0");
		Assert.Same(Shutdown, S.clip);
		Assert.True(S.isPlaying);
		Frames(3, .25f);
		// After the 0.5 s shutdown the source is disabled again.
		Assert.False(S.enabled);
		Set("Fan.On", "0");
		// Turning the fan off plays its shutdown clip even though it never played a startup.
		Assert.Same(Shutdown, FS.clip);
	}

	[Fact]
	public void AudioActiveWhenWaitsForItsStartAndStopAnimations()
	{
		Add<InteractionSystem>("DataCore");
		Variable("Turbine", "Speed", "0");
		AudioClip Hum = new AudioClip { length = 1f };
		AudioActiveWhen A = Add<AudioActiveWhen>("Rotor");
		A.PropertyName = "Turbine.Speed";
		A.OnValue = "*";   // anything but "0"
		A.RunningSound = Hum;
		A.StartupAnim = Add<Animation>("Spin Up");   // the clip names are these objects' names
		A.ShutdownAnim = Add<Animation>("Spin Down");
		// Both 1 s clips are added to the rotor's own Animation, which is where the test later
		// finds them playing.
		Clip(A.gameObject, "Spin Up", 1f);
		Clip(A.gameObject, "Spin Down", 1f);
		Variable("Mill", "Speed", "1500");
		AudioActiveWhen M = Add<AudioActiveWhen>("Mill rotor");   // turning already at Start
		M.PropertyName = "Mill.Speed";
		M.OnValue = "*";
		M.RunningSound = Hum;
		Frames(1, .25f);
		// A value already non-zero at Start plays the running sound without waiting for any
		// animation.
		Assert.True(M.GetComponent<AudioSource>().isPlaying);
		Animation Rotor = A.GetComponent<Animation>();
		AudioSource S = A.GetComponent<AudioSource>();

		Set("Turbine.Speed", "3000");
		Assert.True(Rotor["Spin Up"].enabled);
		// The sound starts alongside the spin-up rather than after it.
		Assert.True(S.isPlaying);
		Frames(5, .25f);
		Assert.False(Rotor.isPlaying);
		// By 1.25 s the 1 s spin-up is over and the hum loops.
		Assert.True(S.isPlaying && S.loop);
		Set("Turbine.Speed", "0");
		Assert.True(Rotor["Spin Down"].enabled);
		Frames(4, .25f);
		Assert.True(S.isPlaying);   // hums until the spin-down ends
		Frames(1, .25f);
		// Off by 1.25 s, after the 1 s spin-down.
		Assert.False(S.enabled);
	}

	[Fact]
	public void ResponsesStartedBeforeThePropertiesAreListedFollowThemOnceListed()
	{
		Animator Lamp = Add<Animator>("Lamp");   // these start before DataCore's InteractionSystem lists the properties
		BooleanAnimationResponse B = Lamp.gameObject.AddComponent<BooleanAnimationResponse>();
		B.PropertyName = "Pump.Running";
		B.BooleanName = "On";
		MultiInputStateResponse M = Lamp.gameObject.AddComponent<MultiInputStateResponse>();
		M.WriteProperty = "Panel.Status";
		// MultiInputStateResponse is expected to write State into WriteProperty while Property
		// equals TargetValue.
		M.Properties = new[] { new MultiInputStateResponse.MultiInputProperty { Property = "Pump.Running", TargetValue = "1", State = "Running" } };
		MeshRenderer Tape = Add<MeshRenderer>("Tape");
		Tape.materials = new[] { new Material() };
		Tape.gameObject.AddComponent<TextureOffsetResponse>().VarName = "Pump.Running";
		StateColorAnimation S = Tape.gameObject.AddComponent<StateColorAnimation>();
		S.VarName = "Pump.Running";
		S.MaterialProperty = "_Color";
		S.Anim = Clip(Tape.gameObject, "Raise", 1f);
		S.States = new[] { new StateColorStages { Value = "1", Color = Color.green } };
		Add<InteractionSystem>("DataCore");
		// With Maximum 1, the value 1 puts the tape offset at the full 1.0 checked below.
		Variable("Pump", "Running", "1").Maximum = 1;
		Variable("Panel", "Status", "");

		// Three frames after the late InteractionSystem, no exception has been logged, and each
		// response checked below shows the listed value.
		Assert.DoesNotContain("Exception", ErrorsOf(() => Frames(3, .25f)));
		Assert.True(Lamp.GetBool("On"));
		Assert.Equal("Running", InteractionSystem.GetValue("Panel.Status"));
		Assert.Equal(1f, Tape.material.mainTextureOffset.y, 4);
		Assert.Equal(Color.green, Tape.material.color);
	}
}
