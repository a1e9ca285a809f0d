/*
 * Opens URL in the system browser, first passing it through the server component's Sign when
 * UseSSO is set.
 */
using UnityEngine;

public class URLButton : MonoBehaviour {

    public string URL;
    public bool UseSSO = false;

    public void OpenURL()
    {
        string Where = URL;

        if(UseSSO)
        {
            ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();
            Where = Srv.Sign(Where);
        }

        Application.OpenURL(Where);
    }
}
