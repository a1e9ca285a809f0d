/*
 * Drives a search panel whose query is sent to the server only after typing pauses. SetSearch
 * records the time, and Update waits until 0.35 s have passed since that stamp. It then starts a
 * coroutine that sends the field's text to the server's search endpoint, parses the XML reply and
 * rebuilds the result rows from a hidden template row. A static list of scan records is also kept,
 * ordered so the most recently registered asset is last, and GetLastScan and GetLastName read from
 * its end.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Xml;

public class SearchUI : UITransition {

    /// <summary>
    /// Pairs a display name with an asset id; Scans holds at most one record per AssetID when
    /// filled through the register methods.
    /// </summary>
    public class ScanDetail
    {
        public string Name;
        public int AssetID;
    }

    public GameObject ToDuplicate;
    /// <summary>
    /// Static, so all SearchUI instances share it; the last element is the most recently registered
    /// asset.
    /// </summary>
    public static List<ScanDetail> Scans = new List<ScanDetail>();

    public InputField SearchIn;
    private bool SearchComplete = false;
    /// <summary>
    /// Time of the last keystroke, or -1 when no search is pending; Update compares it with the
    /// current time to wait out the pause.
    /// </summary>
    private float STimer = -1f;
    private float OffsetX = 0;
    private bool Showing = true;
    private float ShowTimer = -1;

    // Use this for initialization
    void Start () {
        ToDuplicate.SetActive(false);
    }

    /// <summary>
    /// Each call restarts the 0.35 s wait, so a burst of typing sends one request, built from the
    /// field's text when the wait ends.
    /// </summary>
    public void SetSearch(string S)
    {
        string str = SearchIn.text;
        STimer = Time.time;
    }

    /// <summary>
    /// Deletes every sibling of the template, then clones one row per result node, stacking them
    /// downward 45 units apart from the template's position; a null list leaves the panel empty.
    /// </summary>
    void RefreshList(XmlNodeList Lst)
    {
        ToDuplicate.SetActive(false);

        // The template's local position seeds the first row, and Dist drops by 45 per row, e.g. a
        // template at y -20 gives rows at -20, -65 and -110.
        float Dist = ToDuplicate.transform.localPosition.y;
        float OffX = ToDuplicate.transform.localPosition.x;
        Vector2 Sz = Vector2.zero;
        RectTransform Rect = ToDuplicate.GetComponent<RectTransform>();
        Sz = Rect.sizeDelta;

        var P = ToDuplicate.transform.parent;
        for (int i = 0; i < P.childCount; i++)
        {
            // The template itself is kept so it can be cloned on the next refresh.
            if (P.GetChild(i).gameObject == ToDuplicate) continue;
            Destroy(P.GetChild(i).gameObject);
        }

        if (Lst == null) return;

        foreach (XmlNode Node in Lst)
        {
            GameObject Sent = Instantiate(ToDuplicate);
            PerformFakeScan Pfs = Sent.GetComponent<PerformFakeScan>();
            // A node without an "id" attribute throws here; the catch leaves the clone's id unset
            // and the row is still shown.
            try
            {
                Pfs.ARDIID = Node.Attributes["id"].Value;
            }
            catch { }

            Sent.transform.SetParent(ToDuplicate.transform.parent);
            Sent.transform.localPosition = new Vector3(OffX, Dist, 0);
            Sent.transform.localScale = new Vector3(1, 1, 1);

            RectTransform Rct2 = Sent.GetComponent<RectTransform>();
            Rct2.sizeDelta = Sz;

            for (int i = 0; i < Sent.transform.childCount; i++)
            {
                if (Sent.transform.GetChild(i).gameObject.name != "FullName")
                {
                    string Str = Node.Attributes["fullname"].Value;
                    // Cuts the node's inner-text length off the end of fullname, e.g. fullname
                    // "Plant Pump A" with inner text "Pump A" leaves "Plant ".
                    Str = Str.Substring(0, Str.Length - Node.InnerText.Length);
                    // Above 60 characters, keeps the longest run of trailing whole words that fits
                    // in 60, built from the last word backwards; a last word longer than 60 is
                    // still kept whole.
                    if (Str.Length > 60)
                    {
                        var Arry = Str.Split(' ');
                        Str = Arry[Arry.Length - 1];
                        for (int j = Arry.Length - 2; j >= 0; j--)
                        {
                            string test = Arry[j] + " " + Str;
                            if (test.Length > 60) break;
                            Str = test;
                        }
                    }

                    Sent.transform.GetChild(i).gameObject.GetComponent<Text>().text = Str;
                }
                else
                    Sent.transform.GetChild(i).gameObject.GetComponent<Text>().text = Node.InnerText;
            }

            Sent.SetActive(true);
            // The next row sits 45 units lower, and after the loop -Dist becomes the height of the
            // scroll interior.
            Dist -= 45;
        }

        GameObject GO = GetTemplateObject(gameObject, "ScrollList");
        RectTransform RT = GO.GetComponent<RectTransform>();
        RT.offsetMin = new Vector2(10, 0);

        GO = GetTemplateObject(gameObject, "Interior");
        RT = GO.GetComponent<RectTransform>();
        // The interior height matches how far the rows reach below the origin, e.g. 3 rows
        // starting at y 0 leave Dist at -135, giving a height of 135.
        RT.sizeDelta = new Vector2(0, -Dist);
    }

    /// <summary>
    /// Checks all direct children by name before any grandchild, then searches each child's subtree
    /// in order; returns null when nothing matches.
    /// </summary>
    GameObject GetTemplateObject(GameObject Base, string Name)
    {
        for (int i = 0; i < Base.transform.GetChildCount(); i++)
        {
            GameObject GO = Base.transform.GetChild(i).gameObject;
            if (GO.name == Name) return GO;
        }

        for (int i = 0; i < Base.transform.GetChildCount(); i++)
        {
            GameObject GO = Base.transform.GetChild(i).gameObject;
            GameObject Other = GetTemplateObject(GO, Name);
            if (Other != null) return Other;
        }

        return null;
    }

    override protected void UIIn()
    {
        // Focuses the input so typing can start as soon as the panel opens.
        SearchIn.ActivateInputField();
        base.UIIn();
    }

    override protected void UIRestore()
    {
        base.UIRestore();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }

    /// <summary>
    /// Moves an existing AssetID to the end and keeps its stored name; only a new id is appended
    /// with the given name.
    /// </summary>
    public static void RegisterScan(string Name, int AssetID)
    {
        for (int i = 0; i < Scans.Count; i++)
        {
            if (Scans[i].AssetID == AssetID)
            {
                ScanDetail Det = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(Det);
                return;
            }
        }

        ScanDetail Det2 = new ScanDetail();
        Det2.AssetID = AssetID;
        Det2.Name = Name;
        Scans.Add(Det2);
    }

    public int GetLastScan()
    {
        // Returns -1 when nothing has been registered.
        if (Scans.Count == 0) return -1;
        return Scans[Scans.Count - 1].AssetID;
    }

    public string GetLastName()
    {
        if (Scans.Count == 0) return string.Empty;
        return Scans[Scans.Count - 1].Name;
    }

    /// <summary>
    /// Applies the same move-to-end-or-append rule as RegisterScan, on the same shared list.
    /// </summary>
    private void Register(string Name, int AssetID)
    {
        for (int i = 0; i < Scans.Count; i++)
        {
            if (Scans[i].AssetID == AssetID)
            {
                ScanDetail Det = Scans[i];
                Scans.RemoveAt(i);
                Scans.Add(Det);
                return;
            }
        }

        ScanDetail Det2 = new ScanDetail();
        Det2.AssetID = AssetID;
        Det2.Name = Name;
        Scans.Add(Det2);
    }

    /// <summary>
    /// A blank or whitespace-only query clears the rows without a request. Otherwise the escaped
    /// query is signed by the server component and fetched; on a request error the coroutine stops
    /// and the previous rows stay.
    /// </summary>
    IEnumerator SearchForIt(string For)
    {
        if (For.Trim() == string.Empty)
        {
            RefreshList(null);
            yield break;
        }

        ARDIServer Srv = null;
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        // EscapeDataString percent-encodes spaces and reserved characters, so "pump 3" is sent as
        // q=pump%203.
        string Query = "q=" + System.Uri.EscapeDataString(For);

        string Test = Srv.Sign("http://" + Srv.WebURL + "/api/search?" + Query);
        Debug.Log("Accessing http://" + Srv.WebURL + "/api/search?" + Query);
        WWW www = new WWW(Test);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
             yield break;
        }

        XmlDocument Doc = new XmlDocument();
        Doc.LoadXml(www.text);

        // Every element named "result" anywhere in the reply becomes one row.
        XmlNodeList Lst = Doc.GetElementsByTagName("result");
        RefreshList(Lst);
    }

	// Update is called once per frame
	void Update () {
        // Fires once per pause: 0.35 s must pass after the last SetSearch, and resetting STimer to
        // -1 keeps the same pause from starting a second request.
        if(STimer != -1 && Time.time - STimer > 0.35)
        {
            string str = SearchIn.text;
            StartCoroutine(SearchForIt(str));
            STimer = -1;
        }
    }
}
