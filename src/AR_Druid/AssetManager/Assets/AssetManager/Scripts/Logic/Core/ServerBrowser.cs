/*
 * Lists saved server addresses from PlayerPrefs, where "ServerNameCount" holds the count as a
 * string and "AddressList0" up to "AddressList" count-1 hold the entries. RefreshList rebuilds a
 * connect button and a delete button per entry from two hidden templates, stacking the pairs 46
 * units apart. When there are more than four entries it also grows the scroll content.
 * RemoveServer rewrites the stored list without a given entry and tells the server component which
 * index went, and UIServerButton rows call it and then RefreshList. AddServer hands the foreground
 * to the add-server panel.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

using System.Collections.Generic;


public class ServerBrowser : UITransition {

    public GameObject AddServerUI;
    public ConnectionDetails StatusUI;
    public GameObject ServerList;
    public GameObject ServerButton;
    public GameObject DeleteButton;

    /// <summary>
    /// Copy of the stored addresses; null when the stored count is 0.
    /// </summary>
    private string[] RecentAddresses = null;
    // Use this for initialization
    void Start()
    {
        ServerButton.SetActive(false);
        DeleteButton.SetActive(false);
        RefreshList();
    }

    public void RefreshList()
    {
        Debug.Log("Refreshing List...");
        
        // The count is stored as a string, so int.Parse throws if the saved value isn't numeric.
        string Count = PlayerPrefs.GetString("ServerNameCount", "0");
        int Ct = int.Parse(Count);
        if (Ct == 0) RecentAddresses = null;
        else RecentAddresses = new string[Ct];

        Debug.Log("Reloading Server List: There are " + Count + " Server Names!");

        for (int i = 0; i < Ct; i++)
        {
            RecentAddresses[i] = PlayerPrefs.GetString("AddressList" + i, "");
        }

        // Removes the rows from the previous refresh and keeps the two hidden templates for
        // cloning.
        for (int i = ServerList.transform.childCount - 1; i >= 0; i--)
        {
            GameObject Chl = ServerList.transform.GetChild(i).gameObject;
            if (Chl != ServerButton && Chl != DeleteButton) Destroy(Chl);
        }

        RectTransform RctOrg = ServerButton.GetComponent<RectTransform>();
        RectTransform RctOrgD = DeleteButton.GetComponent<RectTransform>();

        float Dist = 0;

        if (RecentAddresses != null)
        {
            foreach (string Server in RecentAddresses)
            {
                GameObject Sent = Instantiate(ServerButton);
                GameObject Sent2 = Instantiate(DeleteButton);
                Sent.transform.SetParent(ServerList.transform, false);
                Sent2.transform.SetParent(ServerList.transform, false);

                RectTransform RctBtn = Sent.GetComponent<RectTransform>();

                string Use = Server;
                string[] Splits = Server.Split('@');

                if (Splits.Length > 1)
                {
                    Use = Splits[1];
                    string[] Spl2 = Splits[0].Split(':');
                    Use = Spl2[0] + "@" + Splits[1];
                }

                Sent.transform.GetChild(0).gameObject.GetComponent<Text>().text = Use;

                UIServerButton Srb = Sent.GetComponent<UIServerButton>();
                // The button still stores the full entry, credentials included, since that string
                // is what Connect receives.
                Srb.ServerURL = Server;

                Sent.SetActive(true);

                RctBtn = Sent2.GetComponent<RectTransform>();
                Srb = Sent2.GetComponent<UIServerButton>();
                Srb.ServerURL = Server;

                Sent2.SetActive(true);

                // The first pair stays at the template's position, and pair n (counting from 0)
                // moves down n*46, e.g. the third pair by 92.
                if (Dist != 0)
                {
                    Sent.transform.localPosition = new Vector3(0, -(Dist * 46), 0) + Sent.transform.localPosition;
                    Sent2.transform.localPosition = new Vector3(0, -(Dist * 46), 0) + Sent2.transform.localPosition;
                }

                Dist++;
            }
        }
    
        // From the fifth row on, the content height grows by 46 per extra row, e.g. 6 entries give
        // 92, and the view is then scrolled to the top.
        if(Dist > 4)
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
        Debug.Log("Restoring!");
        RefreshList();
        base.UIRestore();
    }

    /// <summary>
    /// CancelUI also drops any override still pointing at another panel.
    /// </summary>
    public void CloseBrowser()
    {
        CloseUI();
        CancelUI();
    }

    /// <summary>
    /// Reloads the stored list, copies every other entry into an array one shorter, and saves the
    /// result so the keys run without gaps from AddressList0.
    /// </summary>
    public void RemoveServer(string SName)
    {
        string Count = PlayerPrefs.GetString("ServerNameCount", "0");
        int Ct = int.Parse(Count);
        if (Ct == 0) RecentAddresses = null;
        else RecentAddresses = new string[Ct];

        for (int i = 0; i < Ct; i++)
        {
            RecentAddresses[i] = PlayerPrefs.GetString("AddressList" + i, "");
        }

        var ct = RecentAddresses.Length - 1;
        string[] arry = new string[ct];
        int currIndex = 0;

        for(int i = 0;i < RecentAddresses.Length; i++)
        {
            if (RecentAddresses[i] == SName)
            {
                // i is the entry's position in the stored list before compaction.
                DataCore.GetCore().GetComponent<ARDIServer>().RemoveServer(i); // ARDIServer keeps its own list
                continue;
            }
            arry[currIndex] = RecentAddresses[i];
            currIndex++;
        }

        RecentAddresses = arry;

        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());

        for (int i = 0; i < RecentAddresses.Length; i++) {
            PlayerPrefs.SetString("AddressList" + (i), RecentAddresses[i]);
        }

        // Saves to disk so the removal survives a restart.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Records the override first, so UIUpdate restores this panel once the add-server panel
    /// closes; then opens that panel and resets its title.
    /// </summary>
    public void AddServer()
    {
        UITransition T2 = AddServerUI.GetComponent<UITransition>();
        OverrideUI(T2);

        T2.OpenUI();
        ServerCreator Sr = AddServerUI.GetComponent<ServerCreator>();
        Sr.Init();
    }
}
