using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public partial class ClientScene
{
	public GameObject AR;               // [MultiTagger, ARController]
	public MultiTagger Tagger;
	public GameObject ScanPrefab;       // the marker prefab, MultiTagger.Target (inactive) [AR2DElement]
	public AR2DElement Element;
	public GameObject ScanTemplates;    // inactive: the element's views (Marker, Ident, Info, ...) and the row Templates
	public ToggleSet Toggles;
	public RecentScans Recent;
	public PinList Pins;
	public SearchUI Search;
	public MapLoader Maps;
	public ScanModeButton ScanMode;
	public ChangeARMode ModeChanger;

	// MultiTagger with its ARController, the marker prefab and its templates, and the panels the overlay reaches
	void BuildScanning()
	{
		BuildPanels();

		ScanTemplates = Child(null, "ScanTemplates", false);
		ScanPrefab = Child(null, "ScanPrefab", false);
		Element = ScanPrefab.AddComponent<AR2DElement>();
		Element.Marker = View("Marker", "Text");
		Element.Error = View("Error", "Title", "Message");
		Element.Error.GetComponentInChildren<Text>(true).text = "Error";
		Element.Ident = View("Ident", "Heading", "Location", "Description");
		Element.Loading = View("Loading", "Text");
		Element.Loading.GetComponentInChildren<Text>(true).text = "Loading...";
		Clickable<ToggleLoadingLock>(Element.Loading.transform.GetChild(0).gameObject, "Lock").gameObject.AddComponent<Image>();

		Element.Multiple = View("Multiple", "Heading");
		Element.Multiple.GetComponentInChildren<Text>(true).text = "Several assets carry this marker";
		GameObject Choices = Child(Child(Element.Multiple.transform.GetChild(0).gameObject, "ScrollRegion"), "Details");
		Child<Text>(Clickable<PerformFakeScan>(Choices, "Button").gameObject, "Text");

		Element.LocationPointer = Child(ScanTemplates, "LocationPointer");
		Element.LocationPointer.AddComponent<Button>();
		Element.LocationPointer.AddComponent<PerformFakeScan>();
		Child<Text>(Element.LocationPointer, "Heading");

		Element.ExternalTextureLoader = Child<WebSpriteLoader>(Canvas, "ExternalTextureLoader");
		Element.Info = BuildInfo();
		Element.Templates = BuildRowTemplates();

		AR = Child(null, "AR");
		AR.AddComponent<ARController>();
		Tagger = AR.AddComponent<MultiTagger>();
		Tagger.OriginPoint = Child(AR, "OriginPoint");
		Tagger.Target = ScanPrefab;
		Tagger.Range = 100; // marker numbers 0-99
		Tagger.LingerTiming = 3.0f;
		Tagger.DebuggingTag = 43; // Space: fake scan of marker 43
		Tagger.Toggles = Toggles;
		Tagger.ConnectionUI = Details;
		Tagger.CameraLoadingUI = Child(Canvas, "CameraLoading", false);
		Tagger.CameraLoadingUI.AddComponent<Animator>();
		Panels = Canvas.transform.childCount;
	}

	int Panels; // the canvas children the scene holds; overlays come after them

	// The canvas panels the overlay reaches (SCENE.md 5.1, 5.5-5.7, 5.12) and the scan mode buttons
	void BuildPanels()
	{
		GameObject Row;
		Recent = ListPanel<RecentScans>("RecentScans", out Row);
		Recent.ToDuplicate = Row;
		Child<Text>(Row, "Name");

		Search = ListPanel<SearchUI>("SearchUI", out Row);
		Search.ToDuplicate = Row;
		Child<Text>(Row, "FullName");
		Child<Text>(Row, "Location");
		Search.SearchIn = Child<InputField>(Search.gameObject, "SearchIn");

		Pins = ListPanel<PinList>("PinList", out Row);
		Pins.ToDuplicate = Row;
		Row.GetComponent<RectTransform>().sizeDelta = new Vector2(330, 50);
		Child<Text>(Row, "FieldName");
		Child<Text>(Row, "Value");
		Clickable<PinThis>(Row, "InfoButton");
		Clickable<PerformFakeScan>(Row, "RescanButton");

		GameObject ToggleBar = Child(Canvas, "ToggleSet");
		Toggles = ToggleBar.AddComponent<ToggleSet>();
		Toggles.Toggles = new ToggleSet.ToggleButton[] {
			Toggle(ToggleBar, Recent, "Recent"), Toggle(ToggleBar, Pins, "Pins"), Toggle(ToggleBar, Search, "Search") };
		Pins.Toggles = Toggles;

		GameObject M = Child(Canvas, "MapLoader", false);
		M.AddComponent<Animator>();
		Maps = M.AddComponent<MapLoader>();
		Maps.MapPanel = Child<Image>(M, "MapPanel");
		Maps.Pointer = Child(Maps.MapPanel.gameObject, "Pointer", false);
		Maps.Pointer.AddComponent<Image>();
		Child<Text>(Maps.Pointer, "Label");
		Maps.LoadingPanel = Child(M, "LoadingPanel");
		Child<Text>(Maps.LoadingPanel, "Text").text = "Loading Maps...";
		Maps.UpButton = Child<Button>(M, "UpButton");
		Maps.DownButton = Child<Button>(M, "DownButton");
		Maps.LevelName = Child<Text>(M, "LevelName");
		Maps.RC = Recent;

		ScanMode = Clickable<ScanModeButton>(Canvas, "ScanModeButton");
		ScanMode.AR_Mode = Mode;
		ScanMode.Txt = Child<Text>(ScanMode.gameObject, "Text");
		ScanMode.Txt.text = "Normal Scan";
		ModeChanger = Clickable<ChangeARMode>(Canvas, "ARModeButton");
	}

	// The Info view (SCENE.md 3.10): ToggleInfoType buttons two levels down, IconList objects as children
	GameObject BuildInfo()
	{
		GameObject Info = Child(ScanTemplates, "Info");
		Info.AddComponent<UIVerticalManager>();
		GameObject Panel = Child(Info, "Panel");
		Panel.AddComponent<Image>();
		Child<Text>(Panel, "Heading");
		Child<Text>(Panel, "FullName").GetComponent<RectTransform>().sizeDelta = new Vector2(330, 40);
		Child<Text>(Panel, "Description");
		Clickable<ToggleLock>(Panel, "Lock").gameObject.AddComponent<Image>();
		Child(Child(Panel, "ScrollRegion"), "Details");

		GameObject Toolbar = Child(Info, "Toolbar");
		Clickable<ToggleInfoType>(Toolbar, "Properties").InfoType = ToggleInfoType.InfoTypes.details;
		Clickable<ToggleInfoType>(Toolbar, "Relationships").InfoType = ToggleInfoType.InfoTypes.relationships;
		Clickable<ToggleInfoType>(Toolbar, "Media").InfoType = ToggleInfoType.InfoTypes.menu;
		Clickable<URLButton>(Info, "Dashboard");
		Clickable<MapSceneButton>(Info, "Map").ML = Maps;
		Child<Image>(Info, "Bright");
		Clickable<HistoryGoBack>(Info, "Back").gameObject.SetActive(false);

		IconList Icons = Info.AddComponent<IconList>();
		Icons.AlertObject = Icon(Info, "AlertIcon", 0);
		Icons.USAlertObject = Icon(Info, "UpstreamAlertIcon", 1);
		Icons.IsolatedObject = Icon(Info, "IsolationIcon", 2);
		Child<Image>(Icons.IsolatedObject, "Symbol");
		Icons.ZeroEnergyObject = Icon(Info, "ZeroEnergyIcon", 3);
		Icons.AudioPlayer = Child<AudioSource>(Info, "Alarm");
		return Info;
	}

	// The row templates, one per type the client renders (SCENE.md 3.11)
	GameObject BuildRowTemplates()
	{
		GameObject T = Child(ScanTemplates, "Templates");
		RowTemplate(T, "TAG", 30, "FieldName");
		RowTemplate(T, "COLLAPSESECTION", 35, "Text").AddComponent<CollapsibleSet>().gameObject.AddComponent<Button>();
		GameObject Alert = RowTemplate(T, "ALERT", 40, "FieldName", "Origin");
		Alert.AddComponent<Animator>();
		Clickable<URLButton>(Alert, "URLButton");
		RowTemplate(T, "SECTION", 35, "Text");
		// Active: its heading may go into a closed CollapsibleSet before the code reads its PerformFakeScan
		GameObject Reference = RowTemplate(T, "REFERENCESECTION", 35, "Text");
		Reference.SetActive(true);
		Reference.AddComponent<Button>();
		Reference.AddComponent<PerformFakeScan>();
		foreach (string Type in new[] { "MEASUREMENT", "STATE", "ENUM", "LOOKUP" })
		{
			GameObject Live = RowTemplate(T, Type, 30, "FieldName", "Value");
			Clickable<URLButton>(Live, "InfoButton");
			Clickable<PinThis>(Live, "PinButton");
		}
		GameObject Status = RowTemplate(T, "STATUS", 30, "FieldName", "Value");
		Clickable<PinThis>(Status, "PinButton");
		Clickable<URLButton>(Status, "BGImage").gameObject.AddComponent<Image>();
		Child<Image>(Status, "FGImage");
		foreach (string Type in new[] { "TEXT", "DETAIL", "IPADDRESS" })
			RowTemplate(T, Type, 30, "FieldName", "Value");
		foreach (string Type in new[] { "URL", "FETCHPAGE", "STATUSPAGE" })
		{
			GameObject Link = RowTemplate(T, Type, 30, "FieldName");
			Link.transform.GetChild(0).gameObject.AddComponent<URLButton>();
			Clickable<URLButton>(Link, "URLButton").gameObject.AddComponent<Image>();
		}
		foreach (string Type in new[] { "ASSETREF", "RELATIONSHIP" })
			Clickable<PerformFakeScan>(RowTemplate(T, Type, 50, "RelDesc", "RelTo"), "Button");
		GameObject Warning = Clickable<URLButton>(Child(RowTemplate(T, "WARNINGS", 75), "Icons"), "Indicator").gameObject;
		Warning.AddComponent<Image>();
		return T;
	}

	// A view template: a Panel [Image] with the named texts (child[0] / child[i] as the code reads them). Views are
	// active in the inactive container: their clones are live while the code fills them (GetComponentInChildren)
	GameObject View(string name, params string[] texts)
	{
		GameObject Root = Child(ScanTemplates, name);
		GameObject Panel = Child<Image>(Root, "Panel").gameObject;
		foreach (string t in texts)
			Child<Text>(Panel, t);
		return Root;
	}

	// An inactive row template with its height (placed by its top left corner) and named texts
	static GameObject RowTemplate(GameObject parent, string type, float height, params string[] texts)
	{
		GameObject Row = Child(parent, type, false);
		Row.GetComponent<RectTransform>().sizeDelta = new Vector2(330, height);
		Row.GetComponent<RectTransform>().pivot = new Vector2(0, 1);
		foreach (string t in texts)
			Child<Text>(Row, t);
		return Row;
	}

	// A button object carrying its handler component
	static T Clickable<T>(GameObject parent, string name) where T : Component
	{
		GameObject B = Child(parent, name);
		B.AddComponent<Button>();
		return B.AddComponent<T>();
	}

	// An IconList icon: a button with an image, one under the other
	static GameObject Icon(GameObject parent, string name, int place)
	{
		GameObject I = Clickable<URLButton>(parent, name).gameObject;
		I.AddComponent<Image>();
		I.GetComponent<RectTransform>().anchoredPosition = new Vector2(190, -40 * place - 20);
		return I;
	}

	// A UITransition panel (with its Animator) and a ScrollList / Interior list holding the row it duplicates
	T ListPanel<T>(string name, out GameObject row) where T : UITransition
	{
		T P = Panel<T>(name);
		row = Child(Child(Child(P.gameObject, "ScrollList"), "Interior"), "Row");
		row.AddComponent<Button>();
		row.AddComponent<PerformFakeScan>();
		return P;
	}

	static ToggleSet.ToggleButton Toggle(GameObject bar, UITransition panel, string name)
	{
		return new ToggleSet.ToggleButton { UIElement = panel, Name = name, Img = Child<Image>(bar, name + "Button") };
	}

	// ---- Unity's part: the camera stand-in sees or loses a marker (after MultiTagger's first frame made them) ----

	public void ShowMarker(int barcode, Vector3 position)
	{
		ARMarker M = MarkerFor(barcode);
		M.TransformationMatrix = Matrix4x4.TRS(position, Quaternion.identity, Vector3.one);
		M.Visible = true;
	}

	public void HideMarker(int barcode)
	{
		MarkerFor(barcode).Visible = false;
	}

	ARMarker MarkerFor(int barcode)
	{
		foreach (ARMarker M in AR.GetComponents<ARMarker>())
			if (M.BarcodeID == barcode)
				return M;
		throw new System.InvalidOperationException("MultiTagger has no marker " + barcode + " (it makes them in its first frame)");
	}

	// The overlays shown on the canvas: what the code put there (element overlays and location pointers)
	public List<GameObject> Overlays()
	{
		List<GameObject> Shown = new List<GameObject>();
		for (int i = Panels; i < Canvas.transform.childCount; i++)
			if (Canvas.transform.GetChild(i).gameObject.activeInHierarchy)
				Shown.Add(Canvas.transform.GetChild(i).gameObject);
		return Shown;
	}

	// What the overlays (or the one given) show, a line each: texts, one line per row ("name: value"),
	// headings in [ ], icons
	public List<string> OverlayLines(GameObject overlay = null)
	{
		List<string> Lines = new List<string>();
		foreach (GameObject O in overlay != null ? new List<GameObject> { overlay } : Overlays())
			AddLines(O.transform, Lines);
		return Lines;
	}

	static void AddLines(Transform T, List<string> lines)
	{
		if (T.name == "Details") // the rows, top down as laid out
		{
			List<RectTransform> Rows = new List<RectTransform>();
			for (int i = 0; i < T.childCount; i++)
				if (T.GetChild(i).gameObject.activeSelf)
					Rows.Add(T.GetChild(i).GetComponent<RectTransform>());
			foreach (RectTransform R in Rows.OrderByDescending(R => R.anchoredPosition.y + R.rect.height * (1 - R.pivot.y)))
				lines.Add(RowLine(R.gameObject));
			return;
		}
		for (int i = 0; i < T.childCount; i++)
		{
			GameObject G = T.GetChild(i).gameObject;
			if (!G.activeSelf)
				continue;
			Text Shown = G.GetComponent<Text>();
			if (Shown != null && Shown.text != string.Empty)
				lines.Add(Shown.text);
			IconList Icons = T.GetComponent<IconList>();
			if (Icons != null && (G == Icons.AlertObject || G == Icons.USAlertObject || G == Icons.IsolatedObject || G == Icons.ZeroEnergyObject))
				lines.Add("(icon) " + G.name + ColourName(G.GetComponent<Image>().color));
			AddLines(G.transform, lines);
		}
	}

	static string RowLine(GameObject row)
	{
		List<string> Texts = new List<string>();
		foreach (Text t in row.GetComponentsInChildren<Text>())
			if (t.text != string.Empty)
				Texts.Add(t.text);
		if (row.transform.childCount > 0 && row.transform.GetChild(0).name == "Text")
			return "[" + string.Join(" ", Texts) + "]";
		if (Texts.Count == 0)
			return "  " + row.name + ": " + row.GetComponentsInChildren<Image>().Length + " icons";
		return "  " + string.Join(": ", Texts);
	}

	static string ColourName(Color c)
	{
		if (c.b > c.r + 0.1f && c.b > c.g + 0.1f) return " (blue)";
		if (c.r > c.g + 0.1f && c.r > c.b + 0.1f) return " (red)";
		if (c.g > c.r + 0.1f && c.g > c.b + 0.1f) return " (green)";
		return c.r < 0.5f ? " (grey)" : string.Empty;
	}
}
