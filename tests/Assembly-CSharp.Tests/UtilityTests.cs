/*
 * Tests small helpers using only the objects each test adds: named timers that drive GUI fades, UI
 * scaling from screen density, and the flat mesh LineMarking builds along its points. It also
 * covers BindingDetail setting members by name through reflection, MultiKeyDictionary's inner
 * tables and Identity redirect chains. Timer checks call TimerSet.Update after each batch of
 * frames before reading percentages.
 */
using UnityEngine;
using Xunit;

// Utilities: timers and GUI fades, UI scaling, the line-marking mesh, reflection bindings, the two-key dictionary, identities.
public class UtilityTests : EngineTest
{
	/// <summary>
	/// An empty component that owns the bindings; its enabled flag shows a failed binding.
	/// </summary>
	class Binder : MonoBehaviour { }

	[Fact]
	public void TimersDriveAFadeInAndOut()
	{
		TimerSet timers = new TimerSet();
		Timer fade = timers.LinearTiming("popup", 0.5f);
		// Asking again by the same name returns the existing timer, which keeps its 0.5 s
		// duration: it has finished 16 frames in.
		Assert.Same(fade, timers.LinearTiming("popup", 2f));
		// The expected numbers take each frame as 1/30 s: six frames are 0.2 s of the 0.5 s fade,
		// giving alpha 0.4.
		Frames(6);
		timers.Update();
		Assert.True(GUIEffects.FadeIn(fade));
		Assert.Equal(0.4f, GUI.color.a, 2);
		Frames(10);
		timers.Update();
		Assert.True(fade.HasFinished);

		// Reverse runs the finished timer back down over 0.5 s. After 0.2 s its percentage is 1 -
		// 0.4 = 0.6.
		timers.Reverse("popup", 0.5f);
		Frames(6);
		timers.Update();
		Assert.Equal(0.6f, fade.Percentage, 2);
		Frames(10);
		timers.Update();
		Assert.False(GUIEffects.FadeIn(fade));  // faded out
		timers.KillTimer("popup");
		// After KillTimer the name can still be read through the indexer, and the fade reports
		// false.
		Assert.False(GUIEffects.FadeIn(timers["popup"]));

		ReverseLinearTimer down = timers.AddReverse("down", 1f);
		SmoothTimer smooth = timers.AddSmooth("smooth", 1f);
		Frames(15);
		timers.Update();
		// Halfway through 1 s, the reverse timer is at 1 - 0.5 and the smooth one at 0.5.
		Assert.Equal(0.5f, down.Percentage, 2);
		Assert.Equal(0.5f, smooth.Percentage, 2);
		Frames(9);
		timers.Update();
		Assert.Equal(0.2f, down.Percentage, 2);
		// At 0.8 s the reverse timer reads 0.2. The smooth one follows 3t² - 2t³: 1.92 - 1.024 =
		// 0.896.
		Assert.Equal(0.896f, smooth.Percentage, 2);  // eases out
		Frames(7);
		timers.Update();
		Assert.True(down.HasFinished && smooth.HasFinished);
		Assert.Equal(1f, smooth.Percentage);
	}

	[Fact]
	public void UIScalingFollowsTheScreenDensity()
	{
		// 1280x720 at 320 dpi gives a scale of 2, so the GUI works in 640x360 units.
		Host.SetScreen(1280, 720, 320);
		ScaleDetails sd = UIScaling.Scale(100, 50);
		Assert.Equal(2f, sd.Scaling);
		Assert.Equal(640f, sd.ScreenWidth);
		Assert.Equal(360f, sd.ScreenHeight);
		// (110, 60) lies 10 right of and 10 below (100, 50). Doubled that is 20, giving (120, 70).
		Assert.True(GUI.matrix.MultiplyPoint(new Vector3(110, 60, 0)) == new Vector3(120, 70, 0));  // doubled about (100, 50)
		// Offset turns 20 pixels into 10 GUI units.
		Assert.Equal(10f, sd.Offset(20));
		// A slider 100 wide at x 10 (GUI units) spans 20..220 pixels.
		Assert.Equal(0.5f, UIScaling.SliderBarPercentage(sd, 10, 100, 120), 3);
		Assert.Equal(1f, UIScaling.SliderBarPercentage(sd, 10, 100, 220), 3);

		Host.SetScreen(1280, 720, 0);
		// A reported density of 0 leaves the scale at 1.
		Assert.Equal(1f, UIScaling.ScaleDetail().Scaling);
	}

