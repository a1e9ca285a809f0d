/*
 * Row button for a saved server: OpenServer connects to the stored address and closes the browser,
 * and DeleteServer removes the address from storage and rebuilds the list.
 */
using UnityEngine;

public class UIServerButton : MonoBehaviour {

    public string ServerURL = string.Empty;

    public ServerBrowser Brw;

    public void OpenServer()
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        Srv.Connect(ServerURL, false);

        Brw.CloseBrowser();
    }

    public void DeleteServer()
    {
        Brw.RemoveServer(ServerURL);
        // RemoveServer only changes storage, so the list must be rebuilt for the row to disappear.
        Brw.RefreshList();
    }
}
