/*
 * Add-server form that builds a connection string, has the server component check it, and shows
 * the outcome. Connect builds "user:password@url", or just the url when the username is empty, and
 * first resets the three field backgrounds to white. On success it connects and closes both this
 * form and the browser. On failure it tints the fields that match the error and shows the error in
 * the title bar.
 */
using UnityEngine;
using UnityEngine.UI;

public class ServerCreator : UITransition {

    public Text URL;
    public Text Username;
    public InputField Password;
    public Text TitleBar;

    public ServerBrowser Selector;
    /// <summary>
    /// Clears any error look left in the title; ServerBrowser.AddServer calls it when opening the
    /// form.
    /// </summary>
    public void Init()
    {
        TitleBar.color = new Color(0, 0, 0, 0.9f);
        TitleBar.text = "Add An ARDI Server";
    }

    public void CloseCreator()
    {
        CloseUI();
    }

    public void Connect()
    {
        ARDIServer Srv = DataCore.GetCore().GetComponent<ARDIServer>();

        string U = URL.text;
        if (Username.text != string.Empty) U = Username.text + ":" + Password.text + "@" + U;
        Debug.Log("Validating " + URL.text);

        Image I = URL.transform.parent.gameObject.GetComponent<Image>();
        I.color = new Color(1, 1, 1, 1);

        Image I2 = Username.transform.parent.gameObject.GetComponent<Image>();
        I2.color = new Color(1, 1, 1, 1);

        InputField IF = Password.GetComponent<InputField>();
        IF.GetComponent<Image>().color = new Color(1, 1, 1, 1);

        string Err = Srv.ValidateConnectInfo(U);
        // An empty string from ValidateConnectInfo means the details passed.
        if (Err == string.Empty)
        {
            Srv.Connect(U, false);
            CloseUI();
            Selector.CloseBrowser();
        }
        else
        {
            Debug.LogError("Error When Validating Connection: " + Err);
            // Connection errors mark the URL field and authentication errors mark the user and
            // password fields; any other message only changes the title bar.
            if(Err == "Connection Failed" || Err == "Unexpected Response")
                I.color = new Color(1f, 0.6f, 0.6f, 1);

            if (Err == "Authentication Required")
            {
                I2.color = new Color(1f, 0.6f, 0.6f, 1);
                IF.GetComponent<Image>().color = I2.color;
            }

            TitleBar.color = new Color(1,0, 0, 0.9f);
            TitleBar.text = Err;
        }
    }
}