	[Fact]
	public void LineMarkingBuildsAFlatStripAlongItsPoints()
	{
		LineMarking line = Add<LineMarking>("Marking");
		line.Points = new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 2), new Vector3(2, 0, 2) };
		LineMarking single = Add<LineMarking>("Dot");
		single.Points = new[] { Vector3.zero };
		Frames(1);

		Mesh m = line.GetComponent<MeshFilter>().sharedMesh;
		Assert.NotNull(line.GetComponent<MeshRenderer>());
		Vector3[] v = m.vertices;
		Assert.Equal(8, v.Length);  // two edge pairs per segment, 0.2 wide
		Assert.True(v[0] == new Vector3(-0.1f, 0, 0) && v[1] == new Vector3(0.1f, 0, 0));
		Assert.True(v[2] == new Vector3(-0.1f, 0, 2) && v[3] == new Vector3(0.1f, 0, 2));
		// The second segment runs along +x, so its edges are offset ±0.1 in z instead of x.
		Assert.True(v[6] == new Vector3(2, 0, 2.1f) && v[7] == new Vector3(2, 0, 1.9f));
		// The v coordinate is the distance along the line: 0 at the start, 2 after the first
		// segment, 4 at the end.
		Assert.Equal(new[] { 0f, 0f, 2f, 2f, 2f, 2f, 4f, 4f }, System.Array.ConvertAll(m.uv, uv => uv.y));
		Assert.Equal(18, m.triangles.Length);  // each segment, and the joint between them
		Assert.All(m.normals, n => Assert.True(n.y > 0.9f));
		// A single point makes no segment and an empty mesh.
		Assert.Empty(single.GetComponent<MeshFilter>().sharedMesh.vertices);
	}

	[Fact]
	public void BindingSetsAMemberByNameOrDisablesItsOwner()
	{
		Binder owner = Add<Binder>("Binding");
		Identity pump = Add<Identity>("Pump");
		pump.ARDIID = 4;
		BindingDetail id = new BindingDetail { Parent = owner, Target = pump, Property = "ARDIID" };
		id.SetValue("42");
		Assert.Equal(42, pump.ARDIID);
		Assert.Equal("4", id.ErrorValue);  // the value before the first binding
		id.SetValue("fast");
		// "fast" does not parse as an int, and ARDIID becomes 0.
		Assert.Equal(0, pump.ARDIID);

		BindingDetail flag = new BindingDetail { Parent = owner, Target = pump, Property = "Searchable" };
		// "off" reads as false and "Yes" as true.
		flag.SetValue("off");
		Assert.False(pump.Searchable);
		flag.SetValue("Yes");
		Assert.True(pump.Searchable);

		new BindingDetail { Parent = owner, Target = pump, Property = "enabled" }.SetValue("0");
		// Binding enabled turns off the target, not the owner.
		Assert.False(pump.enabled);
		Assert.True(owner.enabled);
		new BindingDetail { Parent = owner, Target = pump, Property = "Speed" }.SetValue("3");
		// Pump has no member named Speed, so the owner is disabled instead.
		Assert.False(owner.enabled);

		// Setting y through position, a struct, still changes the transform.
		BindingReflectionOptions.Get(pump, "transform.position.y").SetValue("2");   // through a struct
		Assert.Equal(2f, pump.transform.position.y);
	}

	[Fact]
	public void MultiKeyDictionaryMakesInnerTablesOnUse()
	{
		MultiKeyDictionary<string, int, string> d = new MultiKeyDictionary<string, int, string>();
		d["pump"][1] = "on";
		Assert.True(d.ContainsKey("pump", 1));
		Assert.False(d.ContainsKey("pump", 2));
		Assert.False(d.ContainsKey("fan", 1));
		Assert.False(d.ContainsKey("fan"));
		// Reading a missing key makes an empty inner table, so "fan" is present afterwards.
		Assert.Empty(d["fan"]);
		Assert.True(d.ContainsKey("fan"));
	}

	[Fact]
	public void IdentityFollowsRedirectsToTheLastOne()
	{
		Identity handle = Add<Identity>("Handle"), valve = Add<Identity>("Valve"), pipe = Add<Identity>("Pipe");
		handle.Redirect = valve.gameObject;
		valve.Redirect = pipe.gameObject;
		// Get and Follow go handle to valve to pipe. A pipe with no redirect returns itself, and
		// an object with no Identity gives null.
		Assert.Same(pipe, Identity.Get(handle.gameObject));
		Assert.Same(pipe, handle.Follow());
		Assert.Same(pipe, pipe.Follow());
		Assert.Null(Identity.Get(Make("Wall")));
	}
}
