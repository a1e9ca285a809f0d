using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SharedPropertyTests : EngineTest
{
	static SharedVariable Variable(GameObject G, string name, string value, string format = null)
	{
		SharedVariable V = G.AddComponent<SharedVariable>();
		V.Name = name;
		V.Value = value;
		V.Format = format;
		return V;
	}

	[Fact]
	public void LogicOverTwoInputsDrivesTheFormattedText()
	{
		Add<InteractionSystem>("DataCore");
		Variable(Make("Pump"), "Running", "0");
		Variable(Make("Valve"), "Open", "0");
		GameObject Logic = Make("Logic");
		Variable(Logic, "Output", "0", "|0=Stopped|1=Flowing");
		BasicLogic L = Logic.AddComponent<BasicLogic>();
		L.VariableName = "Output";
		L.ValueIfTrue = "1";
		L.ValueIfFalse = "0";
		L.Comparison = BasicLogic.Expression.and;
		L.Conditions = new[] {
			new BasicCondition { Variable = "Pump.Running", Value = "1" },
			new BasicCondition { Variable = "Valve.Open", Value = "1" } };
		Text Shown = Add<Text>("Display");
		TextUIUpdateResponse R = Shown.gameObject.AddComponent<TextUIUpdateResponse>();
		R.ToUpdate = Shown;
		R.VarName = "Logic.Output";
		Frames(2);
		Assert.Equal("Stopped", Shown.text);

		InteractionSystem.SetValue("Pump.Running", "1");
		Frames(1);
		Assert.Equal("Stopped", Shown.text);
		InteractionSystem.SetValue("Valve.Open", "1");
		Frames(1);
		Assert.Equal("Flowing", Shown.text);
		Assert.Equal(Color.black, Shown.color);
	}
}
