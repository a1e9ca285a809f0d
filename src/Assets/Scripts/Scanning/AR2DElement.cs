/*
 * Builds the 2D panels shown for a scanned AR marker or asset from the XML of the server's
 * getardetails call. SetOverlay starts it: when connected and not in marker mode, it shows a
 * loading panel and runs RequestAsset or RequestMarker as a coroutine. The parsed document then
 * goes to CreateTwoD, which picks a template and fills it through ShowMultipleTargets,
 * ShowIdentity, ShowMarker or ShowInfo, and ShowInfo may divert to ShowMenu or ShowRels. The
 * document, Mode, overlay and lock flag stay in fields so Refresh can redraw without refetching.
 * Live values become SharedVariable components registered with DynamicServerSource.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Sits on the scanned object next to an ARTagInfo component, which SetOverlay, CreateTwoD and
/// CreateError read for the tag's ARDIID, MarkerID and Fake flag. Start registers it with
/// AR2DCanvas, and OnDestroy undoes that and removes the extra tracking objects it created.
/// </summary>
public class AR2DElement : MonoBehaviour, IAR2D {

    private string ARDIID = string.Empty; // Detailed information about this asset
    /// <summary>
    /// Read by ShowInfo: "menu" diverts to ShowMenu, "relationships" diverts to ShowRels, and any
    /// other value draws the property view. Refresh sets it, and asking for the mode already set
    /// drops back to "Details".
    /// </summary>
    private string Mode = string.Empty; // Decide on what mode we're currently viewing this asset in!

    public GameObject Marker; // Marker Template - generic asset, no ARDI data available
    public GameObject Ident; // Identity Template - Tag ID only
    public GameObject Info; // Information - all details about a tag
    public GameObject Error; // Template object - shows errors
    public GameObject Multiple; // Multiple Targets! Allow the player to choose between Assets fitting the specified Tag ID
    public GameObject Loading; // On data fetch...
    public GameObject Templates;  // Templates of text etc.

    public Sprite BackButton;

    /// <summary>
    /// Kept after a successful request so Refresh can redraw from it. It is replaced on every
    /// request, and Refresh needs one to exist.
    /// </summary>
    private XmlDocument ARDIDoc; // When asking for data, we expect this from /api/getardetails

    /// <summary>
    /// Maps each live binding key to the SharedVariable created for it: source:id:node for
    /// properties, asset:-1:alertid for alerts. ShowInfo clears it, fills it while drawing and then
    /// hands every entry to DynamicServerSource. A duplicate key makes Add throw, which the callers
    /// catch.
    /// </summary>
    Dictionary<string, SharedVariable> VariableNames = new Dictionary<string, SharedVariable>();
    /// <summary>
    /// Binding keys that are passed to DynamicServerSource.AddData with false instead of true.
    /// STATUS, STATE, ENUM and LOOKUP rows add their key here; measurement and alert rows do not.
    /// </summary>
    List<string> DontAnimate = new List<string>();

    /// <summary>
    /// Every pointer created by ShowMultipleTargets for an asset with a fixed offset. OnDestroy
    /// walks this list to unregister and destroy the pointer, its alignment parent and its offset
    /// object.
    /// </summary>
    List<OffsetTrackItem> OffsetTracking = new List<OffsetTrackItem>();

    /// <summary>
    /// Copied from ARTagInfo in SetOverlay. It is used later as a lock key in ShowInfo, ShowMenu,
    /// ShowRels and Refresh, and as the marker passed to ShowMultipleTargets.
    /// </summary>
    private int MarkerID;

    private GameObject Overlay; // Overlay to draw on...
    private GameObject Loader; // Wait object - if we're waiting on another scan etc.

    /// <summary>
    /// Set by the lock button on the loading panel while a request is in flight. LoadingIndicator
    /// resets it to false, and the detail views treat true as already locked when they draw.
    /// </summary>
    private bool LockWhenLoaded;
    /// <summary>
    /// The ID that the loading panel's lock button acts on; ToggleLoadingLock passes it to
    /// MultiTagger.Lock. It is the asset ID when the tag has one, otherwise the marker ID.
    /// </summary>
    private int LoadingMarkerID;

    /// <summary>
    /// Prefab cloned for each on-screen pointer made by ShowMultipleTargets. The clone must contain
    /// a child named Heading with a Text component, and may carry a PerformFakeScan.
    /// </summary>
    public GameObject LocationPointer;

    /// <summary>
    /// Receives an Image and a URL for each warning icon in a WARNINGS property, so the picture is
    /// fetched from the server's media folder.
    /// </summary>
    public WebSpriteLoader ExternalTextureLoader;


    // Converts a Text Label of the type [type]-[ID]-[Description] into a cleaner looking [Description][ID][Type] format, in camelcase
    // assuming that we want to keep the description exactly the same
    private string CleanPropName(string s)
    {
        // LastIndexOf splits on the final " - " only and moves the tail to the front. "Pump -
        // Inlet Pressure" becomes "Inlet Pressure Pump", "A - B - C" becomes "C A - B", and text
        // without the separator is returned unchanged.
        int i = s.LastIndexOf(" - ");
        if (i != -1)
        {
            return s.Substring(i + 3) + " " + s.Substring(0,i);
        }
        return s;
    }

    /// <summary>
    /// Bookkeeping for one pointer made in ShowMultipleTargets. Obj is the LocationPointer clone,
    /// Parent is the alignment object it sits under, Proxy is the offset object placed under the 3D
    /// parent, and Offset is the scaled offset used for Proxy.
    /// </summary>
    class OffsetTrackItem {
        public GameObject Obj;
        public GameObject Parent;
        public GameObject Proxy;

        public Vector3 Offset;
    };

    // Displays static "multiple targets" mode
    // Used when we believe that a static mode is right for sure
    private void ShowMultipleTargets(GameObject Base, ARTagInfo Inf, int Marker, int ID, string Name, string Desc, XmlNode PN)
    {

        // The row template is found by name anywhere under Base and switched off, so each clone
        // made in the second pass starts inactive until its fields are filled and it is switched
        // on.
        GameObject TaggerTemplate = GetTemplateObject(Base, "Button");

        TaggerTemplate.SetActive(false);

        GameObject Container = GetTemplateObject(Base, "Details");

        float YPos = 0.0f;

        

        // Counts assets that got a floating pointer instead of a list row; the collapse test after
        // the first pass compares it with the number of child nodes.
        int Removed = 0;

        // Overwritten for every asset that did not get a pointer. After the first pass they hold
        // the last such asset, which the collapse case turns into a pointer of its own.
        string FoundName = string.Empty;
        string FoundTag = string.Empty;

        bool MultiTagOnly = false;

        try
        {
            // Any exception from MultiTagger is treated as not visible. That turns off the
            // ARDISTANCE handling below and leaves every asset as a list row.
            MultiTagOnly = MultiTagger.Instance.IsMarkerVisible(Marker);
        }
        catch
        {
            MultiTagOnly = false;
        }

        // First pass: read each asset's name and id. When the marker is visible, give every asset
        // with an ARDISTANCE property its own pointer in the scene.
        foreach (XmlNode Nd in PN.ChildNodes)
        {
            string AssetName = string.Empty;
            string ElementID = string.Empty;

            foreach (XmlNode n in Nd.ChildNodes)
            {
                if (n.Name == "name")
                {
                    AssetName = n.InnerText;
                }

                if (n.Name == "id")
                {
                    ElementID = n.InnerText;
                }
            }

            // Looked up for each asset because the offset object created below is parented under
            // it.
            GameObject AR3DParent = AR2DCanvas.GetParentFor(Base);

            bool Found = false;
            
            if (MultiTagOnly)
            { 
                foreach (XmlNode n in Nd.ChildNodes)
                {
                    if (n.Name == "properties")
                    {
                        foreach (XmlNode p in n.ChildNodes)
                        {
                            // Each property node must have a type attribute, or this line throws.
                            // Only the first ARDISTANCE property of an asset is used, because of
                            // the break below.
                            if (p.Attributes["type"].Value == "ARDISTANCE")
                            {
                                Debug.Log("This item has an AR distance!");
                                Found = true;                                

                                // Used when the distance text cannot be parsed. It is still
                                // divided by the marker size below, like a parsed value.
                                Vector3 Distance = new Vector3(0, 0.4f, 2.0f); // Anywhere in the scene by default
                                string DistanceText = string.Empty;
                                string MarkerText = string.Empty;

                                foreach (XmlNode o in p.ChildNodes) {
                                    if (o.Name == "markersize")
                                    {
                                        MarkerText = o.InnerText;
                                    }    

                                    if (o.Name == "distance")
                                    {
                                        DistanceText = o.InnerText;
                                        
                                    }
                                }

                                Removed++;

                                // The distance text is three comma-separated numbers, x,y,z. Fewer
                                // parts or a bad number leave the default and only log an error.
                                string[] Els = DistanceText.Split(',');
                                try
                                {
                                    Distance = new Vector3(float.Parse(Els[0]), float.Parse(Els[1]), float.Parse(Els[2]));
                                }
                                catch
                                {
                                    Debug.LogError("Cannot Parse Distance!");
                                }

                                // Distance to Meters:
                                float Markersize = 25.0f; // Natural size!

                                try
                                {
                                    Markersize = float.Parse(MarkerText);
                                }
                                catch
                                {

                                }

                                // Scales the offset by the marker size, which stays 25 when
                                // markersize is missing or not a number. A distance of 0,10,50
                                // with markersize 25 gives (0, 0.4, 2).
                                Distance /= Markersize;
                                Debug.Log("Processed Offset: " + Distance);

                                // Proper Actual Offset:                                
                                GameObject ARAlign = new GameObject();
                                // The alignment object is attached to Base's grandparent with
                                // local values kept, so it starts at that object's origin; its
                                // world rotation and local scale are then reset.
                                ARAlign.transform.SetParent(Base.transform.parent.parent, false);
                                ARAlign.transform.rotation = Quaternion.identity;
                                ARAlign.transform.localScale = Vector3.one;
                                ARAlign.name = "Base Position For #" + ElementID;

                                GameObject Offset = new GameObject();
                                // The offset object is placed under the 3D parent found for Base,
                                // at the scaled distance in that parent's local space.
                                Offset.transform.SetParent(AR3DParent.transform, false);
                                Offset.transform.localPosition = Distance;
                                Offset.transform.localRotation = Quaternion.identity;
                                Offset.transform.localScale = Vector3.one;
                                Offset.name = "Tracking Offset For #" + ElementID;
                                // --=

                                // Magic - link the 2D object to the 3D one

                                AROverlayInstance Instance = ARAlign.AddComponent<AROverlayInstance>();
                                // The AROverlayInstance on the alignment object points back at the
                                // offset object, the same kind of pairing SetOverlay makes between
                                // the overlay and this element.
                                Instance.Original = Offset;

                                // The pointer clone is parented with its local values kept and
                                // switched on explicitly.
                                GameObject Proxy = Instantiate(LocationPointer);
                                Proxy.transform.SetParent(ARAlign.transform, false);
                                Proxy.SetActive(true);

                                // Recorded so OnDestroy can unregister and destroy the pointer,
                                // its alignment object and its offset object.
                                OffsetTrackItem Item = new OffsetTrackItem();
                                Item.Obj = Proxy;
                                Item.Parent = ARAlign;
                                Item.Proxy = Offset;
                                Item.Offset = Distance;
                                
                                OffsetTracking.Add(Item);

                                GameObject TitleHolder = GetTemplateObject(Proxy, "Heading");
                                TitleHolder.GetComponent<Text>().text = AssetName;

                                // GetComponentInChildren also checks Proxy itself. When a
                                // PerformFakeScan is found, the scan button is primed with this
                                // asset's id.
                                PerformFakeScan FakeScan = Proxy.GetComponentInChildren<PerformFakeScan>();

                                if (FakeScan != null)
                                {
                                    FakeScan.ARDIID = ElementID;
                                }

                                // Registers Offset against ARAlign with a zero extra offset. The
                                // collapse case below makes the same call for its single pointer.
                                AR2DCanvas.Register(Offset, ARAlign, Vector3.zero);
                                // End of Magic -- the above will cause the 2D element to be 'Eyeballed'


                                break;
                            }
                        }
                    }
                }

                // Only assets without a pointer update the fallback name and tag.
                if (!Found)
                {
                    FoundName = AssetName;
                    FoundTag = ElementID;
                }
            }
        }

        // Collapse case: when at most one asset is left without a pointer, the list is hidden.
        // With three child assets of which two had ARDISTANCE, Removed is 2 and 2 >= 3 - 1, so the
        // remaining asset gets a pointer instead of a one-row list.
        if (Removed >= PN.ChildNodes.Count - 1) // We're down to a list of Zero!
        {
            // Hides the parent of Base, taking the list panel out of view.
            Base.transform.parent.gameObject.SetActive(false);

            // A variant of this code!

            if (FoundTag == string.Empty) // Don't bother on this type of object :)
            {
                // With no leftover asset, only the pointers made in the first pass remain.
                return;
            }

            // The leftover asset gets a pointer with zero offset, so its offset object sits at the
            // origin of the 3D parent. The steps mirror the loop above.
            Vector3 Distance = new Vector3(0, 0.0f, 0.0f);

            GameObject AR3DParent = AR2DCanvas.GetParentFor(Base);

            GameObject ARAlign = new GameObject();
            ARAlign.transform.SetParent(Base.transform.parent.parent);
            ARAlign.transform.rotation = Quaternion.identity;
            ARAlign.transform.localScale = Vector3.one;
            ARAlign.name = "Base Position For #" + FoundTag;

            GameObject Offset = new GameObject();
            Offset.transform.SetParent(AR3DParent.transform);
            Offset.transform.localPosition = Distance;
            Offset.transform.rotation = Quaternion.identity;
            Offset.transform.localScale = Vector3.one;
            Offset.name = "Tracking Offset For #" + FoundTag;
            // --=

            // Magic - link the 2D object to the 3D one
            Removed++;

            GameObject Proxy = Instantiate(LocationPointer);
            Proxy.transform.SetParent(ARAlign.transform, false);
            Proxy.SetActive(true);

                OffsetTrackItem Item = new OffsetTrackItem();
                Item.Obj = Proxy;
                Item.Parent = ARAlign;
                Item.Proxy = Offset;
                Item.Offset = Distance;
                
                OffsetTracking.Add(Item);

            GameObject TitleHolder = GetTemplateObject(Proxy, "Heading");
            TitleHolder.GetComponent<Text>().text = FoundName;

            PerformFakeScan FakeScan = Proxy.GetComponentInChildren<PerformFakeScan>();

            if (FakeScan != null)
            {
                FakeScan.ARDIID = FoundTag;
            }

            AR2DCanvas.Register(Offset, ARAlign, Vector3.zero);
            // End of Magic -- the above will cause the 2D element to be 'Eyeballed'

            return;
        }

        // Second pass: each asset that did not get a pointer becomes a button row, stacked 35
        // units apart from the top of the Details container.
        foreach (XmlNode Nd in PN.ChildNodes)
        {
            string AssetName = string.Empty;
            string ElementID = string.Empty;

            foreach (XmlNode n in Nd.ChildNodes)
            {
                if (n.Name == "name")
                {
                    AssetName = n.InnerText;
                }

                if (n.Name == "id")
                {
                    ElementID = n.InnerText;
                }
            }


            bool Found = false;

            // The ARDISTANCE test is repeated here, so the choice between row and pointer matches
            // the first pass.
            if (MultiTagOnly)
            {
                
                foreach (XmlNode n in Nd.ChildNodes)
                {
                    if (n.Name == "properties")
                    {
                        foreach (XmlNode p in n.ChildNodes)
                        {
                            if (p.Attributes["type"].Value == "ARDISTANCE")
                            {
                                Found = true;
                                break;
                            }
                        }
                    }
                }
            }


            if (Found) // Remove this asset from the list - we've got it tied to our tag now!
            {
                continue;
            }

            // Clones inherit the inactive state set on the template above.
            GameObject Options = Instantiate(TaggerTemplate);

            if (Options == null)
            {
                Debug.LogError("Failed to create an instance!");
            }


            // The transform values are set before parenting, and SetParent keeps them as local
            // values, so the row lands at x 10 and at YPos within Details.
            Options.transform.localPosition = new Vector3(10, YPos, 0);
            Options.transform.localRotation = Quaternion.identity;
            Options.transform.localScale = Vector3.one;
            Options.transform.SetParent(Container.transform, false);


            GameObject Nm = GetTemplateObject(Options, "Text");
            Text Button;

            Button = Nm.GetComponent<Text>();
            Button.text = AssetName;

            PerformFakeScan PFS = Options.GetComponent<PerformFakeScan>();
            // The row's PerformFakeScan gets the asset id. The row template must carry that
            // component, or this line throws.
            PFS.ARDIID = ElementID;

            Options.SetActive(true);
            // Each row takes 35 units, so YPos ends at minus 35 times the number of rows.
            YPos -= (35.0f);
        }

        // The panel height is the rows plus 75, held between 150 and 350. Four rows give YPos
        // -140, Tally -215 and a 215-high panel; one row gives -110, raised to 150; eleven rows
        // give -460, cut to 350.
        float Tally = YPos;
        Tally -= 75.0f;

        GameObject Panel = GetTemplateObject(Base, "Panel");
        float Real = Tally;
        if (Mathf.Abs(Real) > 350.0f)
        {
            Real = -350.0f;
        }

        if (Mathf.Abs(Real) < 150.0f)
        {
            Real = -150.0f;
        }

        RectTransform T = Panel.GetComponent<RectTransform>();
        T.sizeDelta = new Vector2(350, -Real);

        Panel = GetTemplateObject(Base, "ScrollRegion");

        T = Panel.GetComponent<RectTransform>();
        // Zeroing offsetMin pins the scroll region's lower-left edge to its anchors.
        T.offsetMin = new Vector2(0.0f, 0.0f);

        Panel = GetTemplateObject(Base, "Details");

        T = Panel.GetComponent<RectTransform>();
        // Details gets a height delta of -Tally - 75, which equals -YPos (140 for four rows),
        // independent of the clamped panel height.
        T.sizeDelta = new Vector2(0.0f, -Tally - 75.0f);
    }

    // Display the identity of an asset
    private void ShowIdentity(GameObject Base, int ID, string Name, string Desc, XmlNode Doc)
    {

        // Fills the ident template: Name goes in Heading, the location prefix from fullname goes
        // in Location, and the description leads with the equipment tag when there is one.
        GameObject Holder = GetTemplateObject(Base, "Heading");

        Text Out;

        Out = Holder.GetComponent<Text>();
        Out.text = Name;

        string SensedLocation = string.Empty;
        string Pointer = string.Empty;

        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "properties")
            {
                foreach(XmlNode n in Nd.ChildNodes)
                {
                    // XmlNode.Attributes is null for non-element nodes such as text or comments,
                    // so those children are skipped.
                    if (n.Attributes == null) // no properties
                    {
                        continue;
                    }

                    // Every element child must have a name attribute; otherwise GetNamedItem
                    // returns null and .Value throws.
                    string PropertyName = n.Attributes.GetNamedItem("name").Value;
                    XmlNode Typ = n.Attributes.GetNamedItem("type");
            
                    if (Typ != null)
                    {
                        // A property counts as the tag when its type is TAG or when it is named
                        // Equipment Tag. A later match overwrites an earlier one.
                        if (Typ.Value == "TAG" || PropertyName == "Equipment Tag")
                        {
                            Pointer = GetXml(n, "text");
                        }
                    }
                }


                
            }

            if (Nd.Name == "fullname")
            {
                SensedLocation = Nd.InnerText;
                // Strips the asset's own name from the end of fullname: "Site Area 2 Pump 3" with
                // Name "Pump 3" leaves "Site Area 2". This needs fullname to be at least as long
                // as Name, or Substring throws.
                SensedLocation = SensedLocation.Substring(0, SensedLocation.Length - Name.Length).Trim();
            }


        }

        // With a tag "P-101" and the description "Feed pump", the text becomes "P-101 - Feed
        // pump". With no description, it becomes the tag, a blank line and "No Description
        // Available".
        if (Pointer != string.Empty)
        {
            if (Desc != string.Empty)
            {
                Desc = Pointer + " - " + Desc;
            }
            else
            {
                Desc = Pointer + "\r\n\r\nNo Description Available";
            }
        }

        if (Desc == string.Empty)
        {
            Desc = "No Description Available";
        }

        Holder = GetTemplateObject(Base, "Location");
        Out = Holder.GetComponent<Text>();
        Out.text = SensedLocation; // Full Location of this assert


        // After the two steps above Desc cannot be empty, so the Description text is always set.
        if (Desc != string.Empty)
        {
            Holder = GetTemplateObject(Base, "Description");
            Out = Holder.GetComponent<Text>();
            Out.text = Desc;
        }
    }

    // Display a 'marker' - something in the database, but with no data we can access
    private void ShowMarker(GameObject Base, ARTagInfo Inf)
    {
        // The marker template must have its label as the first child of its first child.
        var T = Base.transform.GetChild(0).GetChild(0);
        var Comp = T.gameObject.GetComponent<Text>();

        Comp.text = "Marker " + Inf.MarkerID;
    }

    // Display an error message on the error template
    private void ShowError(GameObject Base, string Msg)
    {
        // The raw message is logged before known server replies are swapped for friendlier text.
        Debug.LogError("ARDI Request Error Message: '" + Msg + "'");

        // StartsWith still matches after CreateError has appended " (Tag # n)", so "404 Not Found
        // (Tag # 7)" is replaced with the connection hint.
        if (Msg.StartsWith("404 Not Found"))
        {
            Msg = "Your server did not respond correctly to the ARDI request. Please ensure your connection settings are correct.";
        }

        if (Msg.StartsWith("Invalid Authentication Code"))
        {
            Msg = "This ARDI server requires a username and password - you can not access this data without valid credentials.";
        }

        // The error template's message Text is the second child of its first child.
        var T = Base.transform.GetChild(0).GetChild(1);
        var Comp = T.gameObject.GetComponent<Text>();

        Comp.text = Msg;
    }


    public void ToggleLoadingLock()
    {
        // Flips the flag that the detail views read when they finish drawing. It also passes the
        // new state to MultiTagger, together with the overlay, for the ID the loading panel was
        // made for.
        LockWhenLoaded = !LockWhenLoaded;
        MultiTagger.Lock(LoadingMarkerID, LockWhenLoaded, Overlay);
    }

    // Indicates to the player that we're busy
    // asking the server for a response
    private void LoadingIndicator(GameObject Ovr, int ID = 0)
    {
        // Only one loading panel exists at a time: the previous one is destroyed, the overlay is
        // emptied, and a fresh copy of Loading is put on it.
        if (Loader != null)
        {
            Destroy(Loader);
        }

        Loader = null;

        // Works on the Overlay field, so SetOverlay assigns that field before calling this.
        CleanObject(Overlay);

        GameObject Wait = Instantiate(Loading);

        // A new request starts unlocked; the lock button on the loading panel can set the flag
        // again before the answer arrives.
        LockWhenLoaded = false;

        Wait.transform.localPosition = Vector3.zero;
        Wait.transform.localRotation = Quaternion.identity;
        Wait.transform.localScale = Vector3.one;
        Wait.transform.SetParent(Overlay.transform, false);

        // The loading prefab needs a child named Lock with a ToggleLoadingLock component, which
        // calls back into this element.
        GameObject LockButton = GetTemplateObject(Wait, "Lock");
        var LockToggle = LockButton.GetComponent<ToggleLoadingLock>();
        LockToggle.element = this;
        // Remembered so ToggleLoadingLock knows which ID to lock.
        LoadingMarkerID = ID;

        // If MultiTagger already holds a lock for this ID, the button is shown locked from the
        // start.
        if (MultiTagger.Locked(ID))
        {
            LockToggle.LockedByDefault();
        }

        Overlay.SetActive(true);
        Wait.SetActive(true);
        // Stored so CreateTwoD and CreateError can destroy it once the answer or an error arrives.
        Loader = Wait;
    }

    // Entry point - do something when we are 'eyeballed' - scanned in 2D
    // or have gained a lock on our 3D scanner too.
    public void SetOverlay(GameObject Ovr)
    {
        // Must come first, because LoadingIndicator, CreateTwoD and CreateError all place their
        // panels on this field.
        Overlay = Ovr;

        ARDIServer CurrentServer = DataCore.GetCore().GetComponent<ARDIServer>();

        ARTagInfo Info = gameObject.GetComponent<ARTagInfo>();

        ARMode Current = DataCore.GetCore().GetComponent<ARMode>();

        // Marker mode never contacts the server: CreateTwoD with a null document draws the plain
        // marker panel. The same happens when the server is not connected.
        if (Current.CurrentMode == ARMode.ModeType.marker)
        {
            CreateTwoD(null, false);
        }
        else if (CurrentServer.Connected)
        {
            // A tag with an ARDIID asks for that asset, and int.Parse needs the id to be numeric
            // for the loading lock. A tag with only a marker number asks by marker instead.
            if (Info.ARDIID != string.Empty)
            {
                LoadingIndicator(Ovr, int.Parse(Info.ARDIID));
                StartCoroutine(RequestAsset(Info.ARDIID)); // Attempt to find out all about this tag
            }
            else
            {
                LoadingIndicator(Ovr, Info.MarkerID);
                StartCoroutine(RequestMarker(Info.MarkerID)); // Attempt to find out all about this tag
            }
        }
        else
        {
            CreateTwoD(null, false);
        }

        // These fields are set after the coroutines start, but a coroutine only draws after its
        // request has yielded, so ShowInfo and Refresh see the values set here. The marker-mode
        // path draws at once but reads ARTagInfo directly.
        MarkerID = Info.MarkerID;
        ARDIID = Info.ARDIID;

        // Links the overlay back to this element's GameObject through an AROverlayInstance.
        var CopyInst = Overlay.AddComponent<AROverlayInstance>();
        CopyInst.Original = gameObject;

    }

    // Removes all children
    private void CleanObject(GameObject G)
    {
        // Unity's Destroy only takes effect at the end of the frame, so childCount does not shrink
        // during the loop and every child is reached.
        for (int i = 0; i < G.transform.childCount; i++)
        {
            Destroy(G.transform.GetChild(i).gameObject);
        }
    }

    // Force a refresh/clearout for the AR Element
    public void Refresh(string X)
    {
        // Redraws the current document in a new mode: the overlay is emptied and CreateTwoD
        // rebuilds the panel from ARDIDoc without a new request.
        Debug.Log("Refreshing AR Instance");
        bool LockState = false;
        if (MultiTagger.Locked(MarkerID))
        {
            LockState = true;
        }

        CleanObject(Overlay);

        // Asking for the mode already shown toggles back to the default, so calling
        // Refresh("menu") twice goes to menu and then to Details.
        if (X == Mode)
        {
            Mode = "Details";
        }
        else
        {
            Mode = X;
        }


        // Needs ARDIDoc from an earlier successful request; before that it is null and this call
        // throws.
        XmlNodeList Check = ARDIDoc.GetElementsByTagName("asset");

        // More than one asset element means the multiple-targets list, drawn from the parent that
        // holds the assets.
        if (Check.Count > 1)
        {
            CreateTwoD(Check[0].ParentNode, true);
        }
        else
        {
            // With no asset element, the XmlNodeList indexer returns null, so CreateTwoD falls
            // back to the marker panel.
            CreateTwoD(Check[0], false);
        }
    }

    // Create 2D display
    // Allow Multi to control whether this asset is temporarily located to its original position
    // or in a multi-tag.
    private void CreateTwoD(XmlNode Doc, bool Multi = false)
    {

        // Whichever path led here, the loading panel is removed first.
        if (Loader != null)
        {
            Destroy(Loader);
            Loader = null;
        }

        ARTagInfo Info = gameObject.GetComponent<ARTagInfo>();
        ARMode Current = DataCore.GetCore().GetComponent<ARMode>();

        ARMode.ModeType DisplayMode = Current.CurrentMode;

        GameObject ARGO = null;
        // A null document forces the marker template, whatever the current AR mode.
        if (Doc == null)
        {
            DisplayMode = ARMode.ModeType.marker;
        }

        // The AR mode picks the template prefab; the Multi flag below overrides it with the
        // Multiple template.
        switch (DisplayMode)
        {
            case ARMode.ModeType.info:
                {
                    ARGO = this.Info;
                    break;
                }
            case ARMode.ModeType.ident:
                {
                    ARGO = Ident;
                    break;
                }
            case ARMode.ModeType.marker:
                {
                    ARGO = Marker;
                    break;
                }
        }

        if (Multi)
        {
            ARGO = Multiple;
        }



        string Nm = string.Empty;
        string Desc = string.Empty;
        int ID = 0;

        // Only direct children named name, id and description are read. The id must parse as an
        // integer, and a missing id leaves 0.
        if (Doc != null)
        {
            foreach (XmlNode Nd in Doc.ChildNodes)
            {
                if (Nd.Name == "name")
                {
                    Nm = Nd.InnerText;
                }

                if (Nd.Name == "id")
                {
                    ID = int.Parse(Nd.InnerText);          
                }

                if (Nd.Name == "description")
                {
                    Desc = Nd.InnerText;
                }
            }
        }

        float CanvasSize = 1.0f;

        // The new panel is parented to the overlay with local values kept, so it sits at the
        // overlay's origin with unit scale.
        GameObject NewTwoD = Instantiate(ARGO);
        NewTwoD.transform.localPosition = Vector3.zero;
        NewTwoD.transform.localRotation = Quaternion.identity;
        NewTwoD.transform.localScale = Vector3.one;
        NewTwoD.transform.SetParent(Overlay.transform, false);



        // The multiple-targets view has its own layout and skips the mode-specific filling and the
        // self-destruct timer below.
        if (Multi)
        {
            ShowMultipleTargets(NewTwoD, Info, MarkerID, ID, Nm, Desc, Doc);
            NewTwoD.SetActive(true);
            return;
        }

        // ShowInfo receives the marker number from ARTagInfo and the asset id from the document.
        if (DisplayMode == ARMode.ModeType.info)
        {
            ShowInfo(NewTwoD, Info.MarkerID, ID, Nm,Desc, Doc);
        }

        if (DisplayMode == ARMode.ModeType.ident)
        {
            ShowIdentity(NewTwoD, ID, Nm, Desc, Doc);
            if (Info.Fake) // Undo forced ARDI asset association - Show these tags for just 2 seconds
            {
                SetTimer();
            }
        }

        if (DisplayMode == ARMode.ModeType.marker)
        {
            ShowMarker(NewTwoD, Info);
            if (Info.Fake) // Undo forced ARDI asset association - Show these tags for just 2 seconds
            {
                SetTimer();
            }
        }

        NewTwoD.SetActive(true);
    }

    private void SetTimer()
    {
        // Adds a SelfDestruct component to this element's GameObject with a 2-second timeout. The
        // ident, marker and error paths call this for Fake tags.
        SelfDestruct s = gameObject.AddComponent<SelfDestruct>();
        s.SetTimeout(2.0f);
    }

    // Create an error box to warn the player

    private void CreateError(string ErrorMessage, string TagID)
    {
        // Replaces the loading panel with the error template on the overlay and fills it through
        // ShowError.
        GameObject ARGO = Error;
        Destroy(Loader);
        GameObject NewTwoD = Instantiate(ARGO);               
        NewTwoD.transform.SetParent(Overlay.transform, false);

        NewTwoD.transform.localPosition = Vector3.zero;
        NewTwoD.transform.localRotation = Quaternion.identity;
        NewTwoD.transform.localScale = new Vector3(1, 1, 1);

        NewTwoD.SetActive(true);

        ShowError(NewTwoD, ErrorMessage + " (Tag # " + TagID + ")");

        try {
            // Reports the failed ID to MultiTagger when it is numeric. A non-numeric TagID makes
            // int.Parse throw, which is swallowed, so nothing is reported.
            MultiTagger.BadScan(int.Parse(TagID));
        }
        catch
        {

        }

        var T = GetComponent<ARTagInfo>();
        // Fake tags are removed after 2 seconds even when the request failed.
        if (T.Fake)
        {
            SetTimer();
        }

        return;
    }

    // Compares the "type" of XmlNodes for the purpose of sorting alphabetically, but typing
    // grouping up.
    private int CompareXmlNodes(XmlNode A, XmlNode B)
    {
        // Each node must carry a type attribute. Before comparing, DETAIL gets a Y prefix and
        // FETCHPAGE, URL and ASSETREF get a Z prefix, so they sort after the other types: TEXT,
        // WARNINGS, YDETAIL, ZASSETREF, ZFETCHPAGE, ZURL.
        string L = A.Attributes["type"].Value;
        string R = B.Attributes["type"].Value;

        if (L == "FETCHPAGE")
        {
            L = "Z" + L;
        }

        if (L == "DETAIL")
        {
            L = "Y" + L;
        }


        if (L == "URL")
        {
            L = "Z" + L;
        }

        if (L == "ASSETREF")
        {
            L = "Z" + L;
        }


        if (R == "FETCHPAGE")
        {
            R = "Z" + R;
        }

        if (R == "DETAIL")
        {
            R = "Y" + R;
        }

        if (R == "URL")
        {
            R = "Z" + R;
        }

        if (R == "ASSETREF")
        {
            R = "Z" + R;
        }

        // Types that share a prefix keep their alphabetical order among themselves. Equal types
        // return 0, and List.Sort is not stable, so their relative order may change.
        return L.CompareTo(R);

    }

    // Make a request of the server for Marker Info
    IEnumerator RequestMarker(int ID)
    {
        // Fetches details for a marker number rather than an asset. It uses the same endpoint and
        // handling as RequestAsset, but with artag= instead of asset=.
        ARDIServer Srv = null;
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        string Query = "artag=" + ID.ToString();

        // The full URL, including the query, goes through Srv.Sign before the request is made; the
        // log line shows the URL before signing.
        WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/getardetails?" + Query));
        Debug.Log("Accessing http://" + Srv.WebURL + "/api/getardetails?" + Query);

        // Suspends the coroutine until the download finishes; everything below runs on a later
        // frame.
        yield return www;
        // Transport or HTTP errors go to CreateError, with the marker number as the tag.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Error - " + www.error);
            CreateError(www.error, ID.ToString());
            yield break;
        }

        ARDIDoc = new XmlDocument();
        // With no XmlResolver, the document loads without fetching any external resources it
        // refers to.
        ARDIDoc.XmlResolver = null;
        try
        {
            ARDIDoc.LoadXml(www.text);
        }
        catch
        {
            // The raw reply is logged so that responses which are not XML can be inspected.
            Debug.Log("Response From Server: " + www.text);
            CreateError("The response from the server was garbled or invalid. Please verify that you've connected to an ARDI server", ID.ToString());
            yield break;
        }

        // The server reports failures as an XML document with an error root and a message element,
        // and the message text is shown to the user.
        if (ARDIDoc.DocumentElement.Name == "error")
        {
            CreateError(ARDIDoc.GetElementsByTagName("message")[0].InnerText, ID.ToString());
            yield break;
        }

        // Same branching as Refresh: several asset elements give the list view, one gives the
        // single view, and none gives the marker panel.
        XmlNodeList o = ARDIDoc.GetElementsByTagName("asset");

        if (o.Count > 1)
        {
            CreateTwoD(o[0].ParentNode, true);
        }
        else
        {
            CreateTwoD(o[0], false);
        }
    }

    // Request an ARDI asset from the server
    // gets all details for it
    IEnumerator RequestAsset(string ID)
    {

        ARDIServer Srv = null;

        Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        // The asset id is put into the query as given, without escaping.
        string Query = "asset=" + ID;

        WWW www = new WWW(Srv.Sign("http://" + Srv.WebURL + "/api/getardetails?" + Query));
        Debug.Log("Accessing http://" + Srv.WebURL + "/api/getardetails?" + Query);

        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Error - " + www.error);
            CreateError(www.error, ID);
            yield break;
        }


        // Logs the whole reply body before parsing.
        Debug.Log(www.text);
        ARDIDoc = new XmlDocument();
        ARDIDoc.XmlResolver = null;
        try
        {
            ARDIDoc.LoadXml(www.text);
        }
        catch
        {
            CreateError("The response from the server was garbled or invalid. Please verify that you've connected to an ARDI server", ID);
            yield break;
        }

        if (ARDIDoc.DocumentElement.Name == "error")
        {
            CreateError(ARDIDoc.GetElementsByTagName("message")[0].InnerText, ID);
            yield break;
        }

        // Try and Populate Fields...

        XmlNodeList o = ARDIDoc.GetElementsByTagName("asset");


        if (o.Count > 1)
        {
            CreateTwoD(o[0].ParentNode, true);
        }
        else
        {
            CreateTwoD(o[0], false);
        }



    }

    
    // Get Child GameObject from Parent GameObject by Name
    private GameObject GetTemplateObject(GameObject Base, string Name)
    {
        // Level...
        for (int i = 0; i < Base.transform.GetChildCount(); i++)
        {
            // Searches the direct children first and returns the first one whose name matches
            // exactly.
            GameObject Nm = Base.transform.GetChild(i).gameObject;

            if (Nm.name == Name)
            {
                return Nm;
            }

        }

        // Only then recurses into each child in order, depth first. A direct child therefore
        // always wins over a deeper object with the same name, and among deeper ones the earliest
        // child's subtree wins. Inactive objects are searched too.
        for (int i = 0; i < Base.transform.GetChildCount(); i++)
        {
            GameObject Nm = Base.transform.GetChild(i).gameObject;

            GameObject ch = GetTemplateObject(Nm, Name);
            if (ch != null)
            {
                return ch;
            }
        }

        // Most callers use the result without a null check, so the named child must exist in the
        // template.
        return null;
    }

    // Get Child XML from Parent XML by name
    private string GetXml(XmlNode Nd, string Name)
    {
        // Looks only at direct children and returns the text of the first one with that name. A
        // missing child gives an empty string, which callers treat as no value.
        foreach (XmlNode node in Nd)
        {
            if (node.Name == Name)
            {
                return node.InnerText;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Like GetXml, but returns the node itself, or null; the callers read its attributes next.
    /// </summary>
    private XmlNode GetXmlNode(XmlNode Nd, string Name)
    {

        foreach (XmlNode node in Nd)
        {
            if (node.Name == Name)
            {
                return node;
            }
        }


        return null;
    }

    /// <summary>
    /// Sets up the icon strip and its buttons from the asset document: the dashboard link, the map
    /// button, the alert, isolation and zero-energy flags, and the server switches. It then asks
    /// IconList to redraw.
    /// </summary>
    private void UpdateIconList(XmlNode Doc, GameObject B, int ARDIID)
    {
        IconList GetIconList = B.GetComponent<IconList>();

        // The icon list keeps the asset id for its own use.
        GetIconList.ARDIID = ARDIID;

        string Sense = string.Empty;

        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        GameObject Dash = GetTemplateObject(B, "Dashboard");
        URLButton Btn = Dash.GetComponent<URLButton>();
        // The dashboard link points at the same server and uses SSO.
        Btn.UseSSO = true;
        Btn.URL = "http://" + Srv.WebURL + "/dashboard/" + ARDIID;

        // Cleared first so that only a zeroenergy value of yes sets it; the other flags here are
        // only ever set to true.
        GetIconList.InZeroEnergy = false;
        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "properties")
            {
                foreach (XmlNode Prop in Nd.ChildNodes)
                {
                    XmlNode Typ = Prop.Attributes.GetNamedItem("type");

                    if (Typ != null)
                    {
                        // Sense ends up as whichever of LOCATION or GPS appears last among the
                        // properties. With neither, the map button is hidden below.
                        if (Typ.Value == "LOCATION")
                        {
                            Sense = "POSITION";
                        }

                        if (Typ.Value == "GPS")
                        {
                            Sense = "GPS";
                        }
                    }
                }
            }

            if (Nd.Name == "alerts")
            {
                foreach (XmlNode Prop in Nd)
                {
                    // One alert with status 1 is enough to mark the asset as in alert. Every alert
                    // child must have a status attribute.
                    if (Prop.Attributes["status"].Value == "1")
                    {
                        GetIconList.InAlert = true;
                        break;
                    }
                }
            }

            if (Nd.Name == "isolation")
            {
                string Status = string.Empty;

                foreach (XmlNode Prop in Nd.ChildNodes)
                {
                    if (Prop.Name == "status")
                    {
                        Status = Prop.InnerText;
                    }
                }

                // The isolation status is matched without regard to case, so "Isolated" and
                // "ISOLATED" both set Isolated.
                if (Status.ToLower() == "isolated")
                {
                    GetIconList.Isolated = true;
                }

                if (Status.ToLower() == "unknown")
                {
                    GetIconList.UnknownIsolation = true;
                }
            }

            if (Nd.Name == "upstreamalerts")
            {
                // Only the exact lower-case text yes counts here, unlike zeroenergy below, which
                // ignores case.
                if (Nd.InnerText == "yes")
                {
                    GetIconList.InUSAlert = true;
                }
            }

            if (Nd.Name == "zeroenergy")
            {
                string Flag = string.Empty;
                Flag = Nd.InnerText;

                if (Flag.ToLower() == "yes")
                {
                    GetIconList.InZeroEnergy = true;
                }
            }

        }


        // The map button gets the asset id either way. With no position property it is hidden, and
        // the Bright button moves up 44 units.
        GameObject Map = GetTemplateObject(B, "Map");
        Map.GetComponent<MapSceneButton>().ARDIID = ARDIID;
        if (Sense == string.Empty)
        {
            Map.SetActive(false);
            Map = GetTemplateObject(B, "Bright");
            RectTransform movedOver = Map.GetComponent<RectTransform>();
            movedOver.anchoredPosition = movedOver.anchoredPosition + new Vector2(0.0f, 44.0f);
        }
        else
        {
            Map.GetComponent<MapSceneButton>().Mode = Sense;
        }

        // Server Setting Information!
        if (Srv.Settings.ContainsKey("isolation"))
        {
            // A server setting of disabled turns the isolation icon off; other values or a missing
            // key leave the flag as it was.
            if (Srv.Settings["isolation"] == "disabled")
            {
                GetIconList.ShowIsolation = false;
            }
        }

        if (Srv.Settings.ContainsKey("zeroenergy"))
        {
            if (Srv.Settings["zeroenergy"] == "disabled")
            {
                GetIconList.ShowZeroEnergy = false;
            }
        }

        // Servers that send no version setting never show the zero-energy icon.
        if (!Srv.Settings.ContainsKey("version")) // Patch for old design..
        {
            GetIconList.ShowZeroEnergy = false;
        }

        GetIconList.Refresh(); // Tell it to display...
    }

    // Display the information attached to the asset
    private void ShowInfo(GameObject B, int Marker, int ID,  string Name,string Desc,  XmlNode Doc)
    {
        // Mode is checked before anything is drawn; menu and relationships hand the whole template
        // to their own renderers.
        if (Mode == "menu")
        {
            ShowMenu(B, Marker, ID, Name, Desc, Doc);
            return;
        }

        if (Mode == "relationships")
        {
            ShowRels(B, Marker, ID, Name, Desc, Doc);
            return;
        }

        // The vertical manager collects every row added below and lays them out in Initialise at
        // the end.
        UIVerticalManager Manager = B.GetComponent<UIVerticalManager>();


        Transform TitleHolder = GetTemplateObject(B, "Heading").transform;

        Text Out;

        Out = TitleHolder.gameObject.GetComponent<Text>();
        Out.text = Name;

        IconList GetIconList = B.GetComponent<IconList>();
        GetIconList.ARDIID = ID;

        // Records this scan in the recent list with its name and id.
        RecentScans.RegisterScan(Name, ID);

        XmlNode PropertiesNode = null;
        XmlNode SecondaryNode = null;
        XmlNode AlertNode = null;

        string Status = null;


        string SensedLocation = string.Empty;
        string Pointer = string.Empty;

        string PreviousSource = string.Empty;
        string PreviousGroup = string.Empty;

        int PropertyCount = 0;

        int SecondariesCount = 0;

        // The binding tables belong to one draw, so a redraw from Refresh starts empty.
        VariableNames.Clear();
        DontAnimate.Clear();

        // Row templates are indexed by upper-cased child name, so a property type such as
        // MEASUREMENT matches a child called Measurement. Two children whose names differ only in
        // case make Add throw.
        Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();

        for (int i = 0; i < this.Templates.transform.childCount; i++)
        {
            GameObject G = this.Templates.transform.GetChild(i).gameObject;
            Templates.Add(G.name.ToUpper(), G);
        }

        // UpdateIconList sets the icon flags and buttons first; the loop below sets some of the
        // same flags again from the same nodes.
        UpdateIconList(Doc, B, ID);

        // First pass over the asset: remember the properties and alerts nodes, the tag text, the
        // full name and the description, and count how many properties this view can draw.
        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "properties")
            {
                PropertiesNode = Nd;

                foreach(XmlNode n in Nd.ChildNodes)
                {
                    if (n.Attributes == null) // no properties
                    {
                        continue;
                    }

                    // An exception while reading one property, such as a missing name attribute,
                    // only skips the counting for that property.
                    try
                    {
                        string PropertyName = n.Attributes.GetNamedItem("name").Value;
                        XmlNode Typ = n.Attributes.GetNamedItem("type");

                        if (Typ != null)
                        {
                            // A type with a row template counts once for the template and again if
                            // it is one of the types listed below. PropertyCount is only ever
                            // tested against zero.
                            if (Templates.ContainsKey(Typ.Value)) // We can parse this type, see if there's a GameObject
                            {
                                PropertyCount++;
                            }

                            if (Typ.Value == "MEASUREMENT")
                            {
                                PropertyCount++;
                            }

                            if (Typ.Value == "STATE")
                            {
                                PropertyCount++;
                            }



                            // The last TAG or Equipment Tag property becomes the tag shown in a
                            // box at the top of the list.
                            if (Typ.Value == "TAG" || PropertyName == "Equipment Tag")
                            {
                                Pointer = GetXml(n, "text");
                            }

                            if (Typ.Value == "STATUS")
                            {
                                PropertyCount++;
                            }

                            if (Typ.Value == "ENUM")
                            {
                                PropertyCount++;
                            }

                            if (Typ.Value == "URL")
                            {
                                PropertyCount++;
                            }

                            if (Typ.Value == "ASSETREF")
                            {
                                PropertyCount++;
                            }

                        }
                    }
                    catch
                    {
                    }
                }


                
            }

            if (Nd.Name == "alerts")
            {
                AlertNode = Nd;
            }

            if (Nd.Name == "fullname")
            {
                SensedLocation = Nd.InnerText;
            }

            if (Nd.Name == "description")
            {
                Desc = Nd.InnerText;
            }

            if (Nd.Name == "isolation")
            {
                foreach (XmlNode Prop in Nd.ChildNodes)
                {
                    if (Prop.Name == "status")
                    {
                        Status = Prop.InnerText;
                    }
                }

                // Uses the same case-insensitive status test as UpdateIconList.
                if (Status.ToLower() == "isolated")
                {
                    GetIconList.Isolated = true;
                }

                if (Status.ToLower() == "unknown")
                {
                    GetIconList.UnknownIsolation = true;
                }
            }

            if (Nd.Name == "upstreamalerts")
            {
                if (Nd.InnerText == "yes")
                {
                    GetIconList.InUSAlert = true;
                }
            }

            if (Nd.Name == "zeroenergy")
            {
                string Flag = string.Empty;
                Flag = Nd.InnerText;

                if (Flag.ToLower() == "yes")
                {
                    GetIconList.InZeroEnergy = true;
                }
            }

            
        }

        // The location line is fullname minus the asset's name, as in ShowIdentity. This needs a
        // fullname element that ends with Name, or Substring throws.
        SensedLocation = SensedLocation.Substring(0, SensedLocation.Length - Name.Length).Trim();
        
        Out = GetTemplateObject(B, "FullName").GetComponent<Text>();
        Out.text = SensedLocation;

        RectTransform HW = Out.gameObject.transform.GetComponent<RectTransform>();

        // The height of the location text is used later to push the scroll region down below it.
        float ClientHeight = HW.rect.height;
        // Second pass: secondaries with a row template also raise PropertyCount, so an asset with
        // only secondary properties still takes the property-list path.
        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "secondaries")
            {
                SecondaryNode = Nd;

                foreach (XmlNode n in Nd.ChildNodes)
                {
                    if (n.Attributes == null) // no properties
                    {
                        continue;
                    }

                    XmlNode Typ = n.Attributes.GetNamedItem("type");
            
                    if (Typ != null)
                    {
                        if (Templates.ContainsKey(Typ.Value)) // We can parse this type, see if there's a GameObject
                        {
                            PropertyCount++;
                        }

                        if (Typ.Value == "MEASUREMENT")
                        {
                            SecondariesCount++;
                        }

                        if (Typ.Value == "STATUS")
                        {
                            SecondariesCount++;
                        }

                        if (Typ.Value == "ENUM")
                        {
                            SecondariesCount++;
                        }

                    }
                }
            }
        }


        // The panel object is renamed to the asset name before any bindings are made, because
        // every response component below addresses its value as B.name + "." + variable name.
        B.name = Name;


        // Find the LockState
        GameObject BarrelLock = GetTemplateObject(B, "Lock");

        // The lock button locks by marker number and needs the panel root.
        ToggleLock T = BarrelLock.GetComponent<ToggleLock>();

        T.LockID = Marker;
        T.RootGO = B;

        if (Desc == string.Empty)
        {
            Desc = "This asset has no description or important properties.";
        }

        // Get My Description Section
            
        if (MultiTagger.Locked(MarkerID) || MultiTagger.Locked(ID) || LockWhenLoaded)
        {
            // When MultiTagger has locked the marker or the asset id, or the loading panel's lock
            // button was set, the panel starts locked with a pale red tint.
            T.LockedByDefault();
            T.Locked = true;
                    
            GameObject F = GetTemplateObject(B, "Panel");
            if (F != null)
            {
                UnityEngine.UI.Image R = F.GetComponent<UnityEngine.UI.Image>();
                R.color = new Color(1.0f, 0.9f, 0.9f, 0.95f);
            }
            
        }

        // Rows are stacked downward from YPos, which only decreases; each row type subtracts its
        // own height plus a gap.
        float YPos = -12f;   

        GameObject Container = GetTemplateObject(B, "Details");

        GameObject Cr = DataCore.GetCore();
        ARDIServer Srv = Cr.GetComponent<ARDIServer>();

        // With nothing drawable, an asset whose Location relationship has a downstream entry is
        // shown as its relationships. Otherwise only the description is filled, and the code after
        // the else still lists the remaining properties and sizes the panel.
        if (PropertyCount == 0)
        {

            foreach (XmlNode Nd in Doc.ChildNodes)
            {
                if (Nd.Name == "relationships")
                {
                    foreach (XmlNode n in Nd.ChildNodes)
                    {
                        // Each relationship child needs a name attribute, and each entry needs a
                        // direction attribute.
                        if (n.Attributes["name"].Value == "Location") // Top Level...!
                        {
                            foreach (XmlNode p in n.ChildNodes)
                            {
                                if (p.Attributes["direction"].Value == "downstream")
                                {
                                    ShowRels(B, Marker, ID, Name, Desc, Doc);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            
            // Display Description
            GameObject Desc_G = GetTemplateObject(B, "Description");
            // In this case the template's own Description text holds the description.
            Out = Desc_G.gameObject.GetComponent<Text>();
            Out.text = Desc;

        }
        else
        {

            GameObject Desc_G = GetTemplateObject(B, "Description");
            // With properties to list, the description text is removed from the template.
            Destroy(Desc_G);


            // Do we have a tag, if so, display this tag in a tidy box
            if (Pointer != string.Empty)
            {
                // The tag box comes from the TAG row template and sits 5 units above the current
                // row position.
                GameObject PointerTag = Instantiate(Templates["TAG"]);
                PointerTag.transform.SetParent(Container.transform);
                PointerTag.transform.localRotation = Quaternion.identity;
                PointerTag.transform.localScale = new Vector3(1, 1, 1);                                
                PointerTag.transform.localPosition = new Vector3(0.0f, YPos + 5.0f, 0);
            
                PointerTag.SetActive(true);

                GameObject ContentBox = GetTemplateObject(PointerTag, "FieldName");
                Text MyBox = ContentBox.GetComponent<Text>();
                MyBox.text = Pointer;

                // YPos moves down by the box's own height.
                YPos -= (PointerTag.GetComponent<RectTransform>().rect.height);
            }
      
            
            float LastY = YPos;

            YPos -= 35.0f;

            bool TopItems = false;



            GetIconList.ShowIsolation = true;

            bool ExtraThings = true;
            // A disabled isolation setting also hides the isolation icon here, matching
            // UpdateIconList.
            if (Srv.Settings.ContainsKey("isolation"))
            {
                if (Srv.Settings["isolation"] == "disabled")
                {
                    ExtraThings = false;
                    GetIconList.ShowIsolation = false;
                }
            }

            if (Srv.Settings.ContainsKey("zeroenergy"))
            {
                if (Srv.Settings["zeroenergy"] == "disabled")
                {
                    GetIconList.ShowZeroEnergy = false;
                }
            }

            if (!Srv.Settings.ContainsKey("version")) // Patch for old design..
            {
                GetIconList.ShowZeroEnergy = false;
            }


            if (TopItems)
            {
                // Create the Heading
                GameObject Heading = Instantiate(Templates["SECTION"]);
                Heading.transform.SetParent(Container.transform);
                Heading.transform.localRotation = Quaternion.identity;
                Heading.transform.localScale = new Vector3(1, 1, 1);     
                Heading.transform.localPosition = new Vector3(-10, LastY, 0);
                Heading.name = ("Alert Heading");

                Heading.SetActive(true);

                Out = GetTemplateObject(Heading, "Text").GetComponent<Text>();
                Out.text = "Important Info";
            }
            else
            {
                YPos += 35.0f;
            }

            // Live-value properties are gathered first, so they can be sorted by group, source,
            // type and name before any row is created.
            List<MeasurementPoint> DetectedMeasurement = new List<MeasurementPoint>();

            bool Shown = true;

            // Collect the live values, grouped and sorted
            foreach (XmlNode n in PropertiesNode.ChildNodes)
            {
                if (n.Attributes == null)
                {
                    continue;
                }

                XmlNode Typ = n.Attributes.GetNamedItem("type");
                if (Typ == null)
                {
                    continue;
                }

                string Group = string.Empty;
                XmlNode GroupNode = n.Attributes.GetNamedItem("group");
                if (GroupNode != null)
                {
                    Group = GroupNode.Value;
                }

                // Only types that have a row template and are one of the five live types are
                // collected; the rest are left for the properties section at the end.
                if (Templates.ContainsKey(Typ.Value))
                {
                    if (Typ.Value == "MEASUREMENT" || Typ.Value == "STATUS" || Typ.Value == "STATE" || Typ.Value == "ENUM" || Typ.Value == "LOOKUP")
                    {
                        MeasurementPoint Point = new MeasurementPoint();
                        Point.Nd = n;
                        Point.Name = n.Attributes["name"].Value;
                        // Every collected property needs a numeric source attribute, or int.Parse
                        // throws.
                        Point.Source = int.Parse(n.Attributes["source"].Value);
                        Point.Group = Group;
                        DetectedMeasurement.Add(Point);
                    }
                }
            }

            // Sorting uses MeasurementPoint.CompareTo, so rows of one group come together, and
            // within a group the rows of one source come together.
            DetectedMeasurement.Sort();

            // The list below is walked once per class, in the order local, monitors, template,
            // reference, secondary; this holds the class of the current pass.
            string MostCommon = "local";

            CollapsibleSet AlertSection = null;

            // Alerts get a collapsible section of their own above the live values, and each alert
            // node becomes a row inside it.
            if (AlertNode.ChildNodes.Count > 0)
            {
                GameObject AlertHolder = Instantiate(Templates["COLLAPSESECTION"]);
                AlertHolder.transform.SetParent(Container.transform);
                AlertHolder.transform.localRotation = Quaternion.identity;
                AlertHolder.transform.localScale = new Vector3(1, 1, 1);
                AlertHolder.transform.localPosition = new Vector3(-10, YPos, 0);
                AlertHolder.name = ("Alert Sep.");
                
                // Each row and heading is handed to the vertical manager, which sets its final
                // position in Initialise.
                Manager.AddElement(AlertHolder);

                AlertHolder.SetActive(true);

                AlertHolder.GetComponentInChildren<Text>().text = "Alerts";

                AlertSection = AlertHolder.GetComponent<CollapsibleSet>();
                AlertSection.Manager = Manager;

                Out = GetTemplateObject(AlertHolder, "Text").GetComponent<Text>();
                Out.text = "Alerts";


                YPos -= 35.0f; // Move Down a bit for next sections

                // Every alert node must be an element with id, name and status attributes. The
                // asset, assetern and assetname attributes are read when the alert came from
                // another asset.
                foreach (XmlNode n in AlertNode)
                {
                    GameObject ProperAlert = Instantiate(Templates["ALERT"]);
                    ProperAlert.transform.SetParent(Container.transform);
                    ProperAlert.transform.localRotation = Quaternion.identity;
                    ProperAlert.transform.localScale = new Vector3(1, 1, 1);
                    ProperAlert.transform.localPosition = new Vector3(0.0f, YPos, 0);
                    ProperAlert.name = "Alert " + n.Attributes["id"].Value;

                    Manager.AddElement(ProperAlert);

                    AlertSection.AddChild(ProperAlert);

                    string Sense = string.Empty;

                    // By default the alert belongs to this asset. An asset attribute names the
                    // asset it was raised on; that id is then used in the binding key and appended
                    // to the variable name.
                    string OriginalSource = ID.ToString();

                    var OriginVariable = n.Attributes.GetNamedItem("asset");

                    if (OriginVariable != null)
                    {
                        OriginalSource = OriginVariable.Value;
                        Sense += "-" + OriginVariable.Value;
                    }

                    // Alerts with status 0 are not switched on here; their rows keep the active
                    // state of the ALERT template.
                    if (n.Attributes["status"].Value != "0") // Forcibly Show...
                    {
                        ProperAlert.SetActive(true);
                    }

                    GameObject Field = GetTemplateObject(ProperAlert, "FieldName");
                    Text Aval = Field.GetComponent<Text>();

                    Aval.text = CleanPropName(n.Attributes["name"].Value);



                    // Display 'Original FROM'?	
                    GameObject ori = GetTemplateObject(ProperAlert, "Origin");
                    if (OriginVariable != null)
                    {
                        // An empty assetern falls back to assetname; when the asset attribute is
                        // present, both attributes are read as if present.
                        string OriginName = n.Attributes["assetern"].Value;
                        if ( OriginName == string.Empty )
                        {
                            OriginName = n.Attributes["assetname"].Value;
                        }

                        ori.GetComponent<Text>().text = OriginName;

                        // With an origin line present, the alert name uses a fixed 18-point font
                        // aligned top-left instead of best fit.
                        Aval.resizeTextForBestFit = false;
                        Aval.fontSize = 18;
                        Aval.alignment = TextAnchor.UpperLeft;

                    }
                    else
                    {
                        ori.SetActive(false);
                    }

                    Srv = DataCore.GetCore().GetComponent<ARDIServer>();

                    Field = GetTemplateObject(ProperAlert, "URLButton");
                    URLButton URL = Field.GetComponent<URLButton>();
                    // The alert row links to the alert's page on the server, opened with SSO.
                    URL.URL = "http://" + Srv.WebURL + "/alert/" + n.Attributes["id"].Value;
                    URL.UseSSO = true;

                    // Only the first bound value adds a DynamicDataUser to the panel; Shown stays
                    // false for the rest of this draw.
                    if (Shown)
                    {
                        DynamicDataUser DataUser = B.AddComponent<DynamicDataUser>();
                        Shown = false;
                    }

                    SharedVariable Var = B.AddComponent<SharedVariable>();
                    // An alert named "High Level" raised on asset 42 becomes the variable "High
                    // Level-42". Its value starts at 0 and is set to 1 below when the alert is
                    // active, within a 0 to 1 range.
                    Var.Name = n.Attributes["name"].Value + Sense;
                    Var.Value = "0";
                    Var.Format = "{0}";
                    Var.Minimum = 0.0f;
                    Var.Maximum = 1.0f;

                    GetIconList.AddAlarmProperty(Var);

                    // The live key is the origin asset, -1 and the alert id, for example
                    // "42:-1:7". A duplicate key is dropped by the empty catch, so that variable
                    // is not handed to DynamicServerSource.
                    string ArdiID = OriginalSource + ":-1:" + n.Attributes["id"].Value;

                    try {
                        VariableNames.Add(ArdiID, Var);
                    }
                    catch
                    {
                    }

                    // Status 1 sets Active and clears Unknown; status ^ sets both Unknown and
                    // Active. Both mark the variable 1, and any other status leaves the animator
                    // untouched.
                    if (n.Attributes["status"].Value == "1") // Activate
                    { 
                        ProperAlert.GetComponent<Animator>().SetBool("Active", true);
                        ProperAlert.GetComponent<Animator>().SetBool("Unknown", false);
                        Var.Value = "1";
                    }

                    if (n.Attributes["status"].Value == "^") // Activate
                    {
                        ProperAlert.GetComponent<Animator>().SetBool("Unknown", true);
                        ProperAlert.GetComponent<Animator>().SetBool("Active", true);
                        Var.Value = "1";
                    }

                    // Both responses are bound to the alert variable by its path, B.name plus "."
                    // plus the variable name. The animation response drives the Animator's Active
                    // flag, and the priority response works with the same manager as the rows.
                    BooleanAnimationResponse BAR = ProperAlert.AddComponent<BooleanAnimationResponse>();
                    BAR.PropertyName = B.name + "." + Var.Name;
                    BAR.BooleanName = "Active";

                    UIVerticalPriorityResponse PR = ProperAlert.AddComponent<UIVerticalPriorityResponse>();
                    PR.PropertyName = B.name + "." + Var.Name;
                    PR.Manager = Manager;

                    // Each alert row takes its own height plus 5.
                    YPos -= (ProperAlert.GetComponent<RectTransform>().rect.height + 5.0f);
                    TopItems = true;
                }
            }

            // Cleared so that live-value rows are not added to the alert section; until a group
            // heading is made, rows are switched on directly.
            AlertSection = null;

            // Runs the sorted list once per class. Each pass ends by moving MostCommon to the next
            // class, and the loop stops after secondary.
            while (true)
            {
                foreach (MeasurementPoint Point in DetectedMeasurement)
                {
                    XmlNode Nd = Point.Nd;

                    XmlNode TypNode = Nd.Attributes.GetNamedItem("type");

                    // Overridden properties are drawn together with the local ones; a class
                    // outside the five passes is never drawn.
                    string ClassP = Nd.Attributes["class"].Value;
                    if ( ClassP == "overridden")
                        ClassP = "local";
                    
                    if (ClassP != MostCommon)
                    {
                        continue;
                    }

                    string Classification = Nd.Attributes["class"].Value;
                    string Source = Nd.Attributes["source"].Value;

                    // Template-class rows use this asset's id as their source, both for the
                    // heading test and for the heading's scan link.
                    if (Classification == "template")
                    {
                        Source = ID.ToString();
                    }



                    // A new group opens a collapsible section titled with the group name, and the
                    // following rows are added to it. PreviousGroup carries over between passes,
                    // so a pass whose first row shares the last row's group adds no new section,
                    // and rows with an empty group before any section are shown directly.
                    if (Point.Group != PreviousGroup)
                    {
                        PreviousGroup = Point.Group;

                        GameObject HeadingContainer = Instantiate(Templates["COLLAPSESECTION"]);
                        HeadingContainer.transform.SetParent(Container.transform);
                        HeadingContainer.transform.localRotation = Quaternion.identity;
                        HeadingContainer.transform.localScale = new Vector3(1, 1, 1);     
                        HeadingContainer.transform.localPosition = new Vector3(-10, YPos, 0);
                        HeadingContainer.name = Nd.Attributes["name"].Value;

                        Manager.AddElement(HeadingContainer);

                        HeadingContainer.SetActive(true);

                        HeadingContainer.GetComponentInChildren<Text>().text = "Additional Properties";

                        AlertSection = HeadingContainer.GetComponent<CollapsibleSet>();
                        AlertSection.Manager = Manager;

                        Out = GetTemplateObject(HeadingContainer, "Text").GetComponent<Text>();
                        string Reference = Point.Group;
                        Out.text = Reference;

                        YPos -= (35.0f);

                        // Every new group forces a fresh source heading for its first row.
                        PreviousSource = string.Empty;
                    }

                    // A source heading is drawn whenever the source changes: "Measured Here" on
                    // the local pass, and "From " plus the sourcename attribute on the other
                    // passes, with a scan link to that source.
                    if (Source != PreviousSource)
                    {
                        PreviousSource = Source;

                        GameObject Heading = null;
                        // Local rows use the SECTION template; the other passes use
                        // REFERENCESECTION, which must contain a PerformFakeScan.
                        if (MostCommon == "local")
                        {
                            Heading = Instantiate(Templates["SECTION"]);
                        }
                        else
                        {
                            Heading = Instantiate(Templates["REFERENCESECTION"]);
                        }

                        Heading.transform.SetParent(Container.transform);
                        Heading.transform.localRotation = Quaternion.identity;
                        Heading.transform.localScale = new Vector3(1, 1, 1);     
                        Heading.transform.localPosition = new Vector3(-10, YPos, 0);
                        Heading.name = Nd.Attributes["name"].Value;

                        Manager.AddElement(Heading);

                        if (AlertSection != null)
                        {
                            AlertSection.AddChild(Heading);
                        }
                        else
                        {
                            Heading.SetActive(true);
                        }

                        string Reference = string.Empty;
                        if (MostCommon == "local")
                        {
                            Reference = "Measured Here";
                        }
                        else
                        {
                            Reference = "From " + Nd.Attributes["sourcename"].Value;
                        }
                        Out = GetTemplateObject(Heading, "Text").GetComponent<Text>();
                        Out.text = Reference;



                        if (MostCommon != "local")
                        {
                            PerformFakeScan FakeScan = Heading.GetComponentInChildren<PerformFakeScan>();
                            FakeScan.ARDIID = Source;
                        }
                        YPos -= (35.0f);
                    }

                    // The row template is chosen by the property's type, so each of the five live
                    // types needs a template under that upper-case name.
                    GameObject Holder = Instantiate(Templates[TypNode.Value]);
                    Holder.transform.SetParent(Container.transform);
                    Holder.transform.localRotation = Quaternion.identity;
                    Holder.transform.localScale = new Vector3(1, 1, 1);     
                    Holder.transform.localPosition = new Vector3(0, YPos, 0);
                    Holder.name = Nd.Attributes["name"].Value;

                    Manager.AddElement(Holder);

                    // Inside a group, the row is added to its section; otherwise it is switched on
                    // directly.
                    if (AlertSection != null)
                    {
                        AlertSection.AddChild(Holder);
                    }
                    else
                    {
                        Holder.SetActive(true);
                    }

                    string PropClass = "good";

                    // A missing quality attribute makes the indexer return null and .Value throw;
                    // that is caught, so the quality stays good. Any other quality colours the
                    // value yellow.
                    try {
                        PropClass = Nd.Attributes["quality"].Value;
                    }
                    catch
                    {

                    }


                    string PropertyName = Nd.Attributes["name"].Value;



                    if (TypNode.Value == "MEASUREMENT")
                    {
                        // Isolated measurements show a fixed text and get no binding, pin or chart
                        // link.
                        if (PropClass == "isolated")
                        {
                            GameObject IsolatedBox = GetTemplateObject(Holder, "FieldName");
                            Text IsolatedName = IsolatedBox.GetComponent<Text>();

                            IsolatedName.text = CleanPropName(PropertyName);

                            Text IsolatedValue = GetTemplateObject(Holder, "Value").GetComponent<Text>();
                            IsolatedValue.text = "Unknown (Isolation)";

                            YPos -= (Holder.GetComponent<RectTransform>().rect.height + 5.0f);
                            continue;
                        }

                        string Value = GetXml(Nd, "measurement");
                        string Units = GetXml(Nd, "units");
                        string Places = GetXml(Nd, "places");


                        // An empty measurement is shown as 0.
                        if (Value == string.Empty)
                        {
                            Value = "0";
                        }

                        // Builds a custom numeric format from places and units. Places 2 with
                        // units kPa give "{0:0.00}kPa", so 12.5 shows as 12.50kPa; places that are
                        // missing, 0 or not a number give "{0:0}" and whole numbers.
                        string PrintFormat = "{0:0";
                        int Formatter = 0;
                        try
                        {
                            Formatter = int.Parse(Places);
                        }
                        catch
                        {

                        }

                        if (Formatter != 0)
                        {

                            PrintFormat += ".";

                            for (int f = 0; f < Formatter; f++)
                            {
                                PrintFormat += "0";
                            }
                        }

                        PrintFormat += "}" + Units;



                        



                        string ToShow = string.Empty;
                        // A value of ^ is shown as NO DATA; any other value must parse as a float,
                        // or float.Parse throws here.
                        if (Value == "^")
                        {
                            ToShow = "NO DATA";
                        }
                        else
                        {
                            ToShow = string.Format(PrintFormat, (float.Parse(Value)));
                        }
                        
                        GameObject ContentBox = GetTemplateObject(Holder, "FieldName");
                        Text MyBox = ContentBox.GetComponent<Text>();

                        MyBox.text = CleanPropName(PropertyName);

                        Text Val = GetTemplateObject(Holder, "Value").GetComponent<Text>();
                        Val.text = ToShow;

                        if (PropClass != "good")
                        {
                            Val.color = Color.yellow;
                        }


                        
                        // A node attribute on the measurement element marks a live value; without
                        // it the row stays static. The measurement child must exist here, since
                        // its attributes are read directly.
                        XmlNode Matcher = GetXmlNode(Nd, "measurement");
                        XmlNode Binding = Matcher.Attributes.GetNamedItem("node");

                        GameObject Graph = GetTemplateObject(Holder, "InfoButton");
                        URLButton Track = Graph.GetComponent<URLButton>();
                        Track.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + Nd.Attributes["source"].Value + "/" + Nd.Attributes["id"].Value;
                        Track.UseSSO = true;
                        // The chart and pin buttons start hidden and are shown only once the
                        // binding has been registered.
                        Graph.SetActive(false);

                        GameObject t = GetTemplateObject(Holder, "PinButton");
                        t.SetActive(false);





                        if (Binding != null)
                        {
                            SharedVariable Var = B.AddComponent<SharedVariable>();
                            Var.Name = Nd.Attributes["name"].Value;
                            Var.Value = Value;
                            Var.Format = PrintFormat;
                            try {
                                // min and max are read as integers. A missing or decimal value
                                // stops at the failing parse, so a good min can be kept while max
                                // stays unset.
                                Var.Minimum = int.Parse(GetXml(Nd, "min"));
                                Var.Maximum = int.Parse(GetXml(Nd, "max"));
                            }
                            catch
                            {
                            }

                            if (Shown)
                            {
                                DynamicDataUser DataUser = B.AddComponent<DynamicDataUser>();
                                Shown = false;
                            }

                            // The value text follows the variable through its path, B.name plus
                            // "." plus the variable name.
                            TextUIUpdateResponse TUIR = Holder.gameObject.AddComponent<TextUIUpdateResponse>();
                            TUIR.Prefix = string.Empty;
                            TUIR.VarName = B.name + "." + Var.Name;
                            TUIR.ToUpdate = Val;

                            try
                            {
                                // The binding key is source:id:node, for example "12:40:abc" for
                                // source 12, id 40 and node abc. A second property with the same
                                // key makes Add throw; the warning is logged and the pin and chart
                                // buttons stay hidden.
                                string desc = Nd.Attributes["source"].Value + ":" + Nd.Attributes["id"].Value + ":" + Binding.Value;
                                VariableNames.Add(desc, Var);

                                PinThis Pin = t.GetComponent<PinThis>();
                                Pin.PropertyName = Name + " " + PropertyName;
                                Pin.Code = desc;
                                Pin.Format = Var.Format;
                                Pin.ARDIID = ID.ToString();
                                t.SetActive(true);
                                Graph.SetActive(true);
                                
                            }
                            catch
                            {
                                Debug.LogWarning("Conflicting Variable Binding!");
                            }
                            
                        }

                        
                        // Measurement rows advance by their height plus 5; the other live types
                        // use 25.
                        YPos -= (Holder.GetComponent<RectTransform>().rect.height + 5.0f);
                    }


                    if (TypNode.Value == "STATUS")
                    {
                        // State 1 shows the on text; anything else, including empty or ^, shows
                        // the off text.
                        string Value = GetXml(Nd, "state");

                        string OffText = GetXml(Nd, "off");
                        string OnText = GetXml(Nd, "on");


                        string ToShow = OffText;
                        if (Value == "1")
                        {
                            ToShow = OnText;
                        }

                        GameObject ContentBox = GetTemplateObject(Holder, "FieldName");
                        Text MyBox = ContentBox.GetComponent<Text>();

                        MyBox.text = CleanPropName(PropertyName);

                        Text Val = GetTemplateObject(Holder, "Value").GetComponent<Text>();
                        Val.text = ToShow;

                        if (PropClass != "good")
                        {
                            Val.color = Color.yellow;
                        }

                        XmlNode Matcher = GetXmlNode(Nd, "state");
                        XmlNode Binding = Matcher.Attributes.GetNamedItem("node");

                        if (Binding != null)
                        {
                            SharedVariable Var = B.AddComponent<SharedVariable>();
                            Var.Name = Nd.Attributes["name"].Value;
                            Var.Value = ToShow;
                            // The format maps raw values to labels: off Closed and on Open give
                            // "|0=Closed|1=Open". The initial Value is the shown label rather than
                            // 0 or 1.
                            Var.Format = "|0=" + OffText + "|1=" + OnText;

                            try {
                                Var.Minimum = 0.0f;
                                Var.Maximum = 1.0f;
                            }
                            catch
                            {
                            }

                            if (Shown)
                            {
                                DynamicDataUser DataUser = B.AddComponent<DynamicDataUser>();
                                Shown = false;
                            }

                            GameObject t;

                            URLButton Track = null;
                        
                            t = GetTemplateObject(Holder, "PinButton");
                            t.SetActive(false);
                        
                            // For STATUS rows the chart link sits on the background image rather
                            // than on an InfoButton.
                            GameObject Background = GetTemplateObject(Holder, "BGImage");
                            Track = Background.GetComponent<URLButton>();

                            Track.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + Nd.Attributes["source"].Value + "/" + Nd.Attributes["id"].Value;
                            Track.UseSSO = true;


                            TextUIBoolResponse TUIR = Holder.gameObject.AddComponent<TextUIBoolResponse>();
                            TUIR.VarName = B.name + "." + Var.Name;
                            TUIR.ToUpdate = Val;
                            TUIR.ZeroText = OffText;
                            TUIR.OneText = OnText;

                            // The indicator image is coloured by value: red for 0 and green for 1
                            // unless PropertyDisplay lists colours for this property id, and grey
                            // for ^. Any failure during the lookup, such as a non-numeric id,
                            // keeps the defaults.
                            SpriteUIColourResponse SUICR = Holder.gameObject.AddComponent<SpriteUIColourResponse>();
                            
                            Color C = Color.red;
                            Color D = Color.green;

                            try {
                                PropertyDisplay PD = DataCore.GetCore().GetComponent<PropertyDisplay>();

                                int x = int.Parse(Nd.Attributes["id"].Value);

                                // With several entries for one id, the last one wins.
                                foreach (PropertyDisplay.Digital digital in PD.Digitals)
                                {
                                    if (digital.ID == x)
                                    {
                                        C = digital.Zero;
                                        D = digital.One;
                                    }
                                }
                            }
                            catch
                            {
                            }

                            SUICR.States.Add(new SpriteUIColourResponse.State("0",C));
                            SUICR.States.Add(new SpriteUIColourResponse.State("1",D));
                            SUICR.States.Add(new SpriteUIColourResponse.State("^", new Color(0.3f,0.3f,0.3f,0.9f)));


                            SUICR.ToUpdate = GetTemplateObject(Holder, "FGImage").GetComponent<Image>(); 
                            SUICR.VarName = B.name + "." + Var.Name;

                            try
                            {
                                string desc = Nd.Attributes["source"].Value + ":" + Nd.Attributes["id"].Value + ":" + Binding.Value;

                                // STATUS keys also go into DontAnimate.
                                VariableNames.Add(desc, Var);
                                DontAnimate.Add(desc);
                            

                                PinThis Pin = t.GetComponent<PinThis>();
                                Pin.PropertyName = Name + " " + PropertyName;
                                Pin.Code = desc;
                                Pin.Format = Var.Format;
                                Pin.ARDIID = ID.ToString();

                                t.SetActive(true);
                            }
                            catch
                            {
                                Debug.LogWarning("Conflicting Variable Binding!");
                            }
                            
                        }

                        
                        // STATUS, STATE, ENUM and LOOKUP rows advance by their height plus 25.
                        YPos -= (Holder.GetComponent<RectTransform>().rect.height + 25.0f);
                    }

                    if (TypNode.Value == "STATE")
                    {
                        // STATE rows show the text child as it is; quality colouring is applied
                        // only when the row is bound.
                        string Value = GetXml(Nd, "text");

                        GameObject ContentBox = GetTemplateObject(Holder, "FieldName");
                        Text MyBox = ContentBox.GetComponent<Text>();

                        MyBox.text = CleanPropName(PropertyName);

                        Text Val = GetTemplateObject(Holder, "Value").GetComponent<Text>();
                        Val.text = Value;

                        GameObject t;

                        t = GetTemplateObject(Holder, "PinButton");
                        t.SetActive(false);

                        GameObject Graph = GetTemplateObject(Holder, "InfoButton");
                        URLButton Track = Graph.GetComponent<URLButton>();
                        Track.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + Nd.Attributes["source"].Value + "/" + Nd.Attributes["id"].Value;
                        Track.UseSSO = true;
                        Graph.SetActive(false);

                        // The text child must exist here, since its attributes are read directly.
                        XmlNode Matcher = GetXmlNode(Nd, "text");
                        XmlNode Binding = Matcher.Attributes.GetNamedItem("node");

                        if (Binding != null)
                        {
                            SharedVariable Var = B.AddComponent<SharedVariable>();
                            Var.Name = Nd.Attributes["name"].Value;
                            Var.Value = Value;
                            Var.Format = "{0}";
                            // Quality is preset here, Good, Bad, or Isolated

                            try {
                                Var.Minimum = 0.0f;
                                Var.Maximum = 0.0f;
                            }
                            catch
                            {
                            }

                            if (Shown)
                            {
                                DynamicDataUser DataUser = B.AddComponent<DynamicDataUser>();
                                Shown = false;
                            }
                            TextUIUpdateResponse TUIR = Holder.gameObject.AddComponent<TextUIUpdateResponse>();

                            TUIR.Prefix = string.Empty;
                            TUIR.VarName = B.name + "." + Var.Name;
                            TUIR.ToUpdate = Val;

                            if ( PropClass != "good" )
                            {
                                Val.color = Color.yellow;
                            }
                            

                            try
                            {
                                string desc = Nd.Attributes["source"].Value + ":" + Nd.Attributes["id"].Value + ":" + Binding.Value;
                                VariableNames.Add(desc, Var);
                                DontAnimate.Add(desc);

                                PinThis Pin = t.GetComponent<PinThis>();
                                Pin.PropertyName = Name + " " + PropertyName;
                                Pin.Code = desc;
                                Pin.Format = Var.Format;
                                Pin.ARDIID = ID.ToString();

                                t.SetActive(true);
                                Graph.SetActive(true);
                            }
                            catch
                            {
                                Debug.LogWarning("Conflicting Variable Binding!");
                            }
                            
                        }
                        
                                                    
                        YPos -= (Holder.GetComponent<RectTransform>().rect.height + 25.0f);
                    }


                    if (TypNode.Value == "ENUM")
                    {
                        // ENUM rows show the label whose key matches the raw value taken from the
                        // value child.
                        string Information = GetXml(Nd, "value");

                        GameObject ContentBox = GetTemplateObject(Holder, "FieldName");
                        Text MyBox = ContentBox.GetComponent<Text>();

                        MyBox.text = CleanPropName(PropertyName);

                        Text Val = GetTemplateObject(Holder, "Value").GetComponent<Text>();

                        string Value = GetXml(Nd, "enum");

                        // The enum text lists key=label pairs joined by ^, and a key may be a
                        // range: with "0=Off^1=On^2-4=Fault", a value of 3 falls inside 2-4 and
                        // shows Fault. An unmatched value is shown raw. Range bounds must be
                        // integers, or int.Parse throws.
                        string[] Parts = Value.Split('^');

                        foreach (string s in Parts)
                        {
                            string[] Smaller = s.Split('=');
                            if ( Smaller.Length > 1 )
                            { 
                                string[] Scope = Smaller[0].Split('-');
                                if ( Scope.Length == 1 )
                                {
                                    if (Information == Scope[0])
                                    {
                                        Information = Smaller[1];
                                    }
                                }
                                else
                                {
                                    // After a match Information holds the label, so later pairs
                                    // are compared against the label.
                                    for (int q = int.Parse(Scope[0]); q <= int.Parse(Scope[1]); q++)
                                    {
                                        if (Information == q.ToString())
                                        {
                                            Information = Smaller[1];
                                        }
                                    }
                                }
                            }
                        }

                        Val.text = Information;                    // Lookup Value in Enum and print it nicely!

                        if (PropClass != "good")
                        {
                            Val.color = Color.yellow;
                        }

                        GameObject t;

                        t = GetTemplateObject(Holder, "PinButton");
                        t.SetActive(false);

                        XmlNode Matcher = GetXmlNode(Nd, "value");
                        XmlNode Binding = Matcher.Attributes.GetNamedItem("node");

                        if (Binding != null)
                        {
                            SharedVariable Var = B.AddComponent<SharedVariable>();
                            Var.Name = Nd.Attributes["name"].Value;
                            Var.Value = Information;
                            Var.Format = "{0}";
                        
                            try {
                                Var.Minimum = 0.0f;
                                Var.Maximum = 0.0f;

                                string Format = string.Empty;

                                // The same pairs become the variable's format with ranges
                                // expanded, and Maximum becomes the largest key. The example above
                                // gives "|0=Off|1=On|2=Fault|3=Fault|4=Fault" and Maximum 4. A bad
                                // number anywhere leaves Format as {0}, because the assignment
                                // comes after the loop.
                                Parts = Value.Split('^');

                                foreach (string s in Parts)
                                {
                                    string[] Smaller = s.Split('=');
                                    if ( Smaller.Length > 1 )
                                    { 
                                        string[] Scope = Smaller[0].Split('-');
                                        if ( Scope.Length == 1 )
                                        {
                                            Format += "|" + Scope[0] + "=" + Smaller[1];
                                            int Top = int.Parse(Scope[0]);
                                            if (Top > Var.Maximum )
                                            {
                                                Var.Maximum = Top;
                                            }
                                        }
                                        else
                                        {
                                            for (int q = int.Parse(Scope[0]); q <= int.Parse(Scope[1]); q++)
                                            {
                                                Format += "|" + q.ToString() +  "=" + Smaller[1];
                                                int Top = int.Parse(Scope[1]);
                                                if (Top > Var.Maximum )
                                                {
                                                    Var.Maximum = Top;
                                                }
                                            }
                                        }
                                    }
                                }

                                Var.Format = Format;
                                // Generate Format String from scratch!
                            }
                            catch
                            {
                            }

                            GameObject T2 = GetTemplateObject(Holder, "InfoButton");
                            URLButton Track = T2.GetComponent<URLButton>();
                            Track.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + Nd.Attributes["source"].Value + "/" + Nd.Attributes["id"].Value;
                            Track.UseSSO = true;

                            if (Shown)
                            {
                                DynamicDataUser DataUser = B.AddComponent<DynamicDataUser>();
                                Shown = false;
                            }
                            TextUIUpdateResponse TUIR = Holder.gameObject.AddComponent<TextUIUpdateResponse>();
                        
                            TUIR.Prefix = string.Empty;
                            TUIR.VarName = B.name + "." + Var.Name;
                            TUIR.ToUpdate = Val;

                            try
                            {
                                string desc = Nd.Attributes["source"].Value + ":" + Nd.Attributes["id"].Value + ":" + Binding.Value;
                                VariableNames.Add(desc, Var);
                                DontAnimate.Add(desc);

                                PinThis Pin = t.GetComponent<PinThis>();
                                Pin.PropertyName = Name + " " + PropertyName;
                                Pin.Code = desc;
                                Pin.Format = Var.Format;
                                Pin.ARDIID = ID.ToString();

                                t.SetActive(true);
                            }
                            catch
                            {
                                Debug.LogWarning("Conflicting Variable Binding!");
                            }
                            
                        }
                                                    
                        YPos -= (Holder.GetComponent<RectTransform>().rect.height + 25.0f);
                    }


                    if (TypNode.Value == "LOOKUP")
                    {
                        // LOOKUP rows and their variable show the text child. The value child is
                        // only used to find the binding.
                        string Information = GetXml(Nd, "value");

                        GameObject ContentBox = GetTemplateObject(Holder, "FieldName");
                        Text MyBox = ContentBox.GetComponent<Text>();

                        MyBox.text = CleanPropName(PropertyName);

                        Text Val = GetTemplateObject(Holder, "Value").GetComponent<Text>();

                        XmlNode ValueNode = GetXmlNode(Nd, "text");

                        Val.text = ValueNode.InnerText;                    // Lookup Value in Enum and print it nicely!

                        GameObject t;

                        t = GetTemplateObject(Holder, "PinButton");
                        t.SetActive(false);

                        XmlNode Matcher = GetXmlNode(Nd, "value");
                        XmlNode Binding = Matcher.Attributes.GetNamedItem("node");

                        if (Binding != null)
                        {
                            SharedVariable Var = B.AddComponent<SharedVariable>();
                            Var.Name = Nd.Attributes["name"].Value;
                            Var.Value = Information;
                            Var.Format = "{0}";
                        
                            try {
                                Var.Minimum = 0.0f;
                                Var.Maximum = 0.0f;

                                string Format = "{0}";
                                Var.Format = Format;

                                Var.Value = ValueNode.InnerText;
                            }
                            catch
                            {
                            }

                            GameObject T2 = GetTemplateObject(Holder, "InfoButton");
                            URLButton Track = T2.GetComponent<URLButton>();
                            Track.URL = "http://" + Srv.WebURL + "/chart/trend/live/" + Nd.Attributes["source"].Value + "/" + Nd.Attributes["id"].Value;
                            Track.UseSSO = true;

                            if (Shown)
                            {
                                DynamicDataUser DataUser = B.AddComponent<DynamicDataUser>();
                                Shown = false;
                            }
                            TextUIUpdateResponse TUIR = Holder.gameObject.AddComponent<TextUIUpdateResponse>();
                        
                            TUIR.Prefix = string.Empty;
                            TUIR.VarName = B.name + "." + Var.Name;
                            TUIR.ToUpdate = Val;

                            if (PropClass != "good")
                            {
                                Val.color = Color.yellow;
                            }

                            try
                            {
                                // Unlike the other types, this key ends in the fixed word text
                                // rather than the node attribute.
                                string desc = Nd.Attributes["source"].Value + ":" + Nd.Attributes["id"].Value + ":text";
                                VariableNames.Add(desc, Var);
                                DontAnimate.Add(desc);

                                PinThis Pin = t.GetComponent<PinThis>();
                                Pin.PropertyName = Name + " " + PropertyName;
                                Pin.Code = desc;
                                Pin.Format = Var.Format;
                                Pin.ARDIID = ID.ToString();
                            

                                t.SetActive(true);
                            }
                            catch
                            {
                                Debug.LogWarning("Conflicting Variable Binding!");
                            }
                            
                        }
                        
                        YPos -= (Holder.GetComponent<RectTransform>().rect.height + 25.0f);
                    }
                }

                // Loop Speedy
                switch (MostCommon)
                {
                    // Advances to the next class. After secondary, MostCommon becomes empty and
                    // the loop ends, so the list is walked exactly five times.
                    case "local":
                        {
                            MostCommon = "monitors";
                            break;
                        }
                    case "monitors":
                        {
                            MostCommon = "template";
                            break;
                        }
                    case "template":
                        {
                            MostCommon = "reference";
                            break;
                        }
                    case "reference":
                        {
                            MostCommon = "secondary";
                            break;
                        }
                    case "secondary":
                        {
                            MostCommon = string.Empty;
                            break;
                        }
                }


                if (MostCommon == string.Empty)
                {
                    break;
                }
            }

            // Register this item with the touch system!
            InteractionSystem IacSys = DataCore.GetCore().GetComponent<InteractionSystem>();
            IacSys.UpdateListUnder(B);

            // Each collected binding is registered with the server source: STATUS, STATE, ENUM and
            // LOOKUP keys pass false, and measurement and alert keys pass true.
            if (VariableNames.Count > 0)
            {
                DynamicServerSource DSS = DataCore.GetCore().GetComponent<DynamicServerSource>();
                foreach (KeyValuePair<string, SharedVariable> pair in VariableNames)
                {
                    if (DontAnimate.Contains(pair.Key))
                    {
                        DSS.AddData(pair.Value, pair.Key, false);
                    }
                    else
                    {
                        DSS.AddData(pair.Value, pair.Key, true);
                    }
                }
            }
        }            
            // From here on the code runs for every asset that did not divert to ShowRels,
            // including the description-only case. The remaining property types are listed under a
            // Properties heading, and the panel is sized.
            XmlNode Nd2 = PropertiesNode;
           
                
            bool CreatedBefore2 = false;
                    
            // Register the 'appears on' tag in the properties list.
            List<XmlNode> LeftOvers = new List<XmlNode>();
            // Picks properties that have a row template and are not drawn elsewhere; IPADDRESS is
            // checked against the TEXT template. ENUM and LOOKUP pass this filter and are dropped
            // in the drawing loop.
            foreach (XmlNode n in Nd2.ChildNodes)
            {
                XmlNode Typ = n.Attributes.GetNamedItem("type");
                if (Typ == null)
                    continue;

                string LookFor = Typ.Value;
                
                if (LookFor == "IPADDRESS")
                {
                    LookFor = "TEXT";
                }
                
                if (Typ != null)
                {
                    if (Templates.ContainsKey(LookFor)) // We can parse this type, see if there's a GameObject
                    {
                        if (Typ.Value == "TAG") // Display this up the top...
                        {
                            continue;
                        }

                        if (Typ.Value == "MEASUREMENT")
                        {
                            continue;
                        }

                        if (Typ.Value == "STATUS")
                        {
                            continue;
                        }

                        if (Typ.Value == "STATE")
                        {
                            continue;
                        }

                        LeftOvers.Add(n);
                    }
                }
            }

            // Sorted by type, with DETAIL and the link types last (see CompareXmlNodes).
            LeftOvers.Sort(CompareXmlNodes);

            /* Back Button */

            if ( MultiTagger.HasHistory() )
            {
                // The Back button is shown only when MultiTagger has scan history, and only if the
                // template has one.
                GameObject BackEnd = GetTemplateObject(B, "Back");

                if ( BackEnd != null )
                {
                    BackEnd.SetActive(true);
                }
            }

            /* Meta Properties */

            foreach (XmlNode n in LeftOvers)
            {
                if (n.Attributes == null)
                {
                    continue;
                }

                XmlNode Typ = n.Attributes.GetNamedItem("type");

                GameObject Holder = null;

                if (Typ != null)
                {
                    string LookFor = Typ.Value;

                    // Here the raw type is used to find the template, so an IPADDRESS property is
                    // drawn only when a template named IPADDRESS exists.
                    if (Templates.ContainsKey(LookFor)) // We can parse this type, see if there's a GameObject
                    {
                        if (Typ.Value == "TAG") // Display this up the top...
                        {
                            continue;
                        }

                        if (Typ.Value == "MEASUREMENT")
                        {
                            continue;
                        }

                        if (Typ.Value == "STATUS")
                        {
                            continue;
                        }

                        if (Typ.Value == "STATE")
                        {
                            continue;
                        }

                        if (Typ.Value == "ENUM")
                        {
                            continue;
                        }

                        if (Typ.Value == "LOOKUP")
                        {
                            continue;
                        }


                        // The Properties heading is made once, before the first drawn row, and
                        // only if any row is drawn.
                        if (CreatedBefore2 == false) // Once
                        {
                            GameObject HeadingContainer = Instantiate(Templates["SECTION"]);
                            HeadingContainer.transform.SetParent(Container.transform);
                            HeadingContainer.transform.localRotation = Quaternion.identity;
                            HeadingContainer.transform.localScale = new Vector3(1, 1, 1);     
                            HeadingContainer.transform.localPosition = new Vector3(-10, YPos, 0);
                            HeadingContainer.name = n.Attributes["name"].Value;

                            Manager.AddElement(HeadingContainer);

                            HeadingContainer.SetActive(true);

                            Out = GetTemplateObject(HeadingContainer, "Text").GetComponent<Text>();
                            string Reference = "Properties";
                            Out.text = Reference;

                            YPos -= (35.0f);

                            CreatedBefore2 = true;
                        }

                        // These rows are switched on directly and are not added to any collapsible
                        // section.
                        Holder = Instantiate(Templates[LookFor]);
                        Holder.transform.SetParent(Container.transform);
                        Holder.transform.localRotation = Quaternion.identity;
                        Holder.transform.localScale = new Vector3(1, 1, 1);     
                        Holder.transform.localPosition = new Vector3(0, YPos, 0);
                        Holder.name = n.Attributes["name"].Value;

                        Manager.AddElement(Holder);

                        Holder.SetActive(true);

                        string DispText = n.Attributes["name"].Value;
                        

                        // TEXT and DETAIL rows show "name: text", with each literal <br/> replaced
                        // by a space.
                        if (LookFor == "TEXT" || LookFor == "DETAIL")
                        {
                            string Text = string.Empty;

                            try
                            {
                                Text = GetXml(n, "text");
                            }
                            catch
                            {
                                try
                                {
                                    Text = n.Value;
                                }
                                catch
                                {
                                    Debug.LogWarning("Can't Deal With Value!");
                                }
                            }

                            Text = Text.Replace("<br/>", " "); // Patch!

                            try
                            {
                                // The text goes into Value when the template has one, otherwise
                                // into FieldName. GetTemplateObject returns null for a missing
                                // child, and the chained call then throws, which moves on to the
                                // next option.
                                GetTemplateObject(Holder, "Value").GetComponent<UnityEngine.UI.Text>().text = DispText + ": " + Text;
                            }
                            catch
                            {
                                try
                                {
                                    GetTemplateObject(Holder, "FieldName").GetComponent<UnityEngine.UI.Text>().text = DispText + ": " + Text;
                                }
                                catch
                                {
                                    Debug.Log("Couldn't find the actual text object!");
                                }
                            }
                        }

                        // IPADDRESS rows show only the ipv4 child.
                        if (LookFor == "IPADDRESS")
                        {
                            string Result = string.Empty;
                            
                            // Get IP v4 information, ignore possible 6 for fig
                            try
                            {
                                Result = GetXml(n, "ipv4");
                            }
                            catch
                            {
                            }

                            try
                            {
                                GetTemplateObject(Holder, "Value").GetComponent<Text>().text = DispText + ": " + Result;
                            }
                            catch
                            {
                                try
                                {
                                    GetTemplateObject(Holder, "FieldName").GetComponent<Text>().text = DispText + ": " + Result;
                                }
                                catch
                                {
                                    Debug.Log("Couldn't find the actual text object!");
                                }
                            }
                        }

                        // ASSETREF rows show the referenced asset's short name and the cleaned
                        // property name, and their button rescans with the referenced id.
                        if (LookFor == "ASSETREF")
                        {

                            GameObject TheTag = GetTemplateObject(Holder, "RelTo");
                            Out = TheTag.GetComponent<Text>();
                            Out.text = GetXml(n, "shortname");

                            GameObject HideMe = GetTemplateObject(Holder, "RelDesc");
                            Out = HideMe.GetComponent<Text>();
                            Out.text = CleanPropName(n.Attributes["name"].Value);

                            GameObject Button = GetTemplateObject(Holder, "Button");
                            PerformFakeScan PFS = Button.GetComponent<PerformFakeScan>();
                            PFS.ARDIID = GetXml(n, "id");
                        }

                        // Both the button and the label link to the address, so the FieldName
                        // object must carry a URLButton as well as a Text.
                        if (LookFor == "URL")
                        {
                            GameObject HideMe = GetTemplateObject(Holder, "FieldName");
                            Out = HideMe.GetComponent<Text>();
                            Out.text = CleanPropName(n.Attributes["name"].Value);

                            GameObject Button = GetTemplateObject(Holder, "URLButton");
                            URLButton URL = Button.GetComponent<URLButton>();
                            URL.URL = GetXml(n, "address");

                            Button = GetTemplateObject(Holder, "FieldName");
                            URL = Button.GetComponent<URLButton>();
                            URL.URL = GetXml(n, "address");
                        }

                        // WARNINGS rows clone the Indicator image once per warning name and then
                        // hide the original.
                        if (LookFor == "WARNINGS")
                        {
                            // 1. Get the parent object for the template object
                            GameObject Asset = GetTemplateObject(Holder, "Indicator");

                            // 2. Extract all properties in the warnings and process the images...
                            string WarningString = GetXml(n,"warnings");

                            // Names are separated by ^; an empty warnings text still gives one
                            // clone with an empty name.
                            string[] Warnings = WarningString.Split('^');

                            int XPos = 0;

                            RectTransform RT = Asset.GetComponent<RectTransform>();

                            foreach (string s in Warnings)
                            {
                                GameObject Res = Instantiate(Asset);
                                Res.transform.SetParent(Asset.transform.parent, false);
                                RectTransform RT2 = Res.GetComponent<RectTransform>();
                                // Each clone sits 75 units to the right of the previous one,
                                // starting at the Indicator's own position.
                                RT2.anchoredPosition = new Vector2(RT.anchoredPosition.x + XPos, RT.anchoredPosition.y);

                                string DownloadPath = Srv.WebServerURL;
                                int Offset = DownloadPath.IndexOf("/s/");
                                DownloadPath = DownloadPath.Substring(0, Offset);

                                if (DownloadPath[0] != 'h' || DownloadPath[1] != 't') // We need just a baseline
                                {
                                    DownloadPath = "http://" + DownloadPath;
                                }

                                Debug.Log("Grabbing " + DownloadPath + "/media/warnings/" + s + ".png");

                                // The clone's Image is handed to the texture loader with the image
                                // URL. The tap link below uses WebURL and replaces spaces with
                                // %20, while the image URL keeps the name as it is.
                                ExternalTextureLoader.Add(Res.GetComponent<Image>(), DownloadPath + "/media/warnings/" + s + ".png");

                                XPos += 75;

                                Res.SetActive(true);

                                URLButton URL = Res.GetComponent<URLButton>();
                                URL.URL = "http://" + Srv.WebURL + "/media/warnings/" + s.Replace(" ", "%20");
                                URL.UseSSO = true;
                            }

                           

                            Asset.SetActive(false); // Disappear

                        }

                        // FETCHPAGE rows work like URL rows but read the url child.
                        if (LookFor == "FETCHPAGE")
                        {
                            GameObject HideMe = GetTemplateObject(Holder, "FieldName");
                            Out = HideMe.GetComponent<Text>();
                            Out.text = CleanPropName(n.Attributes["name"].Value);

                            GameObject Button = GetTemplateObject(Holder, "URLButton");
                            URLButton URL = Button.GetComponent<URLButton>();
                            URL.URL = GetXml(n, "url");

                            Button = GetTemplateObject(Holder, "FieldName");
                            URL = Button.GetComponent<URLButton>();
                            URL.URL = GetXml(n, "url");
                        }


                        // STATUSPAGE rows use the text child as the label, and turn both the
                        // button and the label red when state is 1.
                        if (LookFor == "STATUSPAGE")
                        {
                            bool Alerting = false;
                            string State = GetXml(n, "state");

                            if (State == "1")
                            {
                                Alerting = true;
                            }

                            GameObject HideMe = GetTemplateObject(Holder, "FieldName");
                            Out = HideMe.GetComponent<Text>();
                            Out.text = CleanPropName(GetXml(n, "text"));

                            GameObject Button = GetTemplateObject(Holder, "URLButton");
                            URLButton URL = Button.GetComponent<URLButton>();
                            URL.URL = GetXml(n, "url");
                            if (Alerting)
                            {
                                Button.GetComponent<Image>().color = new Color(0.8f, 0.2f, 0.2f);
                            }

                            Button = GetTemplateObject(Holder, "FieldName");
                            URL = Button.GetComponent<URLButton>();
                            URL.URL = GetXml(n, "url");

                            if (Alerting)
                            {
                                Button.GetComponent<Text>().color = new Color(0.8f, 0.2f, 0.2f);
                            }
                        }

                        // Properties rows advance by their height plus 5.
                        YPos -= (Holder.GetComponent<RectTransform>().rect.height + 5.0f);
                    }
                }
                else
                {
                    // Properties without a type are only logged.
                    Debug.Log("Property " + n.Name + " ( " + n.InnerXml + " ) Has No Type!");
                }
            }

            // IconList redraws again now that ShowIsolation and ShowZeroEnergy may have changed.
            IconList Ic = B.GetComponent<IconList>();
            Ic.Refresh(); // Tell it to display...

            // Sizing: the panel is the content plus 75, capped at 350, with no minimum here.
            // Content ending at YPos -400 gives -475 and a 350-high panel, while Details gets a
            // height delta of 400.
            YPos -= 75.0f;

            GameObject Panel = GetTemplateObject(B, "Panel");

            float Real = YPos;
            if (Mathf.Abs(Real) > 350.0f)
            {
                Real = -350.0f;
            }

            RectTransform PanelRect = Panel.GetComponent<RectTransform>();
            PanelRect.sizeDelta = new Vector2(350, -Real);

            // Scroll Height Update

            Panel = GetTemplateObject(B, "ScrollRegion");
            // Moves the scroll region down by the height of the location text less 20, so the rows
            // start below however many lines the location takes.
            Panel.transform.localPosition += new Vector3(0.0f, -(ClientHeight - 20.0f), 0.0f); // Offset in the original 2D positions
            PanelRect = Panel.GetComponent<RectTransform>();
            PanelRect.offsetMin = new Vector2(0.0f, 0.0f);

            Panel = GetTemplateObject(B, "Details");
            
            


            PanelRect = Panel.GetComponent<RectTransform>();
            PanelRect.sizeDelta = new Vector2(-350.0f, -YPos - 75.0f);

            Debug.LogWarning("Applied Manager Positions!");

            // Layout is applied last, once every row has been added to the manager.
            Manager.Initialise();

    }

    // Render the media attached to the asset
    private void ShowMenu(GameObject B, int Marker, int ID, string Name, string Desc, XmlNode Doc)
    {
        // Lists the media links from the asset's media element, or a "No Media Available" line. It
        // uses the same header, lock and sizing steps as the other views, but places rows directly
        // instead of through a vertical manager.
        GameObject Cr = DataCore.GetCore();
        ARDIServer Srv = Cr.GetComponent<ARDIServer>();


        UpdateIconList(Doc, B, ID);

        Transform TitleHolder = GetTemplateObject(B, "Heading").transform;

        Text Out;

        Out = TitleHolder.gameObject.GetComponent<Text>();
        Out.text = Name;

        Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();

        for (int i = 0; i < this.Templates.transform.childCount; i++)
        {
            GameObject G = this.Templates.transform.GetChild(i).gameObject;
            Templates.Add(G.name.ToUpper(), G);
        }

        // Rows start at -5 and step down 35 each.
        float YPos = -5.0f;   

        GameObject Desc_G = GetTemplateObject(B, "Description");
        Destroy(Desc_G);

        GameObject Container = GetTemplateObject(B, "Details");

        


        // Find the LockState
        GameObject BarrelLock = GetTemplateObject(B, "Lock");

        ToggleLock T = BarrelLock.GetComponent<ToggleLock>();

        T.LockID = Marker;
        T.RootGO = B;

        if (MultiTagger.Locked(MarkerID) || MultiTagger.Locked(ID) || LockWhenLoaded)
        {
            T.LockedByDefault();
            T.Locked = true;
                    
            GameObject F = GetTemplateObject(B, "Panel");
            if (F != null)
            {
                UnityEngine.UI.Image R = F.GetComponent<UnityEngine.UI.Image>();
                R.color = new Color(1.0f, 0.9f, 0.9f, 0.95f);
            }
            
        }

        bool CreatedBefore2 = false;
        // Every child of a media element becomes a URL row labelled with its name attribute.
        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "media")
            {
                foreach (XmlNode n in Nd)
                {
                    CreatedBefore2 = true;
                    GameObject Holder = Instantiate(Templates["URL"]);
                    Holder.transform.SetParent(Container.transform);
                    Holder.transform.localRotation = Quaternion.identity;
                    Holder.transform.localScale = new Vector3(1, 1, 1);     
                    Holder.transform.localPosition = new Vector3(0, YPos, 0);
                    Holder.name = "MediaItem";                   

                    GameObject HideMe = GetTemplateObject(Holder, "URLButton");
                    GameObject HideMe2 = GetTemplateObject(Holder, "FieldName");


                    URLButton URLBtn = HideMe.GetComponent<URLButton>();
                    string URL = n.InnerText;

                    bool UseSSO = false;

                    // For text containing /s/, everything from the first slash after the following
                    // segment is kept, so "x/s/abc/media/p.pdf" becomes "/media/p.pdf". Without
                    // /s/, or with no slash after that segment, the text is kept whole.
                    string erp = n.InnerText;
                    int zeroslash = erp.IndexOf("/s/");

                    if (zeroslash != -1)
                    {
                        zeroslash = erp.IndexOf('/', zeroslash + 3); // Seek a slash
                    }

                    if (zeroslash != -1) // Found one!
                    {
                        erp = erp.Substring(zeroslash);                        
                    }

                    // Text that still contains http anywhere is taken as a complete link and used
                    // as it is, without SSO.
                    int Offset = erp.IndexOf("http");
                    
                    if (Offset != -1) // This is a foreign, complete URL
                    {
                        URL = erp;
                    }
                    else
                    {
                        // Otherwise the path is joined to WebServerURL. The resulting URL always
                        // contains WebServerURL, so the SSO test passes.
                        URL = "http://" + Srv.WebServerURL + erp;
                        
                        if ( URL.IndexOf(Srv.WebServerURL) > -1 ) // Provide SSO to the URL
                        {
                            UseSSO = true;
                        }
                    }

                    URLBtn.URL = URL;
                    URLBtn.UseSSO = UseSSO;


                    Out = HideMe2.GetComponent<Text>();
                    Out.text = n.Attributes["name"].Value;

                    // The label carries its own URLButton with the same link.
                    URLBtn = HideMe2.GetComponent<URLButton>();
                    URLBtn.URL = URL;
                    URLBtn.UseSSO = UseSSO;



                    Holder.SetActive(true);

                    YPos -= (35.0f);
                }
            }
        }

        // With no media, the TEXT template shows a single "No Media Available" row.
        if (! CreatedBefore2)
        {
            GameObject Holder = Instantiate(Templates["TEXT"]);
            Holder.transform.SetParent(Container.transform);
            Holder.transform.localRotation = Quaternion.identity;
            Holder.transform.localScale = new Vector3(1, 1, 1);     
            Holder.transform.localPosition = new Vector3(0, YPos, 0);
            Holder.name = "MediaItem";                   

            GameObject HideMe2 = GetTemplateObject(Holder, "FieldName");

            Out = HideMe2.GetComponent<Text>();
            Out.text = "No Media Available";

            Holder.SetActive(true);

            YPos -= (35.0f);
        }



        string SensedLocation = string.Empty;

        foreach (XmlNode Nd in Doc.ChildNodes)
        {
            if (Nd.Name == "fullname")
            {
                SensedLocation = Nd.InnerText;
                break;
            }        
        }

        

        // Same location trimming as ShowInfo; it needs a fullname that ends with Name.
        SensedLocation = SensedLocation.Substring(0, SensedLocation.Length - Name.Length).Trim();
        
        Out = GetTemplateObject(B, "FullName").GetComponent<Text>();
        Out.text = SensedLocation;

        RectTransform HW = Out.gameObject.transform.GetComponent<RectTransform>();

        float ClientHeight = HW.rect.height;

        YPos -= 75.0f;

        GameObject Panel = GetTemplateObject(B, "Panel");

        // Unlike ShowInfo, the panel height here is held between 150 and 350.
        float Real = YPos;
        if (Mathf.Abs(Real) > 350.0f)
        {
            Real = -350.0f;
        }

        if (Mathf.Abs(Real) < 150.0f)
        {
            Real = -150.0f;
        }

        RectTransform T2 = Panel.GetComponent<RectTransform>();
        T2.sizeDelta = new Vector2(350, -Real);

        // Scroll Height Update

        Panel = GetTemplateObject(B, "ScrollRegion");
        Panel.transform.localPosition += new Vector3(0.0f, -(ClientHeight - 20.0f), 0.0f); // Offset in the original 2D positions
        T2 = Panel.GetComponent<RectTransform>();
        T2.offsetMin = new Vector2(0.0f, 0.0f);

        Panel = GetTemplateObject(B, "Details");
            
            


        T2 = Panel.GetComponent<RectTransform>();
        T2.sizeDelta = new Vector2(-350.0f, -YPos - 75.0f);
    }


    // Render the asset's relationships
    // Used by the ARElement type in custom/relationships only.
    private void ShowRels(GameObject B, int Marker, int ID, string Name, string Desc, XmlNode Doc)
    {
        // Lists each relationship under a heading with its name: first the upstream entries, then
        // the downstream ones. Each entry is a row whose button rescans the related asset.
        UpdateIconList(Doc, B, ID);

        GameObject Cr = DataCore.GetCore();
        ARDIServer Srv = Cr.GetComponent<ARDIServer>();


        Transform TitleHolder = GetTemplateObject(B, "Heading").transform;

        Text Out;

        Out = TitleHolder.gameObject.GetComponent<Text>();
        Out.text = Name;

        Dictionary<string, GameObject> Templates = new Dictionary<string, GameObject>();

        for (int i = 0; i < this.Templates.transform.childCount; i++)
        {
            GameObject G = this.Templates.transform.GetChild(i).gameObject;
            Templates.Add(G.name.ToUpper(), G);
        }

        float YPos = -5.0f;   

        GameObject Desc_G = GetTemplateObject(B, "Description");
        Destroy(Desc_G);

        GameObject Container = GetTemplateObject(B, "Details");

        string FullLocation = string.Empty;

        // Find the LockState
        GameObject BarrelLock = GetTemplateObject(B, "Lock");

        ToggleLock T = BarrelLock.GetComponent<ToggleLock>();

        T.LockID = Marker;
        T.RootGO = B;

        if (MultiTagger.Locked(MarkerID) || MultiTagger.Locked(ID) || LockWhenLoaded)
        {
            T.LockedByDefault();
            T.Locked = true;
                    
            GameObject F = GetTemplateObject(B, "Panel");
            if (F != null)
            {
                UnityEngine.UI.Image R = F.GetComponent<UnityEngine.UI.Image>();
                R.color = new Color(1.0f, 0.9f, 0.9f, 0.95f);
            }
            
        }



        // fullname is picked up in the same pass; it must be present and end with Name for the
        // trimming below.
        foreach (XmlNode Nd in Doc)
        {
            if (Nd.Name == "fullname")
            {
                FullLocation = Nd.InnerText;
            }

            if (Nd.Name == "relationships")
            {
                foreach (XmlNode n in Nd.ChildNodes)
                {
                    GameObject Heading = Instantiate(Templates["SECTION"]);
                    Heading.transform.SetParent(Container.transform);
                    Heading.transform.localRotation = Quaternion.identity;
                    Heading.transform.localScale = new Vector3(1, 1, 1);     
                    Heading.transform.localPosition = new Vector3(-10, YPos, 0);
                    Heading.name = n.Attributes["name"].Value;

                    Heading.SetActive(true);

                    string Reference = n.Attributes["name"].Value;

                    Out = GetTemplateObject(Heading, "Text").GetComponent<Text>();
                    Out.text = Reference;

                    YPos -= (35.0f);

                    // Two passes over the same entries: the first keeps upstream entries and the
                    // second keeps downstream ones. Entries with any other direction are never
                    // shown.
                    bool Upstream = true;

                    while (true)
                    {
                        foreach (XmlNode  p in n.ChildNodes)
                        {
                            string Direction = p.Attributes["direction"].Value;

                            if ((Upstream && Direction != "upstream") || (! Upstream && Direction != "downstream"))
                            {
                                continue;
                            }

                            Heading = Instantiate(Templates["RELATIONSHIP"]);
                            Heading.transform.SetParent(Container.transform);
                    Heading.transform.localRotation = Quaternion.identity;
                    Heading.transform.localScale = new Vector3(1, 1, 1);     
                            Heading.transform.localPosition = new Vector3(0, YPos, 0);

                            Heading.SetActive(true);

                            GameObject HideMe = GetTemplateObject(Heading, "Button");
                            PerformFakeScan PFS = HideMe.GetComponent<PerformFakeScan>();
                    
                            PFS.ARDIID = p.Attributes["id"].Value;


                            string BindTo = p.Attributes["name"].Value;

                            // Upstream rows read "This is " plus the relationship's upname, and
                            // downstream rows read "This " plus downname, with the related asset's
                            // name beside it.
                            if (Direction == "upstream") // IS
                            {
                                Reference = "This is " + n.Attributes["upname"].Value;
                            }
                            else
                            {
                                Reference = "This " + n.Attributes["downname"].Value;
                            }
                            GameObject TheTag = GetTemplateObject(Heading, "RelDesc");
                            Out = TheTag.GetComponent<Text>();
                            Out.text = Reference;

                            GameObject TheName = GetTemplateObject(Heading, "RelTo");
                            Out = TheName.GetComponent<Text>();
                            Out.text = BindTo;

                            // Relationship rows take 50 units; headings take 35.
                            YPos -= (50.0f);
                        }

                        if (Upstream)
                        {
                            Upstream = false;
                            continue;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }


        string SensedLocation = FullLocation.Substring(0, FullLocation.Length - Name.Length).Trim();
        
        Out = GetTemplateObject(B, "FullName").GetComponent<Text>();
        Out.text = SensedLocation;

        RectTransform HW = Out.gameObject.transform.GetComponent<RectTransform>();

        float ClientHeight = HW.rect.height;

        YPos -= 75.0f;

        GameObject Panel = GetTemplateObject(B, "Panel");

        float Real = YPos;
        if (Mathf.Abs(Real) > 350.0f)
        {
            Real = -350.0f;
        }

        if (Mathf.Abs(Real) < 150.0f)
        {
            Real = -150.0f;
        }

        RectTransform T2 = Panel.GetComponent<RectTransform>();
        T2.sizeDelta = new Vector2(350, -Real);

        // Scroll Height Update

        Panel = GetTemplateObject(B, "ScrollRegion");
        Panel.transform.localPosition += new Vector3(0.0f, -(ClientHeight - 20.0f), 0.0f); // Offset in the original 2D positions
        T2 = Panel.GetComponent<RectTransform>();
        T2.offsetMin = new Vector2(0.0f, 0.0f);

        Panel = GetTemplateObject(B, "Details");
            
            


        T2 = Panel.GetComponent<RectTransform>();
        T2.sizeDelta = new Vector2(-350.0f, -YPos - 75.0f);
    }

    // Register on the AR2DCanvas once the AROverlay is created
    void Start () {
        // Registers this element with AR2DCanvas when the component starts.
        AR2DCanvas.Register(gameObject, this);
	}

    // Tell the 2D canvas to unregister this AR instance once it is destroyed
    void OnDestroy()
    {
        // Unregisters this element. For each pointer made by ShowMultipleTargets, it also
        // unregisters the pointer and destroys the pointer, its alignment object and its offset
        // object.
        AR2DCanvas.Unregister(gameObject);

        foreach (OffsetTrackItem Item in OffsetTracking)
        {
            AR2DCanvas.Unregister(Item.Obj);
            try {
                Destroy(Item.Obj);
            }
            catch {
            }

            try { 
                Destroy(Item.Parent);
            }
            catch {

            }

            try {
                Destroy(Item.Proxy);
            }
            catch {
            }
        }

        OffsetTracking.Clear();
    }

	// Update is called once per frame
	void Update () {
	
	}


        /// <summary>
        /// Sort key for one live-value property: Group, then numeric Source, then the type
        /// attribute, then Name.
        /// </summary>
        private class MeasurementPoint : System.IComparable<MeasurementPoint>
        {
            public string Name;
            public int Source;
            public XmlNode Nd;
            public string Group;

            public int CompareTo(MeasurementPoint other)
            {
                // Two rows in group Pumps with sources 3 and 12 put 3 first, because sources
                // compare as numbers, not text. Rows with equal sources then order by type, so
                // ENUM comes before MEASUREMENT, which comes before STATUS.
                int Return = Group.CompareTo(other.Group);
                if (Return != 0)
                {
                    return Return;
                }
                Return = Source.CompareTo(other.Source);
                if (Return != 0)
                {
                    return Return;
                }

                Return = Nd.Attributes["type"].Value.CompareTo(other.Nd.Attributes["type"].Value);
                if (Return != 0)
                {
                    return Return;
                }
                else
                {
                    return Name.CompareTo(other.Name);
                }
            }
        }      
    
}
