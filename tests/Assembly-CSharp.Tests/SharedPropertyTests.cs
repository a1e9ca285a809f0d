/*
 * Tests the named values kept through InteractionSystem on a DataCore object, each addressed as
 * Object.Name and held by a component on that object. Logic, latch, state and calculated
 * components read other values through conditions and write their results back by name.
 * TextUIUpdateResponse shows a value in a Text with its format applied. Several checks read values
 * back with no frame after SetValue, so changes reach dependents within the call. The last test
 * replays a value's recorded history through playback.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SharedPropertyTests : EngineTest
{
	/// <summary>
	/// Format stays null unless one is given.
	/// </summary>
	static SharedVariable Variable(GameObject G, string name, string value, string format = null)
	{
		SharedVariable V = G.AddComponent<SharedVariable>();
		V.Name = name;
		V.Value = value;
		V.Format = format;
		return V;
	}

	/// <summary>
	/// Binds a new Text to the property through TextUIUpdateResponse, so the Text follows the
	/// property's value.
	/// </summary>
	static Text Show(string property)
	{
		Text Shown = Add<Text>("Display");
		TextUIUpdateResponse R = Shown.gameObject.AddComponent<TextUIUpdateResponse>();
		R.ToUpdate = Shown;
		R.VarName = property;
		return Shown;
	}

	static string Value(string name) { return InteractionSystem.GetValue(name); }

	[Fact]
	public void LogicOverTwoInputsDrivesTheFormattedText()
	{
		Add<InteractionSystem>("DataCore");
		Variable(Make("Pump"), "Running", "0");
		Variable(Make("Valve"), "Open", "0");
		GameObject Logic = Make("Logic");
		// The format maps raw values to labels: 0 shows as Stopped and 1 as Flowing.
		Variable(Logic, "Output", "0", "|0=Stopped|1=Flowing");
		BasicLogic L = Logic.AddComponent<BasicLogic>();
		L.VariableName = "Output";
		L.ValueIfTrue = "1";
		L.ValueIfFalse = "0";
		L.Comparison = BasicLogic.Expression.and;
		// With and, Output becomes 1 only while both Pump.Running and Valve.Open equal 1.
		L.Conditions = new[] {
			new BasicCondition { Variable = "Pump.Running", Value = "1" },
			new BasicCondition { Variable = "Valve.Open", Value = "1" } };
		Text Shown = Add<Text>("Display");
		TextUIUpdateResponse R = Shown.gameObject.AddComponent<TextUIUpdateResponse>();
		R.ToUpdate = Shown;
		R.VarName = "Logic.Output";
		// Two frames pass before the first read, giving the display its first value.
		Frames(2);
		Assert.Equal("Stopped", Shown.text);

		InteractionSystem.SetValue("Pump.Running", "1");
		Frames(1);
		// Only one input is 1, so and stays false.
		Assert.Equal("Stopped", Shown.text);
		InteractionSystem.SetValue("Valve.Open", "1");
		Frames(1);
		Assert.Equal("Flowing", Shown.text);
		Assert.Equal(Color.black, Shown.color);
	}

	[Fact]
	public void ValuesSetByNameReachEveryDependentAndUnknownNamesChangeNothing()
	{
		Add<InteractionSystem>("DataCore");
		// A .NET numeric format: 12.5 shows as "12.5 rpm" and 0 as "0.0 rpm".
		Variable(Make("Pump"), "Speed", "0", "{0:0.0} rpm");
		DependentVariable Gauge = Make("Gauge").AddComponent<DependentVariable>();
		Gauge.Name = "Speed";
		// Gauge.Speed takes its value from Pump.Speed.
		Gauge.Parent = "Pump.Speed";
		Text Shown = Show("Gauge.Speed");
		GameObject Alarm = Make("Alarm");
		Variable(Alarm, "Stopped", "0");
		CalculatedSharedProperty C = Alarm.AddComponent<CalculatedSharedProperty>();
		C.VariableName = "Stopped";
		C.ValueIfTrue = "1";
		C.SetIfFalse = false;
		// While Gauge.Speed reads "0", Alarm.Stopped is set to 1. With SetIfFalse off, it is never
		// set back.
		C.Conditions = new[] { new BasicCondition { Variable = "Gauge.Speed", Value = "0" } };
		Frames(1);
		Assert.Equal("0.0 rpm", Shown.text);   // the dependent takes its parent's format

		InteractionSystem.SetValue("Pump.Speed", "12.5");
		// No frame is needed: SetValue reaches the dependent and the text at once.
		Assert.Equal("12.5 rpm", Shown.text);
		Assert.Equal("0", Value("Alarm.Stopped"));
		// Passing through 0 sets the alarm, and the move to 3 leaves it set.
		InteractionSystem.SetValue("Pump.Speed", "0");
		InteractionSystem.SetValue("Pump.Speed", "3");
		Assert.Equal("1", Value("Alarm.Stopped"));   // kept: SetIfFalse is off
		Assert.Equal("3.0 rpm", Shown.text);

		// A misspelled name logs an error and leaves every value as it was. Reading that name
		// gives "".
		string Logged = ErrorsOf(() => InteractionSystem.SetValue("Pump.Sped", "9"));
		Assert.Contains("Accessing Invalid Property: Pump.Sped", Logged);
		Assert.Equal("", Value("Pump.Sped"));
		Assert.Equal("3", Value("Pump.Speed"));
		Assert.Equal("3.0 rpm", Shown.text);
	}

	[Fact]
	public void OrNorXorLatchesAndStatesFollowTheButtons()
	{
		Add<InteractionSystem>("DataCore");
		Variable(Make("Start"), "On", "0");
		Variable(Make("Stop"), "On", "0");
		BasicCondition[] Buttons = {
			new BasicCondition { Variable = "Start.On", Value = "1" },
			new BasicCondition { Variable = "Stop.On", Value = "1" } };
		GameObject Logic = Make("Logic");
		// Three BasicLogic components on one object share the same two button conditions. Each
		// writes its own variable, named after its expression (Logic.or, Logic.nor, Logic.xor),
		// and each starts at "-".
		foreach (BasicLogic.Expression E in new[] { BasicLogic.Expression.or, BasicLogic.Expression.nor, BasicLogic.Expression.xor })
		{
			Variable(Logic, E.ToString(), "-");
			BasicLogic L = Logic.AddComponent<BasicLogic>();
			L.VariableName = E.ToString();
			L.Comparison = E;
			L.ValueIfTrue = "1";
			L.ValueIfFalse = "0";
			L.Conditions = Buttons;
		}
		GameObject Lamp = Make("Lamp");
		Variable(Lamp, "State", "Off");
		Variable(Lamp, "Status", "");
		SetResetResponse R = Lamp.AddComponent<SetResetResponse>();
		R.VariableName = "Lamp.State";
		R.SetValue = "On";
		R.ResetValue = "Off";
		R.OnSetVariable = "Start.On";
		R.OnSetValue = "1";
		R.OnResetVariable = "Stop.On";
		R.OnResetValue = "1";
		// Lamp.Status takes the State of a property that equals its target value, and reads
		// Offline when none does.
		MultiInputStateResponse M = Lamp.AddComponent<MultiInputStateResponse>();
		M.WriteProperty = "Lamp.Status";
		M.Properties = new[] {
			new MultiInputStateResponse.MultiInputProperty { Property = "Start.On", TargetValue = "1", State = "Starting" },
			new MultiInputStateResponse.MultiInputProperty { Property = "Stop.On", TargetValue = "1", State = "Stopping" } };
		Frames(1);
		string Seen() { return Value("Logic.or") + Value("Logic.nor") + Value("Logic.xor") + " " + Value("Lamp.State") + " " + Value("Lamp.Status"); }
		// After one frame with no button changed, the logic variables still read their start
		// value.
		Assert.Equal("--- Off Offline", Seen());

		InteractionSystem.SetValue("Start.On", "1");
		Frames(1);
		// With Start 1 and Stop 0: or 1, nor 0, xor 1, and Start sets State to On.
		Assert.Equal("101 On Starting", Seen());
		InteractionSystem.SetValue("Start.On", "0");
		Frames(1);
		Assert.Equal("010 On Offline", Seen());   // latched on
		InteractionSystem.SetValue("Stop.On", "1");
		Frames(1);
		// With Start 0 and Stop 1: or 1, nor 0, xor 1, and Stop resets State to Off.
		Assert.Equal("101 Off Stopping", Seen());
		InteractionSystem.SetValue("Start.On", "1");
		// With both at 1, xor gives 0, with no frame needed.
		Assert.Equal("100 Off Stopping", Seen());   // the later state wins
	}

	[Fact]
	public void PlaybackReplaysThePreloadedSecondUntilStopped()
	{
		InteractionSystem Sys = Add<InteractionSystem>("DataCore");   // Preload: 1 s
		Variable(Make("Pump"), "Speed", "0");
		// Each frame here lasts a quarter second. 5 is set at 0.5 s, 10 at 1.5 s and 20 at 1.75 s,
		// and playback starts at 2 s.
		Frames(2, .25f);
		InteractionSystem.SetValue("Pump.Speed", "5");   // older than the preload when playback starts
		Frames(4, .25f);
		InteractionSystem.SetValue("Pump.Speed", "10");
		Frames(1, .25f);
		InteractionSystem.SetValue("Pump.Speed", "20");
		Frames(1, .25f);

		// Playing back from 1 s, the next three frames land at 1.25, 1.5 and 1.75 s, which hold 5,
		// 10 and 20.
		Sys.StartPlayback();   // from one second ago, in real time
		string Replayed = "";
		for (int i = 0; i < 3; i++)
		{
			Frames(1, .25f);
			Replayed += Value("Pump.Speed") + " ";
		}
		Assert.Equal("5 10 20 ", Replayed);
		InteractionSystem.SetValue("Pump.Speed", "30");   // live, while playing back
		Assert.Equal("20", Value("Pump.Speed"));
		// Get(true) reads the live value, which SetValue keeps updating during playback.
		Assert.Equal("30", InteractionSystem.GetProp("Pump.Speed").Get(true));
		Sys.PlaybackReposition(1f);
		Frames(1, .25f);
		Assert.Equal("5", Value("Pump.Speed"));
		Frames(6, .25f);
		Assert.Equal("30", Value("Pump.Speed"));   // the live value replays in its turn
		InteractionSystem.SetValue("Pump.Speed", "42");

		Sys.StopPlayback();
		Assert.Equal("42", Value("Pump.Speed"));   // the newest value, not the replayed one
		InteractionSystem.SetValue("Pump.Speed", "40");
		Frames(8, .25f);
		Assert.Equal("40", Value("Pump.Speed"));
	}
}
