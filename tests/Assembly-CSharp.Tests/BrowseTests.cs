/*
 * These tests drive a fresh ClientScene against the test server and check three kinds of result:
 * how many requests the server logged, the text of visible labels on overlays and list rows, and
 * the URL last handed to the browser. Edit rewrites the server's data file between steps, and each
 * test relies on the next request seeing the change. Connect must run before any helper that
 * touches Scene. RunUntil, Frames and Wait step frames until a background reply has been applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using ArdiServerReplacement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Search, recent scans, the site map, web links and web images: through the client's scene (ClientScene)
// connected to the server replacement's main site.
public class BrowseTests : ServerTest
{
	/// <summary>
	/// Collects every line the server logs during a test. It is read only through Requests.
	/// </summary>
	readonly StringWriter RequestLog = new StringWriter();
	readonly TextWriter Log;
	/// <summary>
	/// Null until Connect; Code, Type, Showing and every panel check go through it.
	/// </summary>
	ClientScene Scene;

	public BrowseTests()
	{
		Log = TextWriter.Synchronized(RequestLog);
		// Set here, before any test connects, so the first request is already counted.
		Server.Log = Log;
	}

	void Edit(string from, string to)
	{
		string Text = File.ReadAllText(DataFile);
		// A from-text that is not in the file fails here, instead of leaving the data unchanged
		// and letting later checks pass or fail for the wrong reason. Replace changes every
		// occurrence, not only the first.
		Assert.Contains(from, Text);
		File.WriteAllText(DataFile, Text.Replace(from, to));
	}

	// Requests the server has answered whose target contains the text
	int Requests(string part)
	{
		// The server writes from its own threads through the synchronized wrapper, so this read
		// locks that same wrapper. The match is on a substring, so "/api/search" counts every
		// search while "/api/search?q=PUMP&apicode=" counts one exact query.
		lock (Log)
			return RequestLog.ToString().Split('\n').Count(l => l.StartsWith("web ") && l.Contains(part));
	}

	void Connect(string site = "main")
	{
		Scene = new ClientScene();
		Scene.Server.WebServerURL = "admin:secret@" + Server.WebAddress + "/s/" + site;
		// Waits for the PropertyDisplay on Core as well as the connection, so that tests do not
		// open assets before the scene can show them.
		RunUntil(() => Scene.Server.Connected && Scene.Core.GetComponent<PropertyDisplay>() != null);
	}

	string Web { get { return "http://" + Server.WebAddress + "/s/main"; } }

	// "?apicode=..." as the client signs links
	string Code { get { return Scene.Server.Sign(string.Empty); } }

	// Opens an asset as a search result, recent scan or link would, and returns the overlay showing it
	GameObject Open(string id, string name)
	{
		MultiTagger.FalseScanID(id);
		return Showing(name);
	}

	GameObject Showing(string name)
	{
		GameObject Shown = null;
		// One frame first, so the overlay the scan creates exists before the search starts; the
		// first visible overlay whose Heading matches is returned.
		Frames(1);
		RunUntil(() => (Shown = Scene.Overlays().FirstOrDefault(O => Label(O, "Heading") == name)) != null);
		return Shown;
	}

	static string Label(GameObject root, string name)
	{
		GameObject G = Find(root, name);
		// Null for a missing or hidden label. This lets tests tell a hidden label from an empty
		// one, such as the empty label on the asset's own map pointer.
		return G != null && G.activeInHierarchy ? G.GetComponent<Text>().text : null;
	}

	// The rows a list panel shows
	static List<GameObject> Rows(Component panel)
	{
		Transform I = Find(panel.gameObject, "Interior").transform;
		// Only activeSelf children count, so hidden rows left in the panel are skipped; the order
		// is sibling order, which the newest-first checks depend on.
		return Enumerable.Range(0, I.childCount).Select(i => I.GetChild(i).gameObject).Where(G => G.activeSelf).ToList();
	}

	// Clicks a URLButton: what the browser was asked to open
	static string Click(GameObject button)
	{
		button.GetComponent<URLButton>().OpenURL();
		return Host.LastURL;
	}

	// Runs frames for some seconds of game time, giving the background requests wall time too
	static void Wait(float seconds)
	{
		// Each pass counts 1/30 s, so Wait(1) runs about 30 frames. The short sleep gives the
		// request threads real time to finish between frames.
		for (float t = 0; t < seconds; t += 1f / 30f)
		{
			Host.Frame();
			Thread.Sleep(3);
		}
	}

	void Type(string text)
	{
		Scene.Search.SearchIn.text = text;
		// The handler is called directly with the same text, as the field's event would call it.
		Scene.Search.SetSearch(text); // the input field's change event
	}

	static void Near(Vector2 expected, Vector2 actual)
	{
		// Compares within 0.01 in length, because layout positions come from float arithmetic.
		Assert.True((expected - actual).magnitude < 0.01f, "expected " + expected + ", got " + actual);
	}

	[Fact]
	public void SearchRunsAfterTypingStopsListsMatchesAndOpensTheChosenOne()
	{
		Connect();
		Scene.Toggles.ToggleTo("Search");
		Type("p");
		// Six frames are less than the delay, so "p" is never sent: typing "PUMP" restarts the
		// wait, and exactly one request for PUMP is made later.
		Frames(6);
		Type("PUMP");
		Frames(9); // 0.3 s after the last change
		Assert.Equal(0, Requests("/api/search"));

		RunUntil(() => Rows(Scene.Search).Count == 3);
		Assert.Equal(1, Requests("/s/main/api/search?q=PUMP&apicode="));
		// Location labels end with a space, hence the trailing blanks in the expected texts.
		Assert.Equal(new[] { "Pump 101 / Site A Building 1 ", "Pump 102 / Site A Building 1 ", "Centrifugal Pump Template / Templates " },
			Rows(Scene.Search).Select(R => Label(R, "FullName") + " / " + Label(R, "Location")));

		Type("");
		Frames(12);
		Assert.Empty(Rows(Scene.Search));
		// Clearing the text empties the list without sending another search.
		Assert.Equal(1, Requests("/api/search"));

		Type("102");
		RunUntil(() => Rows(Scene.Search).Count == 1);
		Rows(Scene.Search)[0].GetComponent<PerformFakeScan>().FakeScan();
		Assert.NotNull(Showing("Pump 102"));
		// Choosing a row opens that asset and closes the search panel.
		Assert.False(Scene.Search.IsOpen);

		// The data file escapes the ampersand; the match proves that the typed "r&d" reached the
		// server as a query value and was not split as a URL parameter.
		Edit("name=\"Plant Historian\"", "name=\"R&amp;D Historian\"");
		Type("r&d"); // sent as text
		RunUntil(() => Rows(Scene.Search).Count == 1 && Label(Rows(Scene.Search)[0], "FullName") == "R&D Historian");
	}

	[Fact]
	public void SearchShortensLongLocationsAndKeepsItsListWhenTheServerFails()
	{
		Edit("location=\"Site A Server Room\"", "location=\"North Campus Utilities Block Basement Level Two Server Room Rack Row Seven\"");
		Connect();
		Type("historian");
		RunUntil(() => Rows(Scene.Search).Count == 1);
		// The long location is cut from the front, so the last words stay and the first ones are
		// dropped.
		Assert.Equal("Block Basement Level Two Server Room Rack Row Seven ", Label(Rows(Scene.Search)[0], "Location"));

		// With the server stopped, the failed search leaves the earlier row in place.
		Server.Stop();
		Type("pump");
		Wait(1);
		Assert.Equal("Plant Historian", Label(Rows(Scene.Search).Single(), "FullName"));
	}

	[Fact]
	public void RecentScansListNewestFirstOpenTheChosenOneAndComeBackOnReconnect()
	{
		Connect();
		Open("101", "Pump 101");
		Open("102", "Pump 102");
		// Opening Pump 101 again moves it to the front instead of adding a second row.
		Open("101", "Pump 101");
		Scene.Toggles.ToggleTo("Recent");
		Frames(1);
		Assert.Equal(new[] { "Pump 101", "Pump 102" }, Rows(Scene.Recent).Select(R => Label(R, "Name")));

		Rows(Scene.Recent)[1].GetComponent<PerformFakeScan>().FakeScan();
		Assert.NotNull(Showing("Pump 102"));
		Assert.False(Scene.Recent.IsOpen);

		// The program runs again and connects to the same server
		Host.Clear();
		FreshStart();
		Connect();
		Frames(1);
		Scene.Toggles.ToggleTo("Recent");
		Frames(1);
		// After the restart, the order reflects choosing Pump 102 from the list, which registered
		// it again as the newest; the list came back from what was stored for this server.
		Assert.Equal(new[] { "Pump 102", "Pump 101" }, Rows(Scene.Recent).Select(R => Label(R, "Name")));
	}

	[Fact]
	public void RecentScansKeepTwentyAndEachServerItsOwnFive()
	{
		Connect();
		// 21 registrations against a limit of 20: Asset 1 drops off the shown list.
		for (int i = 1; i <= 21; i++)
			RecentScans.RegisterScan("Asset " + i, i); // as each shown asset registers
		Frames(1);
		List<string> Names = Rows(Scene.Recent).Select(R => Label(R, "Name")).ToList();
		Assert.Equal(20, Names.Count);
		Assert.Equal("Asset 21", Names.First());
		Assert.Equal("Asset 2", Names.Last());
		// The stored key is the server address without dots plus the site path. Only five scans
		// are stored, with Scan4 the oldest of them: name and id, separated by a bar.
		string Key = Server.WebAddress.Replace(".", "") + "/s/main";
		Assert.Equal(5, PlayerPrefs.GetInt(Key + "ScanCount", 0));
		Assert.Equal("Asset 17|17", PlayerPrefs.GetString(Key + "Scan4", ""));

		Scene.Server.Connect("admin:secret@" + Server.WebAddress + "/s/north");
		RunUntil(() => Scene.Server.Connected && Scene.Server.WebServerURL.EndsWith("/s/north"));
		Frames(1);
		// A different site starts with an empty list; Compressor 601 is stored only for the north
		// site.
		Assert.Empty(Rows(Scene.Recent));
		Open("601", "Compressor 601");

		Scene.Server.Connect("admin:secret@" + Server.WebAddress + "/s/main");
		RunUntil(() => Scene.Server.Connected && Scene.Server.WebServerURL.EndsWith("/s/main"));
		Frames(1);
		// Back on main, only the five stored scans return, not the 20 shown before the switch.
		Assert.Equal(new[] { "Asset 21", "Asset 20", "Asset 19", "Asset 18", "Asset 17" }, Rows(Scene.Recent).Select(R => Label(R, "Name")));
	}

	[Fact]
	public void SiteMapShowsTheLevelsPointersAndFocus()
	{
		Connect();
		Open("102", "Pump 102");
		GameObject Pump = Open("101", "Pump 101");
		MapLoader M = Scene.Maps;
		RectTransform Panel = M.MapPanel.GetComponent<RectTransform>();
		Edit("width=\"1000\" height=\"600\">", "width=\"1000.0\" height=\"600.0\">"); // the server's decimal point
		CultureInfo Culture = CultureInfo.CurrentCulture;
		// The map's sizes are now written with a decimal point while the current culture uses a
		// comma, so a culture-dependent parse would read the wrong size. The culture is restored
		// in finally so it cannot leak into other tests.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // on a device that writes a decimal comma
		try
		{
			Find(Pump, "Map").GetComponent<MapSceneButton>().ShowMap();
			RunUntil(() => M.LevelName.text == "Ground Floor");
		}
		finally
		{
			CultureInfo.CurrentCulture = Culture;
		}
		Assert.Equal(1, Requests("/s/main/api/getmaps?id=101&asset=102 ")); // unsigned, nothing after
		Assert.False(M.LoadingPanel.activeSelf);
		Assert.False(M.UpButton.interactable);
		Assert.True(M.DownButton.interactable);
		List<GameObject> Pointers = Enumerable.Range(0, Panel.transform.childCount).Select(i => Panel.transform.GetChild(i).gameObject)
			.Where(G => G.name == "Pointer(Clone)").ToList();
		GameObject Here = Pointers.Single(P => Label(P, "Label") == string.Empty);
		GameObject Last = Pointers.Single(P => P != Here);
		Assert.True(Here.activeSelf);
		// Its label is not shown while it is hidden, so Last is found only as the pointer other
		// than Here.
		Assert.False(Last.activeSelf); // the last scan, Pump 102, is on Level 1
		Near(new Vector2(320, -384), Here.GetComponent<RectTransform>().anchoredPosition); // (250, 300) of 1000 x 600 on 1280 x 768
		// The pivot is the asset's place as a fraction of the map: 250 / 1000 = 0.25 and 300 / 600
		// = 0.5.
		Near(new Vector2(0.25f, 0.5f), Panel.pivot);
		Sprite Ground = M.MapPanel.sprite;
		Assert.NotNull(Ground);

		M.FocusOnLocation();
		Assert.Equal("Level 1", M.LevelName.text);
		Assert.Equal((true, false), (M.UpButton.interactable, M.DownButton.interactable)); // up on, down off on the last level
		Assert.True(Last.activeSelf);
		Assert.Equal("Last Scan", Label(Last, "Label"));
		Near(new Vector2(0.7f, 2f / 3f), Panel.pivot);
		Wait(1.1f);
		// After the move has had time to finish, the panel's pivot sits on its anchor.
		Near(Vector2.zero, Panel.anchoredPosition);
		// Level 1's image arrives after its name and pointers are shown, and is fetched only once.
		RunUntil(() => M.MapPanel.sprite != Ground); // the level's image arrived
		Assert.Equal(1, Requests("/media/maps/main/level1.png"));

		M.FocusOnAsset();
		Assert.Equal("Ground Floor", M.LevelName.text);
		Assert.True(Here.activeSelf);
		Near(new Vector2(0.25f, 0.5f), Panel.pivot);

		M.MapDown();
		Wait(1.1f);
		Assert.Equal("Level 1", M.LevelName.text);
		Assert.False(Here.activeSelf);
		Assert.True(M.UpButton.interactable);
		Assert.False(M.DownButton.interactable);
		M.MapUp();
		Wait(1.1f);
		Assert.Equal("Ground Floor", M.LevelName.text);
		// Going down and back up reuses the ground image rather than fetching it again.
		Assert.Equal(1, Requests("/media/maps/main/ground.png"));

		M.Close();
		Wait(1);
		Assert.False(M.gameObject.activeSelf);

		// Opened again on a reply that marks no level current: the first level shows its new image
		Edit(" current=\"yes\"", "");
		// The sprite before reopening; a change proves that a new image came for the first level.
		Sprite Shown = M.MapPanel.sprite;
		Find(Pump, "Map").GetComponent<MapSceneButton>().ShowMap();
		RunUntil(() => M.MapPanel.sprite != Shown);
	}

	[Fact]
	public void SiteMapOpensGpsPagesReportsFailuresAndStartsOnTheAssetsLevel()
	{
		Connect();
		Find(Open("102", "Pump 102"), "Map").GetComponent<MapSceneButton>().ShowMap();
		// Code starts with the 9 characters "?apicode=", so Substring(9) is the bare code that
		// follows "&apicode=". This asset opens a browser page instead of the map panel.
		Assert.Equal(Web + "/views/map?asset=102&apicode=" + Code.Substring(9), Host.LastURL);
		Assert.False(Scene.Maps.gameObject.activeSelf);

		MapLoader M = Scene.Maps;
		Edit("x=\"850\" y=\"450\" level=\"1\"", "x=\"850\" y=\"450\" level=\"2\"");
		Find(Open("200", "Tank 200"), "Map").GetComponent<MapSceneButton>().ShowMap();
		// The map opens on the asset's level and fetches that level's image first; ground.png is
		// fetched only once, during the short wait after.
		RunUntil(() => Requests("/media/maps/main/level1.png") == 1);
		Wait(0.3f);
		Assert.Equal(1, Requests("/media/maps/main/ground.png"));
		Assert.False(M.LoadingPanel.activeSelf);
		Assert.Equal("Level 1", M.LevelName.text);
		// Two pointers: one for the asset and one for the last scan.
		Assert.Equal(2, M.MapPanel.gameObject.GetComponentsInChildren<RectTransform>().Count(R => R.name == "Pointer(Clone)"));
		Assert.Equal((true, false), (M.UpButton.interactable, M.DownButton.interactable));
		M.MapUp();
		Wait(1.1f);
		M.FocusOnAsset();
		Assert.Equal("Level 1", M.LevelName.text);
		Assert.Equal((true, false), (M.UpButton.interactable, M.DownButton.interactable));

		// A failed request after that map: its message shows again over the map
		Edit("x=\"850\" y=\"450\" level=\"2\"", "");
		Find(Open("200", "Tank 200"), "Map").GetComponent<MapSceneButton>().ShowMap();
		Text Message = M.LoadingPanel.GetComponentInChildren<Text>(true);
		RunUntil(() => Message.text != "Loading Maps...");
		// The server's message replaces "Loading Maps..." and the loading panel stays shown over
		// the map.
		Assert.Equal("Asset 200 is not on a map", Message.text);
		Assert.True(M.LoadingPanel.activeInHierarchy);

		// Back on the map, level 1's image is gone after the map list came: switching to it still names it; focusing
		// on the asset fetches that level again once it is back; going up while it downloads keeps each image on its level
		Edit("name=\"Tank 200\"", "name=\"Tank 200\" x=\"850\" y=\"450\" level=\"2\"");
		Find(Open("200", "Tank 200"), "Map").GetComponent<MapSceneButton>().ShowMap();
		// The third map request for asset 200 means the reopened map's list has arrived; only
		// after that is the image renamed, so level 1's next fetch fails.
		RunUntil(() => Requests("/api/getmaps?id=200") == 3);
		Edit("image=\"level1.png\"", "image=\"moved.png\"");
		RunUntil(() => Requests("/media/maps/main/level1.png") == 2);
		M.MapUp();
		Wait(1.1f);
		Texture2D Ground = M.MapPanel.sprite.texture;
		M.MapDown();
		Wait(1.1f);
		Assert.Equal("Level 1", M.LevelName.text);
		M.MapUp();
		RunUntil(() => Requests("/media/maps/main/level1.png") == 3);
		Wait(1.1f);
		Edit("image=\"moved.png\"", "image=\"level1.png\"");
		M.FocusOnAsset();
		M.MapUp();
		RunUntil(() => Requests("/media/maps/main/level1.png") == 4);
		Wait(1.1f);
		// Level 1's image finishing while the ground level is shown must not replace the ground
		// texture.
		Assert.Same(Ground, M.MapPanel.sprite.texture);
	}

	[Fact]
	public void OverlayLinksOpenInTheBrowserSignedWhenTheyUseSignOn()
	{
		Connect();
		GameObject Pump = Open("101", "Pump 101");
		// Code is "?apicode=" followed by word characters only.
		Assert.Matches("^\\?apicode=\\w+$", Code);
		Assert.Equal(Web + "/dashboard/101" + Code, Click(Find(Pump, "Dashboard")));
		Assert.Equal(Web + "/chart/trend/live/101/11" + Code, Click(Find(Find(Pump, "PT-11 - Discharge Pressure"), "InfoButton")));
		Assert.Equal(Web + "/alert/7" + Code, Click(Find(Find(Pump, "Alert 7"), "URLButton")));
		// Links that do not use sign-on get no code, and an outside document link is opened
		// unchanged.
		Assert.Equal(Web + "/isostatus/101", Click(Find(Pump, "IsolationIcon")));
		Assert.Equal(Web + "/activealerts/101", Click(Find(Pump, "UpstreamAlertIcon")));
		Assert.Equal("http://docs.example/p101.pdf", Click(Find(Find(Pump, "Datasheet"), "URLButton")));

		Find(Pump, "Media").GetComponent<ToggleInfoType>().ToggleMenu();
		Frames(2);
		GameObject Menu = Showing("Pump 101");
		// Exactly one media row must show that field name; Single fails on none or several.
		GameObject Item(string name) => Menu.GetComponentsInChildren<Transform>().Select(T => T.gameObject)
			.Single(G => G.name == "MediaItem" && Label(G, "FieldName") == name);
		Assert.Equal(Web + "/media/manuals/pump101.pdf" + Code, Click(Find(Item("Operating Manual"), "URLButton")));
		Assert.Equal("https://vendor.example/pumps/x200", Click(Find(Item("Vendor Page"), "FieldName")));
	}

	[Fact]
	public void WarningIconsAreFetchedOnceAndAFailedFetchIsLoggedAndLeavesTheImage()
	{
		Connect();
		List<Image> Icons(GameObject O) => Find(Find(O, "Hazards"), "Icons").GetComponentsInChildren<Image>().ToList();
		GameObject Pump = Open("101", "Pump 101");
		RunUntil(() => Icons(Pump).Count == 2 && Icons(Pump).All(I => I.sprite != null));
		// 64 is the width read from the PNG the server returns.
		Assert.All(Icons(Pump), I => Assert.Equal(64, I.sprite.texture.width));
		Assert.Equal(1, Requests("/media/warnings/High%20Voltage.png"));
		Assert.Equal(1, Requests("/media/warnings/Hot%20Surface.png"));

		// Reopening shows the icons at once from the images already loaded, and no new request
		// follows.
		Pump = Open("101", "Pump 101");
		Assert.All(Icons(Pump), I => Assert.NotNull(I.sprite));
		Frames(5);
		Assert.Equal(1, Requests("/media/warnings/High%20Voltage.png"));

		Image Shown = Icons(Pump)[0];
		Sprite Before = Shown.sprite;
		StringWriter Errors = new StringWriter();
		TextWriter Was = Console.Error;
		// The failed download is reported on the console's error stream, so that stream is
		// captured here and put back in finally.
		Console.SetError(Errors);
		try
		{
			string Url = "http://" + Server.WebAddress + "/media/warnings/Falling Objects.png";
			Scene.Element.ExternalTextureLoader.Add(Shown, Url);
			RunUntil(() => Errors.ToString().Contains("Couldn't Download Texture - " + Url + " - 404"));
			Scene.Element.ExternalTextureLoader.Add(Shown, Url);
			// A failed URL is not remembered: adding it again sends a second request.
			RunUntil(() => Requests("Falling%20Objects") == 2);
		}
		finally
		{
			Console.SetError(Was);
		}
		// The failed fetches leave the sprite that was already shown.
		Assert.Same(Before, Shown.sprite);
	}
}
