/*
 * Status panel that shows or hides its first child instead of playing animations. Each frame it
 * brings the connection-details panel forward whenever the server is not connected and this panel
 * is in the foreground. Opening the server list likewise puts this panel behind that list until it
 * closes.
 */
using UnityEngine;

public class ServerStatus : UITransition {

    public UITransition ServerList;
    public UITransition ConDetails;

    private ARDIServer Srv;


    public void OpenServerList()
    {
        ServerList.OpenUI();
        OverrideUI(ServerList);
    }
    // Use this for initialization
    void Start () {
        Srv = DataCore.GetCore().GetComponent<ARDIServer>();
    }
	
	// Update is called once per frame
	void Update () {
        // The IsOpen check stops the details panel being reopened every frame, and IsForeground
        // turns false once this panel is overridden.
        if(Srv.Connection != ARDIServer.ConnectionStatus.connected && IsForeground && !ConDetails.IsOpen)
        {
            ConDetails.OpenUI();
            OverrideUI(ConDetails);
        }

        // Update is redeclared here, so the base per-frame work (opening by default, restoring
        // after an override) has to be called explicitly.
        UIUpdate();
    }

    override protected void UIIn()
    {
        transform.GetChild(0).gameObject.SetActive(true);
    }

    override protected void UIClose()
    {
        transform.GetChild(0).gameObject.SetActive(false);
    }

    override protected void UIOverride()
    {
        transform.GetChild(0).gameObject.SetActive(false);
    }

    override protected void UIRestore()
    {
        transform.GetChild(0).gameObject.SetActive(true);
    }
}
