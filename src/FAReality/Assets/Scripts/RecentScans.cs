/*
 * Keeps a list of recent scans, newest first, and draws one row per scan from the ToDuplicate
 * template. RegisterScan moves a repeated asset to the front and caps the list at 20. It also sets
 * ChangeMade, so the next Update rebuilds the rows. Up to five entries are saved in PlayerPrefs
 * under the connected server's URL and reloaded when that URL changes. RegisterScan reads
 * Instance, which Start sets.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class RecentScans : UITransition {
    private static RecentScans Instance = null;
    public GameObject ToDuplicate;
    public static List<ScanDetail> Scans = new List<ScanDetail>();
    private float OffsetX;

    string ConnectedServer = string.Empty;

    private bool Restoring = false;
    ARDIServer Srv;
    private bool Showing = true;
    private float ShowTimer = -1.0f;
    /// <summary>
    /// Lets several registrations in one frame cause a single rebuild on the next Update.
    /// </summary>
    private bool ChangeMade = false;
    private void SaveScans() {
        string ServerName = ConnectedServer.Replace(".", string.Empty);
        int Ctr = Scans.Count;
        // Only the five newest scans are saved, even though up to 20 are kept in memory.
        if (Ctr > 5) Ctr = 5;
        PlayerPrefs.SetInt(ServerName + "ScanCount", Ctr);
        int i = 0;
        for (i = 0; i < Ctr; i++) {
            PlayerPrefs.SetString(ServerName + "Scan" + i, Scans[i].Name + "|" + Scans[i].AssetID);
        }
        PlayerPrefs.Save();
    }

    private void RestoreScans() {
        Restoring = true;
        Scans.Clear();
        string ServerName = ConnectedServer.Replace(".", string.Empty);
        Debug.Log("Restoring Recent Scans From " + ServerName);
        int Ctr = PlayerPrefs.GetInt(ServerName + "ScanCount", 0);
        // RegisterScan puts each entry at the front, so reading from the oldest saved index down
        // to 0 restores the original newest-first order.
        for (int i = Ctr-1; i >= 0; i--) {
            string ScanData = PlayerPrefs.GetString(ServerName + "Scan" + i, string.Empty);
            string[] Parts = ScanData.Split('|');
            if (Parts.Length == 2) {
                // int.Parse throws on a record whose second part is not a number.
                RegisterScan(Parts[0], int.Parse(Parts[1]));
            }
        }
        if (Ctr > 0) {
            RefreshList();
        }
        Restoring = false;
    }
    
    private void RefreshList() {
        ToDuplicate.SetActive(false);
        float YPos = ToDuplicate.transform.localPosition.y;
        float XPos = ToDuplicate.transform.localPosition.x;
        Vector2 OriginalSize = Vector2.zero;
        RectTransform Rect = ToDuplicate.GetComponent<RectTransform>();
        OriginalSize = Rect.sizeDelta;
        Transform TheParent = ToDuplicate.transform.parent;
        for (int i = 0; i < TheParent.childCount; i++) {
            if (TheParent.GetChild(i).gameObject == ToDuplicate) {
                continue;
            }
            Destroy(TheParent.GetChild(i).gameObject);
        }
     
        foreach(ScanDetail d in Scans) {
            GameObject GO = GameObject.Instantiate(ToDuplicate) as GameObject;
            PerformFakeScan PFS = GO.GetComponent<PerformFakeScan>();
            try {
                PFS.ARDIID = d.AssetID.ToString();
            }
            catch{
            }
            GO.transform.SetParent(ToDuplicate.transform.parent);
            GO.transform.localPosition = new Vector3(XPos, YPos, 0);
            GO.transform.localScale = new Vector3(1, 1, 1);
            RectTransform TempRect = GO.GetComponent<RectTransform>();
            TempRect.sizeDelta = OriginalSize;
            GameObject GE = GO.transform.GetChild(0).gameObject;
            GE.GetComponent<Text>().text = d.Name;
            GO.SetActive(true);
            // Rows are stacked 30 units apart, starting at the template's y.
            YPos = YPos - 30;            
        }
        RectTransform RX;
        GameObject TMP = GetTemplateObject(gameObject, "ScrollList");
        RX = TMP.GetComponent<RectTransform>();
        RX.offsetMin = new Vector2(10, 0);

        TMP = GetTemplateObject(gameObject, "Interior");
        RX = TMP.GetComponent<RectTransform>();
        // The interior height is set from the last YPos plus one more step. For example, with a
        // template at y = -20 and three scans, YPos ends at -110, so the height is 140.
        RX.sizeDelta = new Vector2(0, -(YPos-30) );
    }
	
	void Update () {
        if (Srv.Connected &&  Srv.WebServerURL != ConnectedServer) {
            ConnectedServer = Srv.WebServerURL;
            RestoreScans();
            // Forces a rebuild on the same frame.
            ChangeMade = true;
        }
        if (ChangeMade) {
            ChangeMade = false;
            RefreshList();
        }
	}

    private GameObject GetTemplateObject(GameObject Base, string Name) {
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

    protected override void UIIn()
    {
        RefreshList();
        base.UIIn();
    }

    protected override void UIRestore()
    {
        RefreshList();
        base.UIRestore();
    }

    public void CloseBrowser() {
        CloseUI();
    }

    public static void RegisterScan(string Name, int AssetID) {
        for (int i = 0; i < Scans.Count; i++) {
            if (Scans[i].AssetID == AssetID) {
                ScanDetail s = Scans[i];
                Scans.RemoveAt(i);
                Scans.Insert(0,s);
                Instance.ChangeMade = true;
                if (!Instance.Restoring) {
                    Instance.SaveScans();
                }
                return;
            }
        }
        ScanDetail sD = new ScanDetail();
        sD.AssetID = AssetID;
        sD.Name = Name;
        Scans.Insert(0,sD);
        // Trims the oldest entries from the end until at most 20 remain.
        while (Scans.Count > 20) {
            Scans.RemoveAt(Scans.Count-1);
        }
        Instance.ChangeMade = true;
        if (!Instance.Restoring) {
            Instance.SaveScans();
        }
    }

    public int GetLastScan() {
        if (Scans.Count == 0) {
            return -1;
        }
        // Returns -1 when the list is empty. Otherwise it returns the newest scan, which is at the
        // front.
        return Scans[0].AssetID;
    }

    /// <summary>
    /// Returns the newest asset ID that differs from ID, or -1 when every entry matches or the list
    /// is empty.
    /// </summary>
    public int GetLastScanNot(int ID) {
        foreach (ScanDetail d in Scans) {
            if (d.AssetID != ID) {
                return d.AssetID;
            }
        }
        return -1;
    }


    public string GetLastName() {
        if (Scans.Count == 0) {
            return string.Empty;
        }
        return Scans[0].Name;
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


    void Start() {
        // RegisterScan, including the calls made by RestoreScans, dereferences Instance, so this
        // must run before any scan is registered.
        Instance = this;
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();

    }

    public class ScanDetail {
        public string Name;
        public int AssetID;
    }
}
