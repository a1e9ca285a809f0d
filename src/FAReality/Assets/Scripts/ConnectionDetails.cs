/*
 * Drives the connection status panel from the polled state of the shared ARDIServer component.
 * Each frame it sets the status text to match the current connection state. When a site must be
 * chosen, it opens the site list once. On a new connection it refreshes the server list, opens the
 * server button and closes itself. If the server's settings carry a license_error entry, a
 * five-second countdown runs first and other status handling is skipped until it ends. Start must
 * run before Update or Restore, because both read Srv.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConnectionDetails : UITransition {
    public UITransition ServerList;
    public UITransition ServerButton;
    public UITransition SiteList;
    public GameObject DemoButton;
    public Text Status;
    /// <summary>
    /// OpenADemo passes this string to Srv.Connect, with true as the second argument.
    /// </summary>
    public string DemoAddress = "USERNAME:PASSWORD@ademo.example";
    ARDIServer Srv;
    /// <summary>
    /// Starts as failed so that a first frame already in the selecting state counts as a change and
    /// opens the site list.
    /// </summary>
    ARDIServer.ConnectionStatus m_LastStatus = ARDIServer.ConnectionStatus.failed;
    /// <summary>
    /// -1 means no license warning is showing. Any other value is the Time.time at which the
    /// warning began.
    /// </summary>
    float WarningTimer = -1.0f;
    /// <summary>
    /// Any state other than connected sets this back to true. It is cleared once the connected
    /// handling has closed the panel, so that handling runs once per connection and not on every
    /// frame.
    /// </summary>
    bool NewConnection = true;
	// Use this for initialization
	void Start () {
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
        Status.text = "Searching For ARDI Servers";
	}

    public void OpenADemo() {
        Srv.Connect(DemoAddress,true);
      
    }

    /// <summary>
    /// Returning false while connected keeps the panel from coming back over a live connection.
    /// </summary>
    protected override bool Restore()
    {
        Debug.Log("Checking To See If I Should Restore This!");
        if (Srv.Connection == ARDIServer.ConnectionStatus.connected) {
            Status.text = "Connected!";
            return false;
        }
        return true;
    }

    // Update is called once per frame
    void Update () {
        if (WarningTimer > -1.0f) {
            // The countdown is truncated toward zero. For example, 2.3 s after the warning began,
            // 5 - 2.3 = 2.7, which shows "Wait 2 Seconds".
            string CountDown = ((int)(5.0f - (Time.time - WarningTimer))).ToString();
            Status.text = "License Exceeded - Wait " + CountDown + " Seconds";
            float Diff = Time.time - WarningTimer;
            if (Diff > 5) { // Show for 5 Seconds
                Status.text = "Connected";
                ServerBrowser SB = ServerList.GetComponent<ServerBrowser>();
                SB.RefreshList();
                ServerButton.OpenUI();
                Debug.LogError("Closing UI!");
                CloseUI();
                NewConnection = false;
                WarningTimer = -1.0f;
            }
            // While the warning is counting down, every status check below is skipped, including
            // the recording of m_LastStatus.
            return;
        }
        if (Srv.Connection == ARDIServer.ConnectionStatus.disconnected) {

            Status.text = "No ARDI Connection Available";
            NewConnection = true;

        }
        if (Srv.Connection == ARDIServer.ConnectionStatus.searching) {
            Status.text = "Searching for Local ARDI Servers";
            NewConnection = true;
        }
        if (Srv.Connection == ARDIServer.ConnectionStatus.connecting)
        {
            Status.text = "Connecting To " + Srv.WebURL;
            NewConnection = true;
        }
        if (Srv.Connection == ARDIServer.ConnectionStatus.failed) {
            Status.text = "Failed To Connect To " + Srv.WebURL;
            NewConnection = true;
        }
        if (Srv.Connection == ARDIServer.ConnectionStatus.badversion) {
            Status.text = "Your ARDI server requires an upgrade";
            NewConnection = true;
        }
        if (Srv.Connection == ARDIServer.ConnectionStatus.selecting) {
            Status.text = "You need to choose a site";
            // The site list is refreshed and opened only on the frame the state becomes selecting,
            // not on each frame it stays there.
            if (m_LastStatus != Srv.Connection) {
                SiteBrowser SB = SiteList.GetComponent<SiteBrowser>();
                SB.RefreshList();
                SiteList.OpenUI();
                OverrideUI(SiteList);
            }
        }
        if (Srv.Connection == ARDIServer.ConnectionStatus.authrequired)
        {
            Status.text = "This Server Requires Authentication";
            NewConnection = true;
        }
        if (Srv.Connection == ARDIServer.ConnectionStatus.connected && NewConnection) {
            // A license_error entry delays the close. The Update branch above finishes the close
            // after five seconds.
            if (Srv.Settings.ContainsKey("license_error")) {
                Status.text = "License Exceeded - Please Wait";
                WarningTimer = Time.time;
       
            }
            else {
                Status.text = "Connected";
                ServerBrowser SB = ServerList.GetComponent<ServerBrowser>();
                SB.RefreshList();
                ServerButton.OpenUI();
                Debug.Log("Closing UI!");
                CloseUI();
                NewConnection = false;
            }
        }
        // Recorded after all checks so that the next frame can tell when the state has changed.
        m_LastStatus = Srv.Connection;

        UIUpdate();
    }

    public void OpenList()  {
        
        OverrideUI(ServerList);
        ServerList.OpenUI();
    }

    public void Cancel() {
        CloseUI();
    }
}
