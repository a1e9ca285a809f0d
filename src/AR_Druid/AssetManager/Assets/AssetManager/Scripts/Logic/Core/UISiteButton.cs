/*
 * Row button for a subsite: logs the address, hands the full address to ConnectSite, then closes
 * the site browser.
 */
using UnityEngine;

public class UISiteButton : MonoBehaviour {

    public string ServerURL = string.Empty;
    public SiteBrowser Brw;

    public void OpenServer()
    {
        string Shown = ServerURL ?? string.Empty;
        // Logs only the text after the last '@', keeping credentials out of the log; with no '@',
        // LastIndexOf gives -1 and the whole string is kept.
        Shown = Shown.Substring(Shown.LastIndexOf('@') + 1);
        Debug.Log("Opening Site: " + Shown);
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        Srv.ConnectSite(ServerURL);
        Brw.CloseBrowser();
    }
}
