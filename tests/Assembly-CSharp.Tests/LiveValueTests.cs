using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using ArdiServerReplacement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Live values: DynamicServerSource keeps the codes that an overlay (or the pin list) bound current from the
// server replacement's data service, while the test edits the values in the server's data file.
public class LiveValueTests : ServerTest
{
	/// <summary>
	/// Set only by StartClient, so every helper that reads Scene needs StartClient (or ScanPump) to
	/// have run first.
	/// </summary>
	ClientScene Scene;

	// Edits the server's data file (read again when it changes) in one write
	void Edit(string pattern, string replacement)
	{
		// The pattern is a regular expression and every match is replaced. A pattern that matches
		// nothing writes the file back unchanged, and the wait that follows then times out.
		File.WriteAllText(DataFile, Regex.Replace(File.ReadAllText(DataFile), pattern, replacement));
	}

	// Sets live values, each "code=value"
	void Points(params string[] values)
	{
		// All values are applied to one copy of the text and written once, so the server sees a
		// single change rather than one per code.
		string Text = File.ReadAllText(DataFile);
		foreach (string V in values)
		{
			string[] CV = V.Split('=');
			// The code goes into the pattern as it stands, so it must hold no regex
			// metacharacters. Only the text between the first and second '=' becomes the value.
			// "^" is literal in a replacement, so "101:12:state=^" writes value="^".
			Text = Regex.Replace(Text, "code=\"" + CV[0] + "\" value=\"[^\"]*\"", "code=\"" + CV[0] + "\" value=\"" + CV[1] + "\"");
		}
		File.WriteAllText(DataFile, Text);
	}

	// The client connected to the server's main site: the first time as the add-server form connects (and keeps
	// the address), later by itself to the last server
	void StartClient(bool firstTime = true)
	{
		Scene = new ClientScene();
		Scene.Server.Passive = true; // no discovery
		// One frame first lets the scene's components run their first frame before Connect is
		// called.
		Frames(1);
		if (firstTime)
			Scene.Server.Connect("admin:secret@" + Server.WebAddress + "/s/main");
		// Both conditions are needed, because live values are only bound once the PropertyDisplay
		// is on Core.
		RunUntil(() => Scene.Server.Connected && Scene.Core.GetComponent<PropertyDisplay>() != null);
		Frames(1);
	}

	// ... with the marker of Pump 101 in view and its live values arrived
	void ScanPump()
	{
		StartClient();
		Scene.ShowMarker(43, new Vector3(0, 0, 1));
		// Waits for the first refresh from the data service, so the rows hold live values rather
		// than the static ones.
		RunUntil(() => Scene.Data.RefreshCount > 0);
	}

	// A row (or other object) of the shown overlays by name, shown or not
	GameObject Row(string name)
	{
		// Returns the match in the first overlay that has one.
		foreach (GameObject O in Scene.Overlays())
			if (Find(O, name) != null)
				return Find(O, name);
		return null;
	}

	static string Value(GameObject row)
	{
		// Throws if the row is null or has no "Value" child with a Text.
		return Find(row, "Value").GetComponent<Text>().text;
	}

	// The pin list's rows shown, and their lines "name: value"
	List<GameObject> PinRows()
	{
		List<GameObject> Rows = new List<GameObject>();
		// Rows are the siblings of the template ToDuplicate. Inactive children, such as a hidden
		// template, are skipped.
		Transform List = Scene.Pins.ToDuplicate.transform.parent;
		for (int i = 0; i < List.childCount; i++)
			if (List.GetChild(i).gameObject.activeSelf)
				Rows.Add(List.GetChild(i).gameObject);
		return Rows;
	}

	List<string> PinLines()
	{
		return PinRows().ConvertAll(R => Find(R, "FieldName").GetComponent<Text>().text + ": " + Value(R));
	}

	static float Y(GameObject row)
	{
		return row.GetComponent<RectTransform>().anchoredPosition.y;
	}

