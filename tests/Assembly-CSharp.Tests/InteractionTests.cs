/*
 * Checks the interaction components on plant parts. Each test builds a scene with an
 * InteractionSystem and parts whose SharedVariable properties are read and written as
 * "Object.Property", such as "Breaker.Closed". An Interactor built on a part lists the names of
 * the interactions offered there and runs one by name. The tests then step frames with a fixed
 * delta and check values, animation states and what is drawn. Offered names come back in
 * alphabetical order, not in the order the components were added.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class InteractionTests : EngineTest
{
	// A plant part: a SharedVariable on its own object.
	static GameObject Part(string name, string property, string value)
	{
		SharedVariable V = Make(name).AddComponent<SharedVariable>();
		V.Name = property;
		V.Value = value;
		return V.gameObject;
	}

	/// <summary>
	/// Gives the object an Animation with one clip of the given length. With 0.25 s frames, a 0.5 s
	/// clip has run its course only on the third frame after the interaction, and the tests below
	/// rely on that.
	/// </summary>
	static AnimationClip Clip(GameObject G, string name, float length)
	{
		AnimationClip C = new AnimationClip { name = name, length = length };
		G.AddComponent<Animation>().AddClip(C, name);
		return C;
	}

	static T Action<T>(GameObject G, string name = "", params InteractionLink[] conditions) where T : Interaction
	{
		T I = G.AddComponent<T>();
		I.Name = name;
		I.Conditions = conditions;
		return I;
	}

	static string Value(string name) { return InteractionSystem.GetValue(name); }

	[Fact]
	public void SwitchAndAppearPlayTheirAnimationAndFlipTheirPropertyWhenItEnds()
	{
		Add<InteractionSystem>("DataCore");
		GameObject Breaker = Part("Breaker", "Closed", "0");
		Switch S = Action<Switch>(Breaker);
		S.VariableName = "Closed";
		S.Anim = Clip(Breaker, "Lever", 0.5f);
		GameObject Cabinet = Part("Cabinet", "Open", "0");
		GameObject Panel = Make("Panel", Cabinet);
		Panel.SetActive(false);
		Appear A = Action<Appear>(Cabinet);
		A.VariableName = "Open";
		A.Target = Panel;
		A.Anim = Clip(Panel, "Slide", 0.5f);
		Frames(1, .25f);

		Interactor I = new Interactor(Breaker);
		// Closed is "0", so the switch offers "Turn On"; once the value is "1" it offers "Turn
		// Off" instead.
		Assert.Equal(new[] { "Turn On" }, I.Interactions);
		I.Interact("Turn On");
		AnimationState Lever = Breaker.GetComponent<Animation>()["Lever"];
		Assert.True(Lever.enabled);
		Assert.Equal(-1f, Lever.speed);   // the animation turns it off, so turning on plays it backwards
		Assert.Empty(new Interactor(Breaker).Interactions);   // nothing offered while it runs
		// An Interactor built before the action started keeps its old list until CheckForChanges,
		// which empties it here because the switch is busy.
		I.CheckForChanges();
		Assert.Empty(I.Interactions);
		// Two 0.25 s frames add up to the clip's 0.5 s, yet the value stays "0"; it flips only on
		// the third frame, after the animation has ended.
		Frames(2, .25f);
		Assert.Equal("0", Value("Breaker.Closed"));
		Frames(1, .25f);
		Assert.Equal("1", Value("Breaker.Closed"));
		Assert.Equal(new[] { "Turn Off" }, new Interactor(Breaker).Interactions);
		I.CheckForChanges();   // it has stopped: the menu is built again
		Assert.Equal(new[] { "Turn Off" }, I.Interactions);

		// Appear shows its target at once and sets Open after the Slide clip; turning it off plays
		// Slide backwards and hides the target only after the clip ends.
		new Interactor(Cabinet).Interact("Turn On");
		Assert.True(Panel.activeSelf);
		Frames(3, .25f);
		Assert.Equal("1", Value("Cabinet.Open"));
		new Interactor(Cabinet).Interact("Turn Off");
		Assert.Equal(-1f, Panel.GetComponent<Animation>()["Slide"].speed);
		Frames(3, .25f);
		Assert.Equal("0", Value("Cabinet.Open"));
		Assert.False(Panel.activeSelf);
	}

	/// <summary>
	/// A ComplexResponse is never among the offered names, even while its condition holds; this one
	/// records each status it is told of.
	/// </summary>
	class Alarm : ComplexResponse
	{
		public List<bool> Changes = new List<bool>();
		public override void StatusChanged(bool f) { Changes.Add(f); }
	}

	[Fact]
	public void ConditionsChooseWhatIsOfferedAndComplexResponsesFollowThem()
	{
		Add<InteractionSystem>("DataCore");
		GameObject Panel = Part("Panel", "Power", "0");
		Part("Door", "Open", "0");
		Part("Trip", "Fault", "0");
		InteractionLink Power = new InteractionLink { Variable = "Panel.Power", Value = "1" };
		InteractionLink Open = new InteractionLink { Variable = "Door.Open", Value = "1" };
		InteractionLink Closed = new InteractionLink { Variable = "Door.Open", Value = "0" };
		InteractionLink Fault = new InteractionLink { Variable = "Trip.Fault", Value = "1" };
		Action<Documentation>(Panel, "Start", Power, Closed).Action = Interaction.ConditionType.all;
		Action<Documentation>(Panel, "Reset", Power, Fault).Action = Interaction.ConditionType.any;
		Action<Documentation>(Panel, "Open door", Power, Open).Action = Interaction.ConditionType.none;
		Action<Documentation>(Panel, "Inspect").Action = Interaction.ConditionType.remaining;
		// Panel has no Vent property, and Vent appears in none of the lists below.
		Action<Documentation>(Panel, "Vent", new InteractionLink { Variable = "Panel.Vent", Value = "1" });
		Alarm Al = Action<Alarm>(Panel, "Alarm", new InteractionLink { Variable = "Trip.Fault", Value = "1" });
		GameObject Tank = Part("Tank", "Level", "0");
		foreach (string Need in new[] { "Sample notequal 0", "Drain greater 20", "Skim greaterequal 90", "Fill less 100", "Top lessequal 20" })
		{
			string[] N = Need.Split(' ');
			Action<Documentation>(Tank, N[0], new InteractionLink { Variable = "Tank.Level", Value = N[2], Comparison = System.Enum.Parse<InteractionLink.ComparisonType>(N[1]) });
		}
		Frames(1);

		string Offered() { return string.Join(",", new Interactor(Panel).Interactions); }
		// With Power, Open and Fault all "0", only Open door (none) holds: Start needs both Power
		// and a closed door, and Reset needs Power or Fault.
		Assert.Equal("Open door", Offered());
		InteractionSystem.SetValue("Door.Open", "1");
		Assert.Equal("Inspect", Offered());   // only when nothing else is ready
		InteractionSystem.SetValue("Trip.Fault", "1");
		Assert.Equal("Reset", Offered());     // any: the second condition holds
		InteractionSystem.SetValue("Panel.Power", "1");
		InteractionSystem.SetValue("Door.Open", "0");
		InteractionSystem.SetValue("Trip.Fault", "0");
		// With Power on and the door closed, Start (all) and Reset (any, through Power) hold,
		// while Open door (none) fails because Power holds.
		Assert.Equal("Reset,Start", Offered());
		// The alarm records its first status, false, then true when the fault is set and false
		// again when it is cleared.
		Assert.Equal(new[] { false, true, false }, Al.Changes);

		string Levels = "";
		// At level 100 Drain (greater 20) is offered, which a text comparison would refuse, since
		// "100" sorts before "20".
		foreach (string L in new[] { "0", "20", "100" })
		{
			InteractionSystem.SetValue("Tank.Level", L);
			Levels += string.Join(",", new Interactor(Tank).Interactions) + "; ";
		}
		Assert.Equal("Fill,Top; Fill,Sample,Top; Drain,Sample,Skim; ", Levels);   // numbers compared as numbers
	}

	[Fact]
	public void AnimateAndSetSetsItsValueOnceItsAnimationHasRun()
	{
		Add<InteractionSystem>("DataCore");
		GameObject Valve = Part("Valve", "Open", "0");
		AnimateAndSet Turn = Action<AnimateAndSet>(Valve, "Open");
		Turn.VariableName = "Open";
		Turn.VariableValue = "1";
		Turn.Anim = Clip(Valve, "Wheel", 0.5f);
		AnimateAndSet Shut = Action<AnimateAndSet>(Valve, "Shut");
		Shut.VariableName = "Open";
		Shut.VariableValue = "0";
		Frames(1, .25f);

		// Two passes show the action runs the same way again once it has finished.
		for (int i = 0; i < 2; i++)
		{
			new Interactor(Valve).Interact("Open");
			Assert.True(Turn.isRunning());
			Frames(2, .25f);
			Assert.Equal("0", Value("Valve.Open"));
			Frames(1, .25f);
			Assert.Equal("1", Value("Valve.Open"));
			Assert.False(Turn.isRunning());
			new Interactor(Valve).Interact("Shut");   // no animation: set at once, and it stays
			Frames(1, .25f);
			Assert.Equal("0", Value("Valve.Open"));
		}
	}

	[Fact]
	public void ScreenFadeFadesOutSetsItsValueAndFadesBack()
	{
		Add<InteractionSystem>("DataCore");
		GameObject Room = Part("Room", "Lights", "0");
		ScreenFade F = Action<ScreenFade>(Room, "Lights on");
		F.VariableName = "Lights";
		F.VariableValue = "1";
		F.Black = new Texture2D(4, 4);
		Frames(1, .25f);

		new Interactor(Room).Interact("Lights on");
		List<float> Alpha = new List<float>();
		List<string> Lights = new List<string>();
		// Nine 0.25 s frames yield eight drawn alphas, rising 0.25 a frame to full black by the
		// fourth frame and holding it in the fifth, the frame in which Lights becomes "1".
		for (int i = 0; i < 9; i++)
		{
			Frames(1, .25f);
			foreach (var T in Host.DrawnTextures) Alpha.Add(T.color.a);
			Lights.Add(Value("Room.Lights"));
		}
		Assert.Equal(new[] { .25f, .5f, .75f, 1f, 1f, .5f, .25f, 0f }, Alpha);
		Assert.Equal("000011111", string.Concat(Lights));   // set while the screen is black
	}

	[Fact]
	public void ScriptAndSetRunsItsScriptsBeforeAndAfterSettingItsValue()
	{
		Add<Camera>("Main Camera");
		Add<InteractionSystem>("DataCore");
		GameObject Valve = Part("Valve", "Open", "0");
		ScriptAndSet S = Action<ScriptAndSet>(Valve, "Open valve");
		S.Variable = "Valve.Open";
		S.Value = "1";
		// Each script draws a comment and pauses 0.5 s; Before runs first, then the value is set,
		// then After runs.
		S.Before = "<comment text=\"Opening the valve\"/><pause time=\"0.5\"/>";
		S.After = "<comment text=\"Valve open\"/><pause time=\"0.5\"/>";
		Frames(1);

		new Interactor(Valve).Interact("Open valve");
		Frames(2);
		Assert.Contains("Opening the valve", Host.Drawn);
		Assert.Equal("0", Value("Valve.Open"));
		Assert.Empty(new Interactor(Valve).Interactions);
		RunUntil(() => Value("Valve.Open") == "1");
		Frames(2);
		Assert.Equal(new[] { "Valve open" }, Host.Drawn);
		// Once After's pause ends, the action stops and its comment is no longer drawn.
		RunUntil(() => !S.isRunning());
		Frames(1);
		Assert.Empty(Host.Drawn);

		// Resetting to "0" first lets the second run be seen to set "1" again.
		InteractionSystem.SetValue("Valve.Open", "0");
		new Interactor(Valve).Interact("Open valve");   // a second time: the same steps again
		RunUntil(() => !S.isRunning());
		Assert.Equal("1", Value("Valve.Open"));
	}

	[Fact]
	public void RunScriptInteractionPlaysTheGovernorIntroUntilClicked()
	{
		Add<Camera>("Main Camera");
		Add<InteractionSystem>("DataCore");
		GameObject Governor = Make("Governor");
		RunScriptInteraction R = Action<RunScriptInteraction>(Governor, "Introduction");
		// The script is named as it stands; the text it shows begins "This is the governor", and
		// it waits for a click.
		R.ScriptName = "Govenor";
		RunScriptInteraction T = Action<RunScriptInteraction>(Make("Turbine"), "Introduction");
		T.ScriptName = "*<script><comment text=\"This is the turbine\"/><waitforclick/></script>";   // an inline script
		Frames(1);

		new Interactor(Governor).Interact("Introduction");
		Frames(3);
		Assert.Contains(Host.Drawn, t => t.StartsWith("This is the governor"));
		Assert.True(R.isRunning());
		// Button 0 held for one frame is the click the script waits for; within three more frames
		// the script has ended and nothing is drawn.
		Host.SetMouseButton(0, true);
		Frames(1);
		Host.SetMouseButton(0, false);
		Frames(3);
		Assert.False(R.isRunning());
		Assert.Empty(Host.Drawn);

		new Interactor(T.gameObject).Interact("Introduction");
		Frames(3);
		Assert.Contains(Host.Drawn, t => t.StartsWith("This is the turbine"));
	}
}
