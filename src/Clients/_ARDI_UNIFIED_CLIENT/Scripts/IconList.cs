/*
 * Shows a vertical stack of status icons for one asset: an alert, a second alert, an isolation
 * state and a zero-energy state. Update checks the properties added through AddAlarmProperty every
 * frame, and it calls Refresh only when the alert state changes. Refresh shows or hides each icon
 * and colours it. It points each icon's URLButton at a page under the server's web address for
 * ARDIID. It stacks the shown icons one under another, starting from the alert icon's position.
 * The other flags are set from outside and take effect on the next Refresh.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class IconList : MonoBehaviour {
    
    /// <summary>
    /// When false, Refresh hides the isolation icon. When true, the icon is always shown in one of
    /// three colours.
    /// </summary>
    public bool ShowIsolation = true;
    public bool ShowZeroEnergy = true;
    public GameObject AlertObject;
    public GameObject USAlertObject;
    public GameObject IsolatedObject;
    public GameObject ZeroEnergyObject;
    /// <summary>
    /// Update recomputes this every frame from AlarmProps, so a value set from outside lasts only
    /// until the next frame.
    /// </summary>
    public bool InAlert = false;
    /// <summary>
    /// Update never changes this; it only matters when Refresh next runs.
    /// </summary>
    public bool InUSAlert = false;
    public bool Isolated = false;
    /// <summary>
    /// Only read when Isolated is false, where it turns the isolation icon grey instead of red.
    /// </summary>
    public bool UnknownIsolation = false;
    public bool InZeroEnergy = false;
    public Sprite IsolatedSprite;
    public Sprite NonIsolatedSprite;
    public int ARDIID = 0;
    public AudioSource AudioPlayer;

    /// <summary>
    /// Holds the alert state as of the last change, so the sound and Refresh happen once per
    /// transition, not every frame.
    /// </summary>
    private bool WasInAlert = false;
    /// <summary>
    /// The alert icon's anchored position, which is the top slot of the stack; Vector2.zero means
    /// it has not been captured yet.
    /// </summary>
    private Vector2 BasePos = Vector2.zero;

    private List<SharedProperty> AlarmProps = new List<SharedProperty>();

    void Start()
    {
        RectTransform R = AlertObject.GetComponent<RectTransform>();
        BasePos = R.anchoredPosition;
    }

    /// <summary>
    /// The property is kept by reference and its Value is re-read every frame.
    /// </summary>
    public void AddAlarmProperty(SharedProperty P)
    {
        AlarmProps.Add(P);
    }

    // Update is called once per frame
    public void Update () {
        // The asset is in alert if any property's Value is exactly "1"; with no properties it is
        // never in alert.
        bool _InAlert = false;
        foreach(SharedProperty P in AlarmProps)
        {
            if (P.Value == "1")
            {
                _InAlert = true;
                break;
            }
        }
        InAlert = _InAlert;

        if (InAlert)
        {
            // Only the change into alert plays the sound, so a steady alert does not replay it
            // every frame.
            if (!WasInAlert)
            {
                AudioPlayer.Play();
                WasInAlert = InAlert;
                Refresh();
            }
        }
        else
        {
            if (WasInAlert)
            {
                WasInAlert = false;
                Refresh();
            }
        }
	}

    /// <summary>
    /// Refresh is the main driver for the icon list and looks at the isolation and alert states to determine which icons to show.
    /// </summary>
    public void Refresh()
    {
        // Refresh can run before Start, so it captures the base position itself while it is still
        // unset.
        if (BasePos == Vector2.zero)
        {
            RectTransform R = AlertObject.GetComponent<RectTransform>();
            BasePos = R.anchoredPosition;
        }
        // Each shown icon takes the current slot and moves the slot down 40 units. For example,
        // with BasePos.y = 100, an alert, no second alert and isolation shown, the alert sits at
        // 100, isolation at 60 and zero energy at 20.
        float CurPos = BasePos.y;
        ARDIServer SC = DataCore.GetCore().GetComponent<ARDIServer>();

        if (InAlert)
        {
            URLButton Dash = AlertObject.GetComponent<URLButton>();
            // Both alert icons link to the same active-alerts page for this ARDIID.
            Dash.URL  = "http://" + SC.WebURL + "/activealerts/"+ARDIID;
            AlertObject.SetActive(true);
            AlertObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(BasePos.x, CurPos);
            CurPos -= 40;

        }
        else
        {
            // A hidden icon uses no slot, so the icons below it move up.
            AlertObject.SetActive(false);
        }
        if (InUSAlert)
        {
            URLButton Dash = USAlertObject.GetComponent<URLButton>();
            Dash.URL = "http://" + SC.WebURL + "/activealerts/" + ARDIID;
            USAlertObject.SetActive(true);
            USAlertObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(BasePos.x, CurPos);
            CurPos -= 40;

        }
        else
        {
            USAlertObject.SetActive(false);
        }



        if (ShowIsolation)
        {
            URLButton Dash = IsolatedObject.GetComponent<URLButton>();
            Dash.URL = "http://" + SC.WebURL + "/isostatus/" + ARDIID;
            if (Isolated)
            {
                IsolatedObject.SetActive(true);
                IsolatedObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(BasePos.x, CurPos);
                Image I = IsolatedObject.GetComponent<Image>();
                // Blue marks isolated, and the child image shows the isolated sprite.
                I.color = new Color(0.25f, 0.25f, 1.0f, 0.8f);
                I = IsolatedObject.transform.GetChild(0).gameObject.GetComponent<Image>();
                I.sprite = IsolatedSprite;
                CurPos -= 40;
            }
            else
            {
                IsolatedObject.SetActive(true);
                IsolatedObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(BasePos.x, CurPos);
                Image I = IsolatedObject.GetComponent<Image>();
                // Grey means the isolation state is unknown and red means not isolated; both use
                // the non-isolated sprite.
                if (UnknownIsolation)
                {
                    I.color = new Color(0.33f, 0.33f, 0.33f, 0.8f);
                }
                else
                {
                    I.color = new Color(1.0f, 0.25f, 0.25f, 0.8f);
                }
                I = IsolatedObject.transform.GetChild(0).gameObject.GetComponent<Image>();
                I.sprite = NonIsolatedSprite;
                CurPos -= 40;
            }
        }
        else
        {
            IsolatedObject.SetActive(false);
        }

        // This icon has only two looks, blue in zero energy and red otherwise, and it links to the
        // dashboard page.
        if (ShowZeroEnergy)
        {
            URLButton Dash = ZeroEnergyObject.GetComponent<URLButton>();
            Dash.URL = "http://" + SC.WebURL + "/dashboard/" + ARDIID;
            if (InZeroEnergy)
            {
                ZeroEnergyObject.SetActive(true);
                ZeroEnergyObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(BasePos.x, CurPos);
                Image I = ZeroEnergyObject.GetComponent<Image>();
                I.color = new Color(0.25f, 0.25f, 1.0f, 0.8f);
                CurPos -= 40;
            }
            else
            {
                ZeroEnergyObject.SetActive(true);
                ZeroEnergyObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(BasePos.x, CurPos);
                Image I = ZeroEnergyObject.GetComponent<Image>();
                I.color = new Color(1.0f, 0.25f, 0.25f, 0.8f);
                CurPos -= 40;
            }
        }
        else
        {
            ZeroEnergyObject.SetActive(false);
        }


    }
}
