/*
 * Runs a ClientScene against the in-process server from ServerTest and checks what its AR overlays
 * show. Markers are shown and hidden in front of the camera with ShowMarker and HideMarker, or
 * assets are opened by id with MultiTagger.FalseScanID. View waits for an overlay's visible page,
 * and Lines flattens it to text so whole panels can be compared. Tests edit DataFile mid-run to
 * change what the server answers, then scan again. The Scene field is set by each test, through
 * Connect or directly, before any helper that reads it.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using ArdiServerReplacement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Scanning markers and the asset overlay: the example's scene against the server replacement (in-process).
public class ScanTests : ServerTest
{
	/// <summary>
	/// A point straight ahead; tests add Vector3.right or small x offsets to place a second marker
	/// or to move one.
	/// </summary>
	static readonly Vector3 Ahead = new Vector3(0, 0, 1);
	/// <summary>
	/// The hazard icon lines that end Pump 101's pages, shared by several expected lists.
	/// </summary>
	static readonly string[] Icons = { "(icon) AlertIcon", "(icon) UpstreamAlertIcon", "(icon) IsolationIcon (grey)", "(icon) ZeroEnergyIcon (red)" };
	ClientScene Scene;

	/// <summary>
	/// The server's web address with the login and the /s/main path that the data file serves.
	/// </summary>
	string Address { get { return "admin:secret@" + Server.WebAddress + "/s/main"; } }

	void Connect()
	{
		Scene = new ClientScene();
		Scene.Server.WebServerURL = Address;
		// Connected alone is not enough; the tests also wait for Core's PropertyDisplay before
		// showing markers.
		RunUntil(() => Scene.Server.Connected && Scene.Core.GetComponent<PropertyDisplay>() != null);
	}

	// The view an overlay shows for a marker (or an asset opened by id), other than Loading; null if none
	GameObject ViewOf(string tag)
	{
		// An overlay matches when its Original's ARTagInfo has the tag as MarkerID or as ARDIID,
		// so both marker numbers and asset ids work; the first active child not named Loading is
		// the view.
		foreach (GameObject O in Scene.Overlays())
		{
			AROverlayInstance I = O.GetComponent<AROverlayInstance>();
			ARTagInfo T = I != null && I.Original != null ? I.Original.GetComponent<ARTagInfo>() : null;
			if (T != null && (T.MarkerID.ToString() == tag || T.ARDIID == tag))
				for (int i = 0; i < O.transform.childCount; i++)
					if (O.transform.GetChild(i).gameObject.activeSelf && !O.transform.GetChild(i).name.StartsWith("Loading"))
						return O.transform.GetChild(i).gameObject;
		}
		return null;
	}

	GameObject View(string tag)
	{
		GameObject V = null;
		Frames(1);
		// Repeats until a page other than Loading is active for the tag.
		RunUntil(() => (V = ViewOf(tag)) != null);
		Frames(2); // the rows' responses start
		return V;
	}

	string[] Lines(GameObject view)
	{
		// Lines reads from the overlay object, the view's parent.
		return Scene.OverlayLines(view.transform.parent.gameObject).ToArray();
	}

	static T In<T>(GameObject root, string name) where T : Component
	{
		// Inactive components count, and First throws when none has the name, failing the test at
		// that point.
		return root.GetComponentsInChildren<T>(true).First(C => C.name == name);
	}

	static T Row<T>(GameObject view, string row, string name) where T : Component
	{
		// Only active rows under Details are searched, so a hidden row of that name is skipped,
		// and null comes back when none matches.
		Transform Details = In<Transform>(view, "Details");
		for (int i = 0; i < Details.childCount; i++)
			if (Details.GetChild(i).name == row && Details.GetChild(i).gameObject.activeSelf)
				return In<T>(Details.GetChild(i).gameObject, name);
		return null;
	}

	// A heading row's component (a group's CollapsibleSet, a "From ..." PerformFakeScan) by its title
	static T Heading<T>(GameObject view, string title) where T : Component
	{
		// Picks the first component whose first child Text reads title; the empty title picks the
		// untitled group.
		return view.GetComponentsInChildren<T>().First(C => C.gameObject.GetComponentInChildren<Text>()?.text == title);
	}

	static void Press(KeyCode key)
	{
		// The key is held for one frame and released for one.
		Host.SetKey(key, true);
		Frames(1);
		Host.SetKey(key, false);
		Frames(1);
	}

	[Fact]
	public void AMarkerShowsItsAssetInEachDisplayMode()
	{
		Scene = new ClientScene(); // not connected: a marker is just a marker
		Scene.Server.Passive = true;
		Frames(2);
		Scene.ShowMarker(99, Ahead);
		// Unconnected, only the marker number is shown.
		Assert.Equal(new[] { "Marker 99" }, Lines(View("99")));

		Scene.Server.Connect(Address);
		RunUntil(() => Scene.Server.Connected && Scene.Core.GetComponent<PropertyDisplay>() != null);
		Scene.ShowMarker(43, Ahead);
		GameObject Info = View("43");
		// The rows are checked only after the data has refreshed at least once.
		RunUntil(() => Scene.Data.RefreshCount > 0);
		Frames(1);
		// In Lines' output, bracketed lines are headings and indented ones are rows; "[]" is the
		// untitled group, used as Below further down.
		Assert.Equal(new[] { "Pump 101", "Site A Building 1", "  P-101",
			"  Tank Overflow: Tank 200", "  High Discharge Pressure PAH-11", "[Alerts]", // active alerts go first
			"[Measured Here]", "  Bearing Temperature: Unknown (Isolation)", "  Motor Current: NO DATA",
			"  Discharge Pressure PT-11: 4.25 bar", "  Control Mode: Auto", "  Run Status: Running",
			"[Diagnostics]", "[Valves]", "[]", "[From Tank 200]", "[From Centrifugal Pump Template]", "[From MCC 400]", "[From Plant Historian]",
			"[Properties]", "  Controller IP: 10.0.0.21", "  Open Work Orders WO", "  Manufacturer: Acme Pumps", "  Hazards: 2 icons",
			"  Notes: Seal replaced 2019. Inspect monthly.", "  Supplied By Power: MCC 400", "  Maintenance Log", "  Datasheet" }.Concat(Icons),
			Lines(Info));
		Assert.Equal(new Color(0x22 / 255f, 0xCC / 255f, 0x22 / 255f), Row<Image>(Info, "Run Status", "FGImage").color); // server's colours
		Assert.Equal(new Color(0.8f, 0.2f, 0.2f), Row<Text>(Info, "Work Orders", "FieldName").color);              // STATUSPAGE alerting
		Image[] Warnings = Row<Transform>(Info, "Hazards", "Icons").gameObject.GetComponentsInChildren<Image>();
		RunUntil(() => Warnings.All(W => W.sprite != null)); // icons from /media/warnings/
		// The link opened from the second hazard icon carries the scene's AuthCode in its query.
		Warnings[1].GetComponent<URLButton>().OpenURL();
		Assert.Equal("http://" + Server.WebAddress + "/s/main/media/warnings/Hot%20Surface?apicode=" + Scene.Server.AuthCode, Host.LastURL);

		// The laid-out rows start under the tag box; groups open and close, moving the rows below
		RectTransform Tag = In<RectTransform>(Info, "TAG(Clone)"), Below = Heading<CollapsibleSet>(Info, "").GetComponent<RectTransform>();
		// The first row, Alert 9, sits 5 units under the bottom of the tag box.
		Assert.Equal(Tag.anchoredPosition.y - Tag.rect.height - 5, In<RectTransform>(Info, "Alert 9").anchoredPosition.y);
		float Y = Below.anchoredPosition.y;
		Heading<CollapsibleSet>(Info, "Valves").Toggle();
		Heading<CollapsibleSet>(Info, "Diagnostics").Toggle();
		// Opening Valves and Diagnostics pushes the untitled group down by 130 in all.
		Assert.Equal(Y - 130, Below.anchoredPosition.y);
		Assert.Contains("  Discharge Valve: Open", Lines(Info));
		Assert.Contains("  Fault Code: Seal Leak", Lines(Info));
		Heading<CollapsibleSet>(Info, "Alerts").Toggle();
		Assert.Contains("  Breaker Trip: MCC-400 Main MCC", Lines(Info));
		Heading<CollapsibleSet>(Info, "Alerts").Toggle(); // closed: the active alerts stay
		Assert.DoesNotContain("  Breaker Trip: MCC-400 Main MCC", Lines(Info));
		Assert.Contains("  High Discharge Pressure PAH-11", Lines(Info));

		// In ident mode the location shows only its name lines, and marker mode shows the marker
		// number even when connected.
		Scene.Mode.CurrentMode = ARMode.ModeType.ident;
		Scene.ShowMarker(44, Ahead);
		Assert.Equal(new[] { "Building 1", "Site A", "Main process building" }, Lines(View("44")));
		Scene.Mode.CurrentMode = ARMode.ModeType.marker;
		Scene.ShowMarker(13, Ahead);
		Assert.Equal(new[] { "Marker 13" }, Lines(View("13")));

		// An enum range of two-digit values
		File.WriteAllText(DataFile, File.ReadAllText(DataFile).Replace("node=\"value\" enum=\"0=Closed^1=Open^2-5", "value=\"12\" enum=\"0=Closed^1=Open^2-15"));
		Scene.Mode.CurrentMode = ARMode.ModeType.info;
		// Opens asset 101 by id, which ViewOf finds through ARDIID.
		MultiTagger.FalseScanID("101");
		Info = View("101");
		Heading<CollapsibleSet>(Info, "Valves").Toggle();
		// Value 12 now falls in the widened 2-15 range, and the valve row reads Travelling.
		Assert.Contains("  Discharge Valve: Travelling", Lines(Info));
	}

	[Fact]
	public void AMarkerSharedBySeveralAssetsOffersThemAll()
	{
		Connect();
		Scene.ShowMarker(42, Ahead); // in view: a pointer per asset, the one with ARDISTANCE at its offset
		RunUntil(() => Scene.Overlays().Count == 2);
		Frames(1);
		Assert.Equal(new[] { "Pump 102", "Pump 101" }, Scene.OverlayLines());
		GameObject P102 = Scene.Overlays()[0], P101 = Scene.Overlays()[1];
		// Pump 102's pointer sits more than 50 units to the right of Pump 101's.
		Assert.True(P102.transform.position.x > P101.transform.position.x + 50);

		// Pressing a pointer opens that asset's details.
		P102.GetComponentInChildren<PerformFakeScan>().FakeScan();
		GameObject Pump = View("102");
		Assert.Equal("Pump 102", Lines(Pump)[0]);
		// From the sixth line on, Pump 102 shows blue isolation and zero-energy icons in place of
		// Pump 101's.
		Assert.Equal(new[] { "(icon) IsolationIcon (blue)", "(icon) ZeroEnergyIcon (blue)" }, Lines(Pump).Skip(5));

		Scene.HideMarker(42); // out of view: back to the marker gives the list
		// Going back with the marker out of view lists the assets sharing it, rather than a
		// pointer each.
		In<HistoryGoBack>(Pump, "Back").GoBack();
		GameObject List = View("42");
		Assert.Equal(new[] { "Several assets carry this marker", "[Pump 101]", "[Pump 102]" }, Lines(List));
		// The list's first entry, Pump 101, opens that asset.
		List.GetComponentsInChildren<PerformFakeScan>()[0].FakeScan();
		Assert.Equal("Pump 101", Lines(View("101"))[0]);

		// A third asset on the marker, in view: a pointer for Pump 102 and a list of the other two
		File.WriteAllText(DataFile, File.ReadAllText(DataFile).Replace("assets=\"101 102\"", "assets=\"101 102 200\""));
		Frames(100); // the old overlay has gone
		Scene.ShowMarker(42, Ahead);
		Assert.Equal(new[] { "Several assets carry this marker", "[Pump 101]", "[Tank 200]" }, Lines(View("42")));
	}

	[Fact]
	public void UnknownMarkersAndServerErrorsShowInTheirPanels()
	{
		Connect();
		Scene.ShowMarker(13, Ahead);
		// A retired marker shows the server's error text, and the Loading page is gone.
		Assert.Equal(new[] { "Error", "Marker 13 has been retired (Tag # 13)" }, Lines(View("13"))); // no "Loading..." left
		Scene.ShowMarker(99, Ahead);
		Assert.Equal(new[] { "Marker 99" }, Lines(View("99")));
		MultiTagger.FalseScanID("999");
		// An unknown asset id shows a not-found message in the Message text.
		Assert.Equal("Asset 999 was not found (Tag # 999)", In<Text>(View("999"), "Message").text);

		Scene.HideMarker(13);
		Scene.HideMarker(99);
		Frames(2);
		Assert.Null(ViewOf("13"));     // a bad scan goes as soon as it is lost
		Assert.NotNull(ViewOf("99"));  // others linger
		Frames(100);
		// After 100 frames the lingering overlay has gone too.
		Assert.Null(ViewOf("99"));

		// Removing the user entry makes the server ask for a login.
		File.WriteAllText(DataFile, File.ReadAllText(DataFile).Replace("<user name=\"admin\" password=\"secret\"/>", ""));
		Scene.ShowMarker(43, Ahead);
		Assert.StartsWith("This ARDI server requires a username and password", In<Text>(View("43"), "Message").text);
		// Renaming the site away from main leaves the scene's /s/main address without a proper
		// answer.
		File.WriteAllText(DataFile, File.ReadAllText(DataFile).Replace("url=\"main\"", "url=\"central\""));
		Scene.ShowMarker(44, Ahead);
		Assert.StartsWith("Your server did not respond correctly", In<Text>(View("44"), "Message").text);
	}

	[Fact]
	public void AssetsOpenByIdAndHistoryGoesBack()
	{
		Connect();
		Scene.ShowMarker(44, Ahead); // a location: its relationships
		GameObject Building = View("44");
		Assert.Equal(new[] { "Building 1", "Site A", "[Location]", "  This contains: Pump 101", "  This contains: Pump 102",
			"(icon) IsolationIcon (red)", "(icon) ZeroEnergyIcon (red)" }, Lines(Building));

		Building.GetComponentInChildren<PerformFakeScan>().FakeScan();
		GameObject Pump = View("101");
		// The Power row's button follows an asset reference to MCC 400.
		Row<PerformFakeScan>(Pump, "Power - Supplied By", "Button").FakeScan(); // asset reference
		Assert.Equal(new[] { "MCC 400", "Site A Electrical Room" }, Lines(View("400")).Take(2));
		// Back goes through the history in reverse order of opening: MCC 400 returns to Pump 101,
		// then Tank 200 and 101 lead back to Building 1.
		In<HistoryGoBack>(View("400"), "Back").GoBack();
		Pump = View("101");
		Heading<PerformFakeScan>(Pump, "From Tank 200").FakeScan();
		Assert.Equal("Tank 200", Lines(View("200"))[0]);
		In<HistoryGoBack>(View("200"), "Back").GoBack();
		In<HistoryGoBack>(View("101"), "Back").GoBack();
		Assert.Equal("Building 1", Lines(View("44"))[0]);

		// Keys: Space scans the debugging tag; Escape closes a panel, then the scan, then releases its lock, then quits
		Press(KeyCode.Space);
		// Space shows marker 43, Pump 101's tag.
		Assert.Equal("Pump 101", Lines(View("43"))[0]);
		Scene.Toggles.ToggleTo("Recent");
		Press(KeyCode.Escape);
		// The first Escape closes only the Recent panel, leaving the scan up.
		Assert.False(Scene.Recent.IsOpen);
		Assert.NotNull(ViewOf("43"));
		Press(KeyCode.Escape);
		Assert.Null(ViewOf("43"));
		Press(KeyCode.Escape);
		Assert.False(Host.QuitRequested);
		Press(KeyCode.Escape);
		Assert.True(Host.QuitRequested);
	}

	[Fact]
	public void TheOverlayPagesSwitchBetweenDetailsRelationshipsAndMedia()
	{
		Connect();
		Scene.ShowMarker(43, Ahead);
		// Relationships swaps the details for the location, power and process links.
		In<ToggleInfoType>(View("43"), "Relationships").ToggleRelationships();
		GameObject Page = View("43");
		Assert.Equal(new[] { "Pump 101", "Site A Building 1", "[Location]", "  This is located in: Building 1", "[Power]",
			"  This is powered by: MCC 400", "[Process]", "  This feeds: Tank 200" }.Concat(Icons), Lines(Page));

		In<ToggleInfoType>(Page, "Media").ToggleMenu();
		Page = View("43");
		// Media lists the asset's documents under the header lines.
		Assert.Equal(new[] { "Pump 101", "Site A Building 1", "  Operating Manual", "  Photo", "  Vendor Page" }.Concat(Icons), Lines(Page));

		In<ToggleInfoType>(Page, "Media").ToggleMenu(); // the same page again: back to the details
		Assert.Equal("  P-101", Lines(View("43"))[2]);

		// A second marker beside the first shows Building 1, which has no media.
		Scene.ShowMarker(44, Ahead + Vector3.right);
		In<ToggleInfoType>(View("44"), "Media").ToggleMenu();
		Assert.Equal("  No Media Available", Lines(View("44"))[2]);
	}

	[Fact]
	public void LockedOverlaysStayWhereTheyAreAndOthersLinger()
	{
		Connect();
		Scene.ShowMarker(43, Ahead);
		RunUntil(() => Scene.Overlays().Count > 0 && Scene.Overlays()[0].transform.childCount > 0);
		GameObject Overlay = Scene.Overlays()[0];
		// Locking while the overlay still loads locks marker 43 in MultiTagger and carries over to
		// the loaded view's lock.
		In<ToggleLoadingLock>(Overlay, "Lock").Toggle(); // locked while loading
		Assert.True(MultiTagger.Locked(43));
		GameObject Info = View("43");
		Assert.True(In<ToggleLock>(Info, "Lock").Locked);
		// The panel shows this tint while locked.
		Assert.Equal(new Color(1.0f, 0.9f, 0.9f, 0.95f), In<Image>(Info, "Panel").color);
		float X = Overlay.transform.position.x;
		Scene.ShowMarker(43, Ahead + new Vector3(0.2f, 0, 0));
		Frames(2);
		Assert.Equal(X, Overlay.transform.position.x); // stays in place

		In<ToggleLock>(Info, "Lock").Toggle(); // unlocked in view: follows the marker again
		Frames(2);
		Assert.True(Overlay.transform.position.x > X);
		In<ToggleLock>(Info, "Lock").Toggle(); // locked after loading: stays when the marker goes
		Scene.HideMarker(43);
		// 120 frames is longer than the 100 after which unlocked overlays had gone above, so only
		// the lock keeps this one.
		Frames(120);
		Assert.Same(Info, ViewOf("43"));
		In<ToggleLock>(Info, "Lock").Toggle(); // unlocked out of view: it goes
		Frames(1);
		Assert.Null(ViewOf("43"));

		Scene.ShowMarker(44, Ahead);
		GameObject Building = View("44");
		Scene.HideMarker(44);
		// 60 frames is within the linger time, so showing the marker again reuses the same
		// overlay.
		Frames(60);
		Scene.ShowMarker(44, Ahead); // back within the linger time: the same overlay
		Frames(1);
		Assert.Same(Building, ViewOf("44"));
		Scene.HideMarker(44);
		Frames(100);
		Assert.Null(ViewOf("44"));
	}

	// The location pointers shown once no overlay is loading
	int Pointers()
	{
		// An overlay still loading holds a ToggleLoadingLock, so counting waits until none is
		// left, inactive ones included.
		RunUntil(() => Scene.Canvas.GetComponentsInChildren<ToggleLoadingLock>(true).Length == 0);
		Frames(1);
		// Pointers are the overlays whose names start with Base Position.
		return Scene.Overlays().Count(O => O.name.StartsWith("Base Position"));
	}

	[Fact]
	public void ChangingTheDisplayModeReloadsTheOverlays()
	{
		Connect();
		Scene.ShowMarker(43, Ahead);
		Scene.ShowMarker(42, Ahead + Vector3.right); // a pointer each for Pump 101 and Pump 102
		Assert.Equal("  P-101", Lines(View("43"))[2]);
		Assert.Equal(2, Pointers());
		Scene.ScanMode.NextScanMode();
		Assert.Equal("Identify Assets", Scene.ScanMode.Txt.text);
		// Identify Assets shows the asset description in place of the details, and the pointers
		// stay.
		Assert.Equal(new[] { "Pump 101", "Site A Building 1", "P-101 - Main cooling water pump" }, Lines(View("43")));
		Assert.Equal(2, Pointers());
		// The next AR mode shows only the marker number, with no pointers.
		Scene.ModeChanger.NextARMode();
		Assert.Equal(new[] { "Marker 43" }, Lines(View("43")));
		Assert.Equal(0, Pointers());
		Scene.ScanMode.NextScanMode();
		Assert.Equal("Normal Scan", Scene.ScanMode.Txt.text);
		Assert.Equal("  P-101", Lines(View("43"))[2]);
		Assert.Equal(2, Pointers());
		Assert.Equal(3, Scene.Overlays().Count); // 43's and the pointers (42's own list is hidden)
	}
}
