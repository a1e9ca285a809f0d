/*
 * Keeps a list of pinned properties, with one UI row per pin. Each row is built from the
 * ToDuplicate template and fed live values through DynamicServerSource. Pins are saved in
 * PlayerPrefs under keys built from the connected server's URL. When Update sees a new server URL,
 * the previous server's rows are removed and that server's saved pins are added again. The pin
 * list and Instance are static, so AddPin and RemovePin work only after Start has set Instance.
 * Each row is 55 units tall, and ybase tracks where the next row goes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class PinList : UITransition {
    private static PinList Instance;
    class PinData {
        public GameObject Base;
        public string Name;
        public string Code;
        public string Prop;
        public string Format;
        public string AssetID;
    }

    public GameObject ToDuplicate;
    /// <summary>
    /// Static, so the same pin list is shared by every PinList and is reached through the static
    /// AddPin and RemovePin.
    /// </summary>
    private static List<PinData> Pins = new List<PinData>();
    public static List<ScanDetail> Scans = new List<ScanDetail>();
    private string ConnectedServer = string.Empty;
    Vector2 OriginalSize;
    bool Restoring = false;
    ARDIServer Srv;
    private bool Showing = true;
    public ToggleSet Toggles;
    /// <summary>
    /// Holds the y position for the next added row. AddPin moves it down by 55, RemovePin moves it
    /// back up by 55, and RefreshList moves it down by 30 per scan row.
    /// </summary>
    private float ShowTimer = -1.0f;
    private float ybase;
    private float xbase;
    private float OffsetX;
    private void SavePins() {
        // Dots are stripped from the URL to form the key prefix, so a server "a.b" stores its data
        // under "abPinCount" and "abPin0", "abPin1" and so on.
        string ServerName = ConnectedServer.Replace(".", string.Empty);
        PlayerPrefs.SetInt(ServerName + "PinCount", Pins.Count);
        int i = 0;
        foreach (PinData p in Pins) {
            // Fields are joined with '|'. Any '|' inside Format is stored as '^' so the record
            // still splits into exactly four parts; RestorePins turns it back.
            PlayerPrefs.SetString(ServerName + "Pin" + i, p.Name + "|" + p.Prop + "|" + p.Format.Replace('|', '^') + "|" + p.AssetID);
            i++;
        }
        PlayerPrefs.Save();
    }

    private void RestorePins() {
        // The flag stops AddPin and RemovePin from saving midway. Otherwise, removing the old
        // server's rows would save a shrinking list under the new server's key before its pins
        // were read.
        Restoring = true;
        // Runs backward because RemovePin deletes from Pins.
        for (int i = Pins.Count - 1; i >= 0; i--) RemovePin(Pins[i].Code); // The previous server's pins
        string ServerName = ConnectedServer.Replace(".", string.Empty);
        Debug.Log("Restoring Pins From " + ServerName);
        int Ctr = PlayerPrefs.GetInt(ServerName + "PinCount", 0);
        for (int i = 0; i < Ctr; i++) {
            string PinData = PlayerPrefs.GetString(ServerName + "Pin" + i, string.Empty);
            string[] Parts = PinData.Split('|');
            // Records that do not split into exactly four parts, including missing ones read as
            // empty strings, are skipped.
            if (Parts.Length == 4) {
                AddPin(Parts[0], Parts[1], Parts[2].Replace('^', '|'), Parts[3]);
            }
           
        }
        if (Ctr > 0) {
            RefreshList();
        }
        Restoring = false;
    }

    /// <summary>
    /// Looks at the direct children first. Only when none of them matches does it search each
    /// child's subtree in order. It returns null when nothing in the tree has that name.
    /// </summary>
    public static GameObject GetTemplateObject(GameObject Base, string Name) {
        for (int i = 0; i < Base.transform.GetChildCount(); i++) {
            GameObject GO = Base.transform.GetChild(i).gameObject;
            if (GO.name == Name) {
                return GO;
            }
        }
        for (int i = 0; i < Base.transform.GetChildCount(); i++) {
            GameObject GO = Base.transform.GetChild(i).gameObject;
            GameObject ret = GetTemplateObject(GO, Name);
            if (ret != null) return ret;
        }
        return null;
    }

    void Start() {
        OriginalSize = Vector2.zero;
        RectTransform Rect = ToDuplicate.GetComponent<RectTransform>();
        OriginalSize = Rect.sizeDelta;
        Instance = this;
        // The template stays hidden. Only its copies are shown, and its position becomes the first
        // row's position.
        ToDuplicate.SetActive(false);
        ybase = ToDuplicate.transform.localPosition.y;
        xbase = ToDuplicate.transform.localPosition.x;
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
    }

    void Update() {
        // Compares on every frame, so pins are reloaded once each time the connected server's URL
        // changes.
        if (Srv.Connected && Srv.WebServerURL != ConnectedServer) {
            ConnectedServer = Srv.WebServerURL;
            RestorePins();
        }
    }

    public static void AddPin(string Name, string Prop, string Format, string AssetID) {
        for (int i = 0; i < Pins.Count; i++) {
            // Duplicates are detected by display name, although RemovePin matches on the property
            // code.
            if (Pins[i].Name == Name) { // Already in list
                return;
            }
        }
        PinData p = new PinData();

        p.Name = Name;
        // Code and Prop both hold the property code. RemovePin and the row's InfoButton use Code.
        p.Code = Prop;
        p.Base = GameObject.Instantiate(Instance.ToDuplicate) as GameObject;
        p.Prop = Prop;
        p.Format = Format;
        p.AssetID = AssetID;
        GameObject GO = p.Base;
        GO.transform.SetParent(Instance.ToDuplicate.transform.parent);
        GO.transform.localPosition = new Vector3(Instance.xbase, Instance.ybase, 0);
        GO.transform.localScale = new Vector3(1, 1, 1);
        RectTransform Rect = GO.GetComponent<RectTransform>();
        Rect.sizeDelta = Instance.OriginalSize;
        GameObject TMP = GetTemplateObject(GO, "FieldName");
        TMP.GetComponent<Text>().text = p.Name;
        TMP = GetTemplateObject(GO, "Value");
        SharedVariable SV = TMP.AddComponent<SharedVariable>();
        SV.Name = "Value";
        SV.Value = "Waiting...";
        SV.Format = Format;
        TextUIUpdateResponse TREX = TMP.AddComponent<TextUIUpdateResponse>();
        TREX.Prefix = string.Empty;
        TREX.VarName = "Value";
        TREX.ToUpdate = SV.GetComponent<Text>();
        DynamicDataUser dx = TMP.AddComponent<DynamicDataUser>();
        DynamicServerSource dss = DataCore.GetCore().GetComponent<DynamicServerSource>();
        // A format that starts with '|' makes the AddData call pass false as its third argument;
        // any other format, including an empty one, passes true.
        if (SV.Format != string.Empty && SV.Format[0] == '|') {
            dss.AddData(SV, Prop, false);
        }
        else {
            dss.AddData(SV, Prop, true);
        }
        GO.SetActive(true);
        // The next pin is placed 55 units lower.
        Instance.ybase = Instance.ybase - 55;
        Pins.Add(p);
        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        IS.UpdateListUnder(GO); 
        TMP = GetTemplateObject(GO, "InfoButton");
        PinThis PT = TMP.GetComponent<PinThis>();
        PT.Code = Prop;
        // Switches the toggle set to the Pins view when this panel is not open, so a new pin is
        // shown.
        if (!Instance.IsOpen) {
            Instance.Toggles.ToggleTo("Pins");
        }
        TMP = GetTemplateObject(GO, "RescanButton");
        PerformFakeScan PFS = TMP.GetComponent<PerformFakeScan>();
        PFS.ARDIID = AssetID;

        RectTransform RX;
        TMP = GetTemplateObject(Instance.gameObject, "ScrollList");
        RX = TMP.GetComponent<RectTransform>();
        RX.offsetMin = new Vector2(10, 0);

        TMP = GetTemplateObject(Instance.gameObject, "Interior");
        RX = TMP.GetComponent<RectTransform>();
        // The scroll interior's height is set to the total depth of the rows below the template.
        // For example, with ybase starting at -10 and two pins, ybase is -120 and the height is
        // 120.
        RX.sizeDelta = new Vector2(0, -Instance.ybase);
        if (!Instance.Restoring) {
            Instance.SavePins();
        }
    }

    public static void RemovePin(string Prop) {
        // The loop walks from the newest pin toward the oldest. Each pin passed before the match
        // sits below it, so it moves up 55 to close the gap. For example, removing the first of
        // three pins moves the second and third up one slot each.
        for (int i = Pins.Count - 1; i >= 0; i--) {
            PinData p = Pins[i];
            if (p.Code == Prop) {         
                Object.Destroy(p.Base);
                Pins.RemoveAt(i);
                Instance.ybase = Instance.ybase + 55;
                // Only the first match from the end is removed.
                break;
            }
            p.Base.transform.localPosition = p.Base.transform.localPosition + new Vector3(0, 55,0);
        }
        RectTransform RX;
        GameObject TMP = GetTemplateObject(Instance.gameObject, "ScrollList");
        RX = TMP.GetComponent<RectTransform>();
        RX.offsetMin = new Vector2(10, 0);

        TMP = GetTemplateObject(Instance.gameObject, "Interior");
        RX = TMP.GetComponent<RectTransform>();
        RX.sizeDelta = new Vector2(0, -Instance.ybase);
        if (!Instance.Restoring) {
            Instance.SavePins();
        }
    }
    /// <summary>
    /// Rebuilds the rows for the entries in Scans under the template's parent. New rows start at
    /// the shared ybase and move it down by 30 each.
    /// </summary>
    private void RefreshList() {
        ToDuplicate.SetActive(false);
        float XPos = ToDuplicate.transform.localPosition.x;
        Vector2 OriginalSize = Vector2.zero;
        RectTransform Rect = ToDuplicate.GetComponent<RectTransform>();
        OriginalSize = Rect.sizeDelta;
        Transform TheParent = ToDuplicate.transform.parent;

        for (int i = 0; i < TheParent.childCount; i++) {
            if (TheParent.GetChild(i).gameObject == ToDuplicate) {
                continue;
            }
            Object.Destroy(TheParent.GetChild(i));
        }

        foreach (ScanDetail d in Scans) {
            GameObject GO = GameObject.Instantiate(ToDuplicate) as GameObject;
            PerformFakeScan PFS = GO.GetComponent<PerformFakeScan>();
            try {
                PFS.ARDIID = d.AssetID.ToString();
            }
            catch {
            }
            GO.transform.SetParent(ToDuplicate.transform.parent);
            GO.transform.localPosition = new Vector3(XPos, ybase, 0);
            GO.transform.localScale = new Vector3(1, 1, 1);
            RectTransform TempRect = GO.GetComponent<RectTransform>();
            TempRect.sizeDelta = OriginalSize;
            GameObject GE = GO.transform.GetChild(0).gameObject;
            GE.GetComponent<Text>().text = d.Name;
            GO.SetActive(true);           
            ybase = ybase - 30;
        }
         
    }

    protected override void UIIn()
    {
        base.UIIn();
    }

    protected override void UIRestore()
    {
        base.UIRestore();
    }

    public void CloseBrowser() {
        CloseUI();
    }

    /// <summary>
    /// Adds the scan at the end. A repeated asset ID is moved to the end instead of being added
    /// again, so the last entry is always the most recent scan.
    /// </summary>
    public static void RegisterScan(string Name, int AssetID) {
        for (int i = 0; i < Scans.Count; i++) {
            if (Scans[i].AssetID == AssetID) {
                ScanDetail s = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(s);
                return;
            }
        }
        ScanDetail sD = new ScanDetail();
        sD.AssetID = AssetID;
        sD.Name = Name;
        Scans.Add(sD);
    }

    /// <summary>
    /// Returns -1 when no scan has been registered.
    /// </summary>
    public int GetLastScan() {
        if (Scans.Count == 0) {
            return -1;
        }
        return Scans[Scans.Count - 1].AssetID;
    }

    public string GetLastName() {
        if (Scans.Count == 0) {
            return string.Empty;
        }
        return Scans[Scans.Count - 1].Name;
    }

    private void Register(string Name, int AssetID) {
        for (int i = 0; i < Scans.Count; i++) {
            if (Scans[i].AssetID == AssetID) {
                ScanDetail s = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(s);
                return;
            }
        }
        ScanDetail sD = new ScanDetail();
        sD.AssetID = AssetID;
        sD.Name = Name;
        Scans.Add(sD);
    }

    /// <summary>
    /// Holds one scan entry: a display name and an asset ID.
    /// </summary>
    public class ScanDetail {
        public string Name;
        public int AssetID;
    }
}