	[Fact]
	public void LiveValuesReachTheOverlayRows()
	{
		Edit("subscriptiontimeout=\"5\"", "subscriptiontimeout=\"60\""); // subscriptions end only when the client ends them
		ScanPump();
		GameObject Pressure = Row("PT-11 - Discharge Pressure"), Run = Row("Run Status");
		Image Lamp = Find(Run, "FGImage").GetComponent<Image>();
		Assert.Equal(1, Server.SubscriptionCount);
		Assert.Contains("101:11:measurement", Scene.Data.DataList.Keys);
		Assert.Equal("4.25 bar", Value(Pressure));
		Assert.Equal("Running", Value(Run));
		// 0x22/255 ≈ 0.133 and 0xCC/255 = 0.8, so this green is (0.133, 0.8, 0.133).
		Assert.Equal(new Color(0x22 / 255f, 0xCC / 255f, 0x22 / 255f), Lamp.color); // the server's colours for property 12

		// With animation on, the new value is eased in from the old one over several frames
		// instead of jumping.
		Scene.Data.AnimateIncoming = true;
		Points("101:11:measurement=5.25", "101:12:state=0");
		RunUntil(() => Value(Pressure) != "4.25 bar");
		Assert.Equal("4.28 bar", Value(Pressure)); // one frame into its second
		Assert.Equal("Stopped", Value(Run));
		Assert.Equal(new Color(0xCC / 255f, 0x22 / 255f, 0x22 / 255f), Lamp.color);
		// By now the 4.25 to 5.25 animation has ended and the text is back to black.
		Frames(30);
		Assert.Equal("5.25 bar", Value(Pressure));
		Assert.Equal(Color.black, Find(Pressure, "Value").GetComponent<Text>().color);

		// "^" is the server's no-data value. The lamp turns grey at 0.9 alpha instead of taking a
		// state colour.
		Points("101:12:state=^");
		RunUntil(() => Value(Run) == "NO DATA");
		Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 0.9f), Lamp.color);

		// Losing the overlay unlinks its values and ends the subscription; seeing the marker again subscribes anew
		Scene.HideMarker(43);
		RunUntil(() => Scene.Overlays().Count == 0);
		// The values are unlinked as soon as the overlay goes, but the server's count drops later,
		// so the two are awaited separately.
		Assert.Empty(Scene.Data.DataList);
		RunUntil(() => Server.SubscriptionCount == 0);
		Scene.ShowMarker(43, new Vector3(0, 0, 1));
		RunUntil(() => Row("Run Status") != null && Value(Row("Run Status")) == "NO DATA"); // "Running" until the live "^"
	}

	[Fact]
	public void DataServiceFullUnreachableOrPausedThenBack()
	{
		ScanPump();
		GameObject Pressure = Row("PT-11 - Discharge Pressure");
		Animator Status = Scene.Data.ButtonAnimator;
		Assert.True(Status.GetBool("Subscribed"));

		// Full: it subscribes again every 5 s until there is room
		Edit("subscriberlimit=\"25\"", "subscriberlimit=\"0\"");
		// Reconnect forces a new subscription, which meets the limit of 0 and is refused.
		Scene.Data.Reconnect();
		RunUntil(() => Scene.Data.Stat == DynamicServerSource.Status.Full && Status.GetBool("Full"));
		Assert.False(Status.GetBool("Subscribed"));
		Edit("subscriberlimit=\"0\"", "subscriberlimit=\"25\"");
		// The value is changed after the limit is lifted, so 7.00 bar can only come from the
		// renewed subscription.
		Points("101:11:measurement=7");
		RunUntil(() => Value(Pressure) == "7.00 bar");
		Assert.True(Status.GetBool("Subscribed"));
		Assert.False(Status.GetBool("Full"));

		// Unreachable: Error, not subscribed; back when the server is back on its ports
		int WebPort = Server.WebPort, DataPort = Server.DataPort;
		Server.Stop();
		RunUntil(() => Scene.Data.Stat == DynamicServerSource.Status.Error && !Status.GetBool("Subscribed"));
		Assert.False(Status.GetBool("Full"));
		// Written while the server is down, so 8.00 bar proves the client resubscribed to the
		// restarted server.
		Points("101:11:measurement=8");
		Server = new ReplacementServer(DataFile, WebPort, DataPort, -1);
		Server.Start();
		RunUntil(() => Value(Pressure) == "8.00 bar");

		// Suspended: nothing arrives until it resumes
		DynamicServerSource.Suspend();
		Points("101:11:measurement=9");
		Stopwatch Clock = Stopwatch.StartNew();
		// Two real seconds with a new value waiting. The text still showing 8.00 bar proves
		// nothing was taken in while suspended.
		RunUntil(() => Clock.Elapsed.TotalSeconds > 2);
		Assert.Equal("8.00 bar", Value(Pressure));
		DynamicServerSource.Resume();
		RunUntil(() => Value(Pressure) == "9.00 bar");
	}

	[Fact]
	public void WithoutAServerComponentTheDataSourceWaitsQuietly()
	{
		// Only a DynamicServerSource on DataCore, with no server component in the scene.
		new GameObject("DataCore").AddComponent<DynamicServerSource>();
		Assert.Empty(ErrorsOf(() => Frames(3)));
	}

	[Fact]
	public void AnAlertGoingActiveShowsItsRowIconAndSound()
	{
		// The codes with -1 are alerts. Both start inactive so the scan shows no alert.
		Points("101:-1:7=0", "200:-1:9=0"); // no alert active at the scan
		ScanPump();
		GameObject LowFlow = Row("Alert 8"), Header = Row("Alert Sep.");
		IconList Icons = Scene.Overlays()[0].GetComponentInChildren<IconList>();
		Assert.False(LowFlow.activeSelf);
		Assert.False(Icons.AlertObject.activeSelf);
		// The user opens and closes the alerts: their rows start, and respond from then on, shown or not
		CollapsibleSet Alerts = Header.GetComponent<CollapsibleSet>();
		// Opening and closing once starts the alert rows. A row that was never opened would not
		// respond to its alert.
		Alerts.Toggle();
		Frames(1);
		Alerts.Toggle();
		Assert.False(LowFlow.activeSelf);

		Points("101:-1:8=1");
		RunUntil(() => Icons.AlertObject.activeSelf);
		Assert.True(LowFlow.activeSelf);
		Assert.True(LowFlow.GetComponent<Animator>().GetBool("Active"));
		// A higher anchored y is nearer the top.
		Assert.True(Y(LowFlow) > Y(Header)); // moved up to the top
		Assert.True(Icons.AudioPlayer.isPlaying);
		Assert.Equal("http://" + Server.WebAddress + "/s/main/activealerts/101", Icons.AlertObject.GetComponent<URLButton>().URL);

		Points("101:-1:8=0");
		RunUntil(() => !Icons.AlertObject.activeSelf);
		Assert.False(LowFlow.GetComponent<Animator>().GetBool("Active"));
		Assert.True(Y(LowFlow) < Y(Header)); // back in its place under the alerts heading

		// One going active while the alerts are open stays when they close
		GameObject HighPressure = Row("Alert 7");
		Alerts.Toggle();
		Points("101:-1:7=1");
		RunUntil(() => Y(HighPressure) > Y(Header));
		Alerts.Toggle();
		Assert.True(HighPressure.activeSelf);
	}

	[Fact]
	public void PinnedValuesStayLiveAndComeBackAfterReconnecting()
	{
		ScanPump();
		// Pin order sets list order, so the pressure is the first line.
		Find(Row("PT-11 - Discharge Pressure"), "PinButton").GetComponent<PinThis>().PinProperty();
		Find(Row("Run Status"), "PinButton").GetComponent<PinThis>().PinProperty();
		Frames(1);
		Assert.True(Scene.Pins.IsOpen);
		Assert.Equal(new[] { "Pump 101 PT-11 - Discharge Pressure: 4.25 bar", "Pump 101 Run Status: Running" }, PinLines());
		Points("101:11:measurement=6.5");
		RunUntil(() => PinLines()[0] == "Pump 101 PT-11 - Discharge Pressure: 6.50 bar");

		// Unpinning removes the row; the one under it moves up
		GameObject First = PinRows()[0], Second = PinRows()[1];
		// Taken before unpinning, so the second row can be checked to take the first one's place.
		Vector3 Top = First.transform.localPosition;
		Find(First, "InfoButton").GetComponent<PinThis>().UnpinProperty();
		Frames(1);
		Assert.Equal(new[] { "Pump 101 Run Status: Running" }, PinLines());
		Assert.Equal(Top, Second.transform.localPosition);
		// The key is the server's web URL with every '.' removed plus "PinCount", so each server
		// keeps its own pins.
		Assert.Equal(1, PlayerPrefs.GetInt(Scene.Server.WebServerURL.Replace(".", "") + "PinCount", 0)); // saved per server

		// The next start connects to the same server and brings the pin back, live
		Host.Clear();
		FreshStart();
		StartClient(false);
		// Changed after the restart, so "Stopped" shows the restored pin is live rather than a
		// saved value.
		Points("101:12:state=0");
		RunUntil(() => PinLines().Count == 1 && PinLines()[0] == "Pump 101 Run Status: Stopped");

		// Rescanning from the pin closes the list and opens its asset
		Find(PinRows()[0], "RescanButton").GetComponent<PerformFakeScan>().FakeScan();
		RunUntil(() => Row("Run Status") != null && Value(Row("Run Status")) == "Stopped");
		Assert.Contains("Pump 101", Scene.OverlayLines());
		Assert.False(Scene.Pins.IsOpen);

		// Another site shows its own pins (none)
		Scene.Server.Connect("admin:secret@" + Server.WebAddress + "/s/north");
		RunUntil(() => Scene.Server.Connected && Scene.Server.WebServerURL.EndsWith("/s/north"));
		Frames(1);
		Assert.Empty(PinRows());
	}
}
