/*
 * Builds one button per subsite reported by the server component, cloning a hidden template and
 * stacking the buttons 46 units apart. The list is rebuilt whenever the panel opens or comes back
 * to the foreground. Each button stores a URL of the form web-server-URL/s/site-URL, prefixed with
 * user:password@ when a username is set. UISiteButton later passes that URL to ConnectSite.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;



public class SiteBrowser : UITransition
{
    public ConnectionDetails StatusUI;
    public GameObject ServerList;
    public GameObject ServerButton;

    private string[] RecentAddresses = null;
    // Use this for initialization
    void Start()
    {
        ServerButton.SetActive(false);
        RefreshList();
    }

    public void RefreshList()
    {
        Debug.Log("Refreshing List...");

        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        for (int i = ServerList.transform.childCount - 1; i >= 0; i--)
        {
            GameObject Chl = ServerList.transform.GetChild(i).gameObject;
            // Clears the previous refresh's buttons and keeps only the template.
            if (Chl != ServerButton) Destroy(Chl);
        }

        RectTransform RctOrg = ServerButton.GetComponent<RectTransform>();
        float Dist = 0;
        // With no subsites the list stays empty and the content size is left unchanged.
        if (Srv.SubSites != null)
        {
            foreach (ARDIServer.Subsite Site in Srv.SubSites)
            {
                GameObject Sent = Instantiate(ServerButton);
                Sent.transform.SetParent(ServerList.transform, false);
                RectTransform RctBtn = Sent.GetComponent<RectTransform>();

                Sent.transform.GetChild(0).gameObject.GetComponent<Text>().text = Site.Name;

                UISiteButton Srb = Sent.GetComponent<UISiteButton>();

                string URL = Srv.WebServerURL + "/s/" + Site.URL;
                // E.g. user "bob", password "pw", web URL "host" and site "plant1" give
                // "bob:pw@host/s/plant1".
                if (Srv.Username != string.Empty) URL = Srv.Username + ":" + Srv.Password + "@" + URL;

                Srb.ServerURL = URL;

                Sent.SetActive(true);
                // The first button keeps the template's position, and button n (counting from 0)
                // moves down n*46.
                if (Dist != 0)
                    {
                    Sent.transform.localPosition = new Vector3(0, -(Dist * 46), 0) + Sent.transform.localPosition;

                }

                Dist++;
            }
        }

        // From the fifth button on, the content grows by 46 per extra button, and the view then
        // scrolls to the top.
        if (Dist > 4)
        {
            RectTransform RctR = ServerList.GetComponent<RectTransform>();
            RctR.sizeDelta = new Vector2(0, (Dist - 4) * 46);

            ScrollRect Sr = ServerList.transform.parent.GetComponent<ScrollRect>();
            Sr.verticalNormalizedPosition = 1; 
        }
    }

    override protected void UIIn()
    {
        RefreshList();
        base.UIIn();
    }

    override protected void UIRestore()
    {
        RefreshList();
        base.UIRestore();
    }

    public void CloseBrowser()
    {
        CloseUI();
    }
}
