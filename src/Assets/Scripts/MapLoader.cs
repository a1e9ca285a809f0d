/*
 * Shows a set of floor maps for one asset in a pannable, zoomable UI panel. Load resets all state
 * and starts LoadMapSet, which fetches an XML description from the server. CompleteMapSet then
 * fills Maps, Assets and Bnds, picks the current level and starts LoadActiveMap to download that
 * level's image. On the first load, LoadActiveMap also spawns one marker per asset and focuses on
 * asset 0. Update runs the time-based animations (closing, level transition, slide), mouse
 * dragging, and wheel or pinch zoom. Realign and MapToLocal keep markers placed after every resize
 * or level change, using the shared LevelNumber, CurrentMap, Bnds and OriginalSize.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using UnityEngine.UI;

public class MapLoader : MonoBehaviour {

	/// <summary>
	/// One level: its display name, its image path (appended to BaseServer), and the downloaded
	/// texture, which stays null until LoadActiveMap succeeds for it.
	/// </summary>
	class LoadedMap {
		public string Name;
		public string File;
		public Texture2D Texture;
	}

	 /// <summary>
	 /// One marker on the map. Position is in the same map coordinates as Bnds, OnLevel is
	 /// one-based (compared with LevelNumber+1), and Ob is the spawned Pointer copy.
	 /// </summary>
	 class MapAsset {
		public string Name;
		public int ID;
		public GameObject Ob;
		public Vector2 Position;
		public int OnLevel;
	}


	public GameObject LoadingPanel;
	public Image MapPanel;
	/// <summary>
	/// Asset whose maps are requested; MapSceneButton sets it before calling Load.
	/// </summary>
	public int AssetID = 8;

	/// <summary>
	/// Overwritten in LoadMapSet with the server's WebServerURL; BaseServer is then cut down to the
	/// host part.
	/// </summary>
	private string TmpServer = "localhost/s/exper";
	private string BaseServer = "localhost";
	private bool MainMapLoading = false;
	private bool MainMapLoaded = false;
	private bool ActiveMapLoading = false;
	private bool ActiveMapLoaded = false;
	/// <summary>
	/// Set by Load; while true, LoadActiveMap creates the markers and focuses on asset 0, then
	/// clears it.
	/// </summary>
	private bool First = false;

	public RecentScans RC;
	/// <summary>
	/// -1 means idle; otherwise the time Close was called, and Update deactivates the object 0.8 s
	/// later.
	/// </summary>
	private float ClosingTimer = -1.0f;
	private List<LoadedMap> Maps = new List<LoadedMap>();
	private List<MapAsset> Assets = new List<MapAsset>();
	/// <summary>
	/// -1 means idle; otherwise the start time of the one-second level transition toward
	/// Maps[MapTransDest].
	/// </summary>
	private float MapTransTimer = -1.0f;
	private int MapTransDest = -1;
	/// <summary>
	/// Map-coordinate rectangle read from the XML bounds element; MapToLocal scales against it.
	/// </summary>
	private Bounds Bnds;

	public GameObject Pointer;
	
	private LoadedMap CurrentMap;

	public Button UpButton;
	public Button DownButton;

	public ScrollRect SRect;


	private Vector2 MDPos;
	private bool MDown = false;
	public float WheelSensitivity = 0.001f;
	/// <summary>
	/// Multiplier applied to OriginalSize, clamped to 0.25–100 when it is applied.
	/// </summary>
	private float TotalZoom = 1.0f;
	/// <summary>
	/// -1 while no pinch is in progress; set to a finger id when a two-finger pinch starts.
	/// </summary>
	private int ZoomFinger1 = -1;
	private int ZoomFinger2 = -1;
	private float InitialZoom = 1.0f;

	private Vector3 MapTransScale = Vector3.one;

	public Sprite DefaultTexture;
	/// <summary>
	/// Panel size at zoom 1 after the aspect-ratio fit; every zoom level is derived from it.
	/// </summary>
	private Vector2 OriginalSize;

	/// <summary>
	/// -1 means idle; otherwise the start time of a one-second eased pan from FromPos to ToPos.
	/// </summary>
	private float SlideIntoPlace = -1.0f;
	private Vector2 FromPos;
	private Vector2 ToPos;

	private Vector2 ZoomFinger1Pos;
	private Vector2 ZoomFinger2Pos;
	private Vector2 ZoomFingerCenter;
	private float InitialZoomDistance;

	/// <summary>
	/// Zero-based index into Maps of the level being shown.
	/// </summary>
	private int LevelNumber;
	public Text LevelName;

	/// <summary>
	/// The animator plays its Closed state, and Update disables the object 0.8 s after the
	/// timestamp set here.
	/// </summary>
	public void Close() 
	{
		ClosingTimer = Time.time;
		GetComponent<Animator>().enabled = true;
		GetComponent<Animator>().SetBool("Closed",true);
	}

	IEnumerator LoadMapSet() 
	{
		// BaseServer becomes the text before the first ':' and then before the first '/', e.g.
		// "host:8080/app" gives "host" and "host/app" gives "host".
		ARDIServer Svr = DataCore.GetCore().GetComponent<ARDIServer>();

		TmpServer = Svr.WebServerURL;
		BaseServer = TmpServer;

		int ps = BaseServer.IndexOf(':');

		if (ps != -1) 
			BaseServer = BaseServer.Substring(0, ps);
		ps = BaseServer.IndexOf('/');
		if (ps != -1) 
			BaseServer = BaseServer.Substring(0, ps);

		// The value from RC is added as the asset parameter only when it is positive.
		int ID = RC.GetLastScanNot(AssetID);

		MainMapLoading = true;

		string url = TmpServer + "/api/getmaps?id=" + AssetID.ToString();
		if (ID > 0) 
		{
			url = url + "&asset=" + ID;
		}
		if (url.IndexOf("http") == -1) 
			url = "http://" + url;

		Debug.Log("Requesting Maps From " + url);
		WWW query = new WWW(url);
		yield return query;
		
		// On a request error, the message goes into the loading panel's first child text and
		// CompleteMapSet is never called, so Maps stays empty.
		if (!string.IsNullOrEmpty(query.error)) 
		{
			Debug.LogError(query.error);
			LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "Unable To Load Maps";
			yield break;
		}

		CompleteMapSet(query.text);

		yield break;
	}

	/// <summary>
	/// Downloads the image for Maps[MapTransDest], so callers set MapTransDest first. The texture
	/// is cached on the LoadedMap, so later visits to that level skip the download.
	/// </summary>
	IEnumerator LoadActiveMap()
	{
		ActiveMapLoading = true;
		Debug.Log("Loading Map " + Maps[MapTransDest].Name);

		LoadedMap L = Maps[MapTransDest];

		string url = BaseServer + L.File;
		Debug.LogWarning(url);
		if (url.IndexOf("http") == -1) 
			url = "http://" + url;
		WWW query = new WWW(url);
		yield return query;
		
		if (!string.IsNullOrEmpty(query.error)) 
		{
			Debug.LogError(query.error);
			LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "Error: " + query.error;
		}
		else
		{
			L.Texture = query.texture;

			// The sprite is applied only if this map is still the current one, because the user
			// may have switched levels during the download.
			if (CurrentMap==L) MapPanel.sprite = Sprite.Create(L.Texture,new Rect(0,0,L.Texture.width,L.Texture.height),new Vector2(0,0));

			LoadingPanel.SetActive(false);
			MapPanel.color = new Color(1,1,1,1);

			// Adjust to Aspect Ratio
			
			float AR = (float)L.Texture.width/(float)L.Texture.height;
			
			RectTransform MRT = MapPanel.GetComponent<RectTransform>();
			// Keeps the longer side and shrinks the other. For example, a 1920x1080 panel with a
			// 2000x1000 image (AR 2) becomes 1920x960, and a 500x1000 image (AR 0.5) makes the
			// 1080-high panel 540 wide.
			if (AR>1)
			{				
				MRT.sizeDelta = new Vector3(MRT.sizeDelta.x,MRT.sizeDelta.x/AR);
			}
			else 
			{
				MRT.sizeDelta = new Vector3(MRT.sizeDelta.y*AR,MRT.sizeDelta.y);
			}
			if (First) 	// Add Assets
			{
				// Each asset gets a Pointer copy next to the template. Every asset except index 0
				// is restyled as a yellow "Last Scan" marker with its animator off, so asset 0
				// keeps the template's look.
				for (int x=Assets.Count-1;x>=0;x--)
				{
					MapAsset As = Assets[x];
					GameObject G = (GameObject)Instantiate(Pointer);
					G.transform.SetParent(Pointer.transform.parent,false);
					G.SetActive(true);
					
					RectTransform RT = G.GetComponent<RectTransform>();
					
					// MapToLocal reads the panel rect, so markers are placed only after the
					// aspect-ratio resize above.
					Vector2 M2L = MapToLocal(As.Position);
					
					RT.anchoredPosition = M2L;
					As.Ob = G;
					// Check For Latest Scan Indicator
					if (x>0) 
					{
						G.GetComponentInChildren<UnityEngine.UI.Text>().text = "Last Scan";
						Image[] Img = G.GetComponentsInChildren<UnityEngine.UI.Image>();
						foreach (Image I in Img)
						{
							I.color = new Color(0.8f,0.8f,0.2f);
						}
						Animator An = G.GetComponent<Animator>();
						if (An!=null) An.enabled = false;
					}
				}
			}

			// The fitted size becomes the zoom base; it is recorded only when the download
			// succeeded.
			OriginalSize = MRT.sizeDelta;
		}

		if (CurrentMap == Maps[MapTransDest]) 
		{
			LevelName.text = CurrentMap.Name;
			Realign();
		}

		// On the first load, jumps without animation to asset 0's level and position.
		if (First) 
		{
			First = false;
			ForceFocusOnAsset();
		}

	}


	/// <summary>
	/// Recomputes every marker's position from its map coordinates and shows only markers whose
	/// OnLevel equals LevelNumber+1, e.g. LevelNumber 0 shows OnLevel 1.
	/// </summary>
	public void Realign()
	{
		foreach (MapAsset a in Assets)
		{
			RectTransform RT = a.Ob.GetComponent<RectTransform>();
			Vector2 M2L = MapToLocal(a.Position);
			RT.anchoredPosition = M2L;
			if (a.OnLevel != (LevelNumber+1))
			{
				a.Ob.SetActive(false);
			} 
			else
			{
				a.Ob.SetActive(true);
			}
		}
	}

	/// <summary>
	/// Linear mapping in which Bnds.min maps to (0,0), x grows to the panel width and y is negated.
	/// For example, with bounds min (0,0), size (100,50) and a 1000x500 rect, the point (25,10)
	/// maps to (250,-100).
	/// </summary>
	Vector2 MapToLocal(Vector2 V)
	{
		RectTransform MRT = MapPanel.GetComponent<RectTransform>();
		float SX = (MRT.rect.width/Bnds.size.x);
		float SY = -(MRT.rect.height/Bnds.size.y);

		return new Vector2((V.x-Bnds.min.x)*SX,(V.y-Bnds.min.y)*SY);
	}

	
	/// <summary>
	/// Parses a bounds element (minx, miny, width, height), map elements (name, src, optional
	/// current) and asset elements (name, id, x, y, onlevel). Floats use the invariant culture, so
	/// '.' is the decimal mark on any device locale. Any exception is logged and whatever was
	/// parsed before it is kept.
	/// </summary>
	void CompleteMapSet(string S)
	{
		Debug.Log(S);
		XmlDocument doc = new XmlDocument();
		try {
		doc.LoadXml(S);
		// An error root only sets the message; parsing still continues below.
		if (doc.DocumentElement.Name == "error")
			LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = doc.GetElementsByTagName("message")[0].InnerText;
		
		// Get Bounds
		XmlNodeList Bounds = doc.GetElementsByTagName("bounds");
		Vector3 Minimum = new Vector3(float.Parse(Bounds[0].Attributes["minx"].Value,CultureInfo.InvariantCulture),float.Parse(Bounds[0].Attributes["miny"].Value,CultureInfo.InvariantCulture),0f);
		Vector3 Size = new Vector3(float.Parse(Bounds[0].Attributes["width"].Value,CultureInfo.InvariantCulture),float.Parse(Bounds[0].Attributes["height"].Value,CultureInfo.InvariantCulture),0f);
		
		// Adjust To Center
		Minimum = new Vector3(Minimum.x+Size.x/2,Minimum.y+Size.y/2,0f);
			
		// Bounds takes a center, hence the half-size shift above: minx 10 and width 100 give
		// center 60, and Bnds.min returns 10 again.
		Bnds = new Bounds(Minimum,Size);
		
		
		// Get Map Names
		int level = 0;
		// Document order gives each level its index. When several maps carry a non-empty current
		// attribute, the last one wins.
		Bounds = doc.GetElementsByTagName("map");
		foreach (XmlNode N in Bounds)
		{
			LoadedMap TMap = new LoadedMap();
			TMap.Name = N.Attributes["name"].Value;
			TMap.File = N.Attributes["src"].Value;

			XmlNode CurrentLevel = N.Attributes.GetNamedItem("current");
			if ((CurrentLevel!=null)&&(CurrentLevel.Value!=string.Empty))
			{
				CurrentMap = TMap;
				LevelNumber = level;
				MapTransDest = LevelNumber;
			}


			Maps.Add(TMap);
			level++;
		}
		
		
		// Get Assets
		Bounds = doc.GetElementsByTagName("asset");
		foreach (XmlNode N in Bounds)
		{
			MapAsset MA = new MapAsset();
			MA.Name = N.Attributes["name"].Value;
			MA.ID = int.Parse (N.Attributes["id"].Value);
			MA.Position = new Vector2(float.Parse(N.Attributes["x"].Value,CultureInfo.InvariantCulture),float.Parse(N.Attributes["y"].Value,CultureInfo.InvariantCulture));
			MA.OnLevel = int.Parse(N.Attributes["onlevel"].Value);
			Assets.Add(MA);
		}
		
		// Without a current flag the first map is shown; with no maps at all, the loading panel
		// reports it.
		if (CurrentMap==null) 
		{
			if (Maps.Count>0) 
			{
				CurrentMap = Maps[0];
				MapTransDest = 0;
				LevelNumber = 0;
			}
			else
			{
				LoadingPanel.transform.GetChild(0).GetComponent<Text>().text = "No Maps Available";
			}
		}
		}
		catch (System.Exception E)
		{
			Debug.LogError(E.ToString());
		}

		// The image download starts only when a level was chosen, but MainMapLoaded is set either
		// way.
		if (CurrentMap!=null) StartCoroutine(LoadActiveMap());
		MainMapLoaded = true;

		// Up is disabled at index 0, and Down only when no later level exists. For example, with 3
		// maps and LevelNumber 2, Up is enabled and Down is disabled; with one map, both are
		// disabled.
		if (LevelNumber==0) UpButton.interactable = false;
		if (Maps.Count>1)
		{
			if (LevelNumber<Maps.Count-1) DownButton.interactable = true;
			else 
				DownButton.interactable = false;
			if (LevelNumber>0) UpButton.interactable = true;
			else 
				UpButton.interactable = false;
		}
		else
		{
			DownButton.interactable = false;
		}
	}

	void Start()
	{
		// The panel starts at full screen size; LoadActiveMap then shrinks one axis to match the
		// image.
		RectTransform MRT = MapPanel.GetComponent<RectTransform>();
		MRT.sizeDelta = new Vector2(Screen.width,Screen.height);
	}

	/// <summary>
	/// Destroys old markers, empties both lists, and recenters the panel at OriginalSize before
	/// fetching the map set again.
	/// </summary>
	public void Load()
	{
		Animator A = gameObject.GetComponent<Animator>();
		A.SetBool("Closed",false);
	
		First = true;
		LoadingPanel.SetActive(true);
		for (int x = Assets.Count-1;x>=0;x--)
		{
			Destroy(Assets[x].Ob);
			Assets.RemoveAt(x);
		}
		Assets.Clear();
		Maps.Clear();
		CurrentMap = null;
		MainMapLoading = false;
		ActiveMapLoading = false;
		MainMapLoaded = false;
		ActiveMapLoaded = false;
		RectTransform MRT = MapPanel.GetComponent<RectTransform>();

		MRT.pivot = new Vector2(0.5f,0.5f);
		MRT.anchoredPosition = Vector2.zero;
		MRT.sizeDelta = OriginalSize;
		StartCoroutine(LoadMapSet());
	}


	// Dragging Only
	public void MouseDown()
	{
		RectTransform MRT = MapPanel.GetComponent<RectTransform>();
		MDPos = Input.mousePosition;
		MDown = true;
	}
	public void MouseUp()
	{
		MDown = false;
	}


	public void MouseMove()
	{
		// With at most one touch, the panel moves by the pointer's movement since the last frame.
		if (Input.touchCount<=1)
		{
			// Dragging Only
			MapPanel.GetComponent<RectTransform>().anchoredPosition += new Vector2(Input.mousePosition.x-MDPos.x,Input.mousePosition.y-MDPos.y);
		} 
		else // Other Gesture Situation
		{

		}
		// Updated even during multi-touch, so dragging resumes from the current position without a
		// jump.
		MDPos = Input.mousePosition;
	}

	void Update()
	{

		if (ClosingTimer != -1.0f) 
		{
			float T = Time.time-ClosingTimer;
			if (T>0.8f) 
			{
				ClosingTimer = -1.0f;
				this.gameObject.SetActive(false);
			}
		}

		if (MapTransTimer != -1.0f)
		{
			// The first half scales from MapTransScale toward half size while fading out; e.g.
			// T=0.25 gives t=0.5, a scale of 0.75x and alpha 0.5.
			float T = Time.time-MapTransTimer;
			if (T>1.0f) MapTransTimer = -1.0f;
			if (T<0.5) // First half of transition
			{
				T = T*2; // 0-1 range
				MapPanel.transform.localScale = Vector3.Lerp(MapTransScale,MapTransScale*0.5f,T); 
				MapPanel.GetComponent<Image>().color = new Color(1,1,1,1-T);
			}
			else // Second Half
			{
				// The level swaps once, at the midpoint. A level not yet downloaded shows
				// DefaultTexture until LoadActiveMap applies its sprite.
				if (CurrentMap!=Maps[MapTransDest])
				{
					LevelNumber = MapTransDest;
					CurrentMap = Maps[MapTransDest];
					if (CurrentMap.Texture != null)
					{
						MapPanel.sprite = Sprite.Create(Maps[MapTransDest].Texture,new Rect(0,0,Maps[MapTransDest].Texture.width,Maps[MapTransDest].Texture.height),new Vector2(0,0));
					} 
					else 
					{
						MapPanel.sprite = DefaultTexture;
						MapPanel.color = new Color(1,1,1,0);
					}
					
					LoadingPanel.SetActive(false);
					MapPanel.color = new Color(1,1,1,1);
					
					// Adjust to Aspect Ratio
					
					if (CurrentMap.Texture != null)
					{
						float AR = (float)Maps[MapTransDest].Texture.width/(float)Maps[MapTransDest].Texture.height;
						
						RectTransform MRT = MapPanel.GetComponent<RectTransform>();
						if (AR>1)
						{				
							MRT.sizeDelta = new Vector3(MRT.sizeDelta.x,MRT.sizeDelta.x/AR);
						}
						else 
						{
							MRT.sizeDelta = new Vector3(MRT.sizeDelta.y*AR,MRT.sizeDelta.y);
						}
					}
					LevelName.text = CurrentMap.Name;
					Debug.Log("New Level Number: " + LevelNumber);
				}
				// Maps 0.5–1 s onto 0–1. Lerp clamps t, so the frame after one second lands
				// exactly on full scale and alpha.
				T = (T-0.5f)*2;
				MapPanel.transform.localScale = Vector3.Lerp(MapTransScale*1.2f,Vector3.one,T); 
				MapPanel.GetComponent<Image>().color = new Color(1,1,1,T);
				// Realign Assets

				Realign();
			}
		}

		if (SlideIntoPlace>-1.0f) // Slide Map Into Target Position
		{
			float T = Time.time-SlideIntoPlace;

			RectTransform MRT = MapPanel.GetComponent<RectTransform>();

			if (T>=1.0f) 
			{
				SlideIntoPlace = -1.0f;
				MRT.anchoredPosition = ToPos;
			}
			else 
			{
				// SmoothStep eases the pan in and out over one second.
				float fT = Mathf.SmoothStep(0,1,T);
				MRT.anchoredPosition = Vector2.Lerp(FromPos,ToPos,fT);
			}
		}


		if ((MainMapLoading)&&MainMapLoaded)
		{
			MainMapLoading = false;
		}

		if ((ActiveMapLoading)&&(!ActiveMapLoaded))
		{
			ActiveMapLoading = false;
		}

		// Simulate Touch Dragging
		if (MDown) 
		{
			MouseMove();
		}

		// Zooming



		float LastZoom = TotalZoom;

		Vector2 zoomPivot = Vector2.zero;
		try {
		// The wheel step is scaled by the current zoom, so each notch changes the zoom by a
		// fraction of itself, centered on the mouse.
		float Scroll = Input.GetAxis("Mouse ScrollWheel")*WheelSensitivity;
		Scroll = Scroll*TotalZoom;
		TotalZoom += Scroll;
		zoomPivot = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

		}
		catch {} // Don't understand why sometimes Axis bails.
		if (Input.touchCount==2)
		{
			// The first two-finger frame records the start distance, midpoint and zoom. Later
			// frames scale proportionally, e.g. 1.5 × 300/200 = 2.25, around the fixed start
			// midpoint. Lifting a finger resets ZoomFinger1, so the next pinch starts fresh.
			if (ZoomFinger1>-1) // Allow Zoom
			{
				float Dist = (Input.touches[1].position-Input.touches[0].position).magnitude;
				TotalZoom = InitialZoom*(Dist/InitialZoomDistance);
				zoomPivot = ZoomFingerCenter;
			}
			else
			{
				ZoomFinger1 = Input.touches[0].fingerId;
				ZoomFinger2 = Input.touches[1].fingerId;

				ZoomFinger1Pos = Input.touches[0].position;
				ZoomFinger2Pos = Input.touches[1].position;

				InitialZoomDistance = (ZoomFinger2Pos-ZoomFinger1Pos).magnitude;
				ZoomFingerCenter = new Vector2((ZoomFinger1Pos.x+ZoomFinger2Pos.x)/2.0f,(ZoomFinger1Pos.y+ZoomFinger2Pos.y)/2.0f);
				InitialZoom = TotalZoom;
			}
		}
		else
		{
			ZoomFinger1 = -1;
		}

		try {

		if (TotalZoom!=LastZoom)
		{
			// Check Zoom Min/Max
		
			// Set Pivot
			RectTransform RT = MapPanel.GetComponent<RectTransform>();
			Vector2 zoomPos;
			// A null camera is what Unity expects for a Screen Space - Overlay canvas; zoomPos
			// comes back relative to the current pivot.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(RT, zoomPivot, null, out zoomPos);
			Vector2 newPivot = new Vector2(RT.pivot.x*RT.rect.width, RT.pivot.y*RT.rect.height);
			newPivot += zoomPos;
			
			// Moves the pivot under the zoom point and shifts the position by the same amount, so
			// the map stays visually still. For example, a 1000-wide rect with pivot 0.5 and
			// zoomPos x=100 gets pivot 0.6 and anchoredPosition +100.
			RT.pivot = new Vector2(newPivot.x/RT.rect.width,newPivot.y/RT.rect.height); // Set as Fraction.
			
			RT.anchoredPosition += zoomPos;  // Just change the pivot here
			
			if (TotalZoom<0.25) TotalZoom = 0.25f;
			if (TotalZoom>100.0f) TotalZoom = 100.0f;
			
			// Clamping happens after the change check, so TotalZoom is stored clamped, and
			// resizing grows around the new pivot.
			RT.sizeDelta = OriginalSize*TotalZoom;
			
			Realign();
		}
		} 
		catch 
		{
			Debug.Log("Scroll Failed!");
		}
	}

	/// <summary>
	/// Switches to asset 0's level when needed (OnLevel-1 is the index), downloading the image if
	/// it is missing. It then pivots the panel on the marker and slides that point to the anchor.
	/// </summary>
	public void FocusOnAsset()
	{
		// Switch To Map That Asset Is On - Fixed Temporarily to Asset 0
		
		if (Assets[0].OnLevel != (LevelNumber+1))
		{
			LevelNumber = Assets[0].OnLevel-1;
			MapTransDest = LevelNumber;
			CurrentMap = Maps[LevelNumber];
			if (CurrentMap.Texture == null) 
			{
				
				StartCoroutine(LoadActiveMap());
				
			}
			else 
			{
				MapPanel.sprite = Sprite.Create(CurrentMap.Texture,new Rect(0,0,CurrentMap.Texture.width,CurrentMap.Texture.height),new Vector2(0,0));
			}
			
			LevelName.text = CurrentMap.Name;
			UpButton.interactable = LevelNumber>0;
			DownButton.interactable = LevelNumber<Maps.Count-1;
			Realign();
			
		}
		
		// Pan to Show Asset
		RectTransform MRT = MapPanel.GetComponent<RectTransform>();
		RectTransform ART = Assets[0].Ob.GetComponent<RectTransform>();
		
		Vector2 Position = ART.anchoredPosition;
		
		// Adjust Pivot
		
		Rect OR = MRT.rect;
		// Turns the marker's local position into pivot fractions; e.g. (250,-100) in a 1000x500
		// rect gives (0.25, 0.8).
		Vector2 Pvt = new Vector2(Position.x/MRT.rect.width,1.0f+Position.y/MRT.rect.height);
		
		MRT.pivot = Pvt;
		Rect NR = MRT.rect;
		
		// Changing the pivot moves the rect; subtracting that offset holds the map still before
		// the slide starts.
		Vector2 Of = new Vector2(NR.xMin-OR.xMin,NR.yMin-OR.yMin);
		
		MRT.anchoredPosition -= Of;
		
		SlideIntoPlace = Time.time;
		FromPos = MRT.anchoredPosition;
		ToPos = Vector2.zero;
	}
	

	/// <summary>
	/// Same level switch and pivot as FocusOnAsset, but the marker is set at the anchor
	/// immediately, with no slide.
	/// </summary>
	public void ForceFocusOnAsset()
	{
		// Switch To Map That Asset Is On - Fixed Temporarily to Asset 0
		
		if (Assets[0].OnLevel != (LevelNumber+1))
		{
			LevelNumber = Assets[0].OnLevel-1;
			MapTransDest = LevelNumber;
			CurrentMap = Maps[LevelNumber];
			if (CurrentMap.Texture == null) 
			{
				
				StartCoroutine(LoadActiveMap());
				
			}
			else 
			{
				MapPanel.sprite = Sprite.Create(CurrentMap.Texture,new Rect(0,0,CurrentMap.Texture.width,CurrentMap.Texture.height),new Vector2(0,0));
			}
			
			LevelName.text = CurrentMap.Name;
			UpButton.interactable = LevelNumber>0;
			DownButton.interactable = LevelNumber<Maps.Count-1;
			Realign();
			
		}
		
		// Pan to Show Asset
		RectTransform MRT = MapPanel.GetComponent<RectTransform>();
		RectTransform ART = Assets[0].Ob.GetComponent<RectTransform>();
		
		Vector2 Position = ART.anchoredPosition;
		
		// Adjust Pivot
		
		Rect OR = MRT.rect;
		Vector2 Pvt = new Vector2(Position.x/MRT.rect.width,1.0f+Position.y/MRT.rect.height);
		
		MRT.pivot = Pvt;
		MRT.anchoredPosition = Vector2.zero;
		
	}

	/// <summary>
	/// Same as FocusOnAsset for asset 1, and does nothing unless at least two assets exist.
	/// </summary>
	public void FocusOnLocation()
	{
		// Switch To Map That Location Is On - Fixed Temporarily to Location 2
		
		if (Assets.Count>1)
		{
			if (Assets[1].OnLevel != (LevelNumber+1))
			{
				LevelNumber = Assets[1].OnLevel-1;
				MapTransDest = LevelNumber;
				CurrentMap = Maps[LevelNumber];
				if (CurrentMap.Texture == null) 
				{
					
					StartCoroutine(LoadActiveMap());
					
				}
				else 
				{
					MapPanel.sprite = Sprite.Create(CurrentMap.Texture,new Rect(0,0,CurrentMap.Texture.width,CurrentMap.Texture.height),new Vector2(0,0));
				}
				
				LevelName.text = CurrentMap.Name;
				UpButton.interactable = LevelNumber>0;
				DownButton.interactable = LevelNumber<Maps.Count-1;
				Realign();
				
			}
			
			// Pan to Show Asset
			RectTransform MRT = MapPanel.GetComponent<RectTransform>();
			RectTransform ART = Assets[1].Ob.GetComponent<RectTransform>();
			
			Vector2 Position = ART.anchoredPosition;
			
			// Adjust Pivot
			
			Rect OR = MRT.rect;
			Vector2 Pvt = new Vector2(Position.x/MRT.rect.width,1.0f+Position.y/MRT.rect.height);
			
			MRT.pivot = Pvt;
			Rect NR = MRT.rect;
			
			Vector2 Of = new Vector2(NR.xMin-OR.xMin,NR.yMin-OR.yMin);
			
			MRT.anchoredPosition -= Of;
			
			SlideIntoPlace = Time.time;
			FromPos = MRT.anchoredPosition;
			ToPos = Vector2.zero;
		}
	}

	/// <summary>
	/// Lower indices are "up". Starts the transition from the current scale and disables the
	/// Animator so it leaves the scale alone; Close re-enables it. A missing image starts
	/// downloading now, and the midpoint swap shows DefaultTexture until it arrives.
	/// </summary>
	public void MapUp()
	{
		if (LevelNumber==0) return;
		MapTransDest = LevelNumber-1;
		MapTransTimer = Time.time;
		MapTransScale = MapPanel.transform.localScale;
		GetComponent<Animator>().enabled = false;
		if (Maps[MapTransDest].Texture==null) 
		{
			StartCoroutine(LoadActiveMap());
		}
		if (MapTransDest==0) UpButton.interactable = false;
		DownButton.interactable = true;
	}

	/// <summary>
	/// Mirror of MapUp toward the next index; it returns early on the last level.
	/// </summary>
	public void MapDown()
	{
		if (LevelNumber==Maps.Count-1) return;
		MapTransDest = LevelNumber+1;
		MapTransTimer = Time.time;
		MapTransScale = MapPanel.transform.localScale;
		GetComponent<Animator>().enabled = false;
		if (Maps[MapTransDest].Texture==null) 
		{
			StartCoroutine(LoadActiveMap());
		}
		if (MapTransDest==Maps.Count-1) DownButton.interactable = false;
		UpButton.interactable = true;
	}
}
