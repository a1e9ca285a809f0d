/*
 * Finds an ARDI server, checks it over HTTP and keeps the connection details that other components
 * read. Start reconnects to the most recent saved address, falls back to a configured URL, or
 * starts a background UDP discovery thread. ConnectNamedServer parses a user:pass@host:port/s/site
 * string into fields, and the ConnectToServer coroutine then reads those fields. ConnectToServer
 * queries /api/connect, reads the service ports, settings and sub-sites, and posts credentials to
 * /api/auth when a username is set. On success it saves the address to a recent list in
 * PlayerPrefs and starts GetConfigDetails, which loads the server configuration into a
 * PropertyDisplay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using System.Xml;

public class ARDIServer : MonoBehaviour 
{
    /// <summary>
    /// One entry from the server's sites list: the entry's url attribute and its text.
    /// </summary>
    public class Subsite
    {
        public string       URL;
        public string       Name;

        public Subsite( string U, string N )
        {
            URL = U;
            Name = N;
        }
    }


       /// <summary>
       /// Optional; when set, its Connected, WantSubscription and Subscribed bools follow the
       /// connection state.
       /// </summary>
       public Animator          ButtonAnimator;

    [HideInInspector]
    public int              WebPortNumber = 80;

    /// <summary>
    /// Host part of the address. After a successful ConnectToServer it also holds ":port" and any
    /// path, for example "server:8080/s/plant".
    /// </summary>
    public string           WebServerURL = string.Empty;

    public string           Username;
    public string           Password;

    [HideInInspector]
    public string           ServerName;

    [HideInInspector]
    public string           CollabHost = string.Empty;

    [HideInInspector]
    public int              CollabPort = 8895;

    [HideInInspector]
    public string           MumbleHost = string.Empty;

    [HideInInspector]
    public int              MumblePort = 6632;


    [HideInInspector]
    public string           SubscriptionHost = string.Empty;

    [HideInInspector]
    public int              SubscriptionPortNumber = 8079;


    /// <summary>
    /// Runs ClientThread for discovery and is only created when Start finds no saved or configured
    /// address.
    /// </summary>
    Thread                  MonitorThread;
    /// <summary>
    /// Written by the discovery thread and read in Update on the main thread, hence volatile; it
    /// hands the found address to Connect, because coroutines can only be started from the main
    /// thread.
    /// </summary>
    volatile bool           Discovered;

    /// <summary>
    /// Address the discovery ping is broadcast to.
    /// </summary>
    public string           DiscoveryAddress = "255.255.255.255";

    /// <summary>
    /// Progress of the connection as ConnectToServer and ClientThread set it.
    /// </summary>
    public enum ConnectionStatus
    {
        disconnected,
        searching,
        connecting,
        selecting,
        authenticating,     
        failed,
        authrequired,
        badversion,
        connected,
    }

    ConnectionStatus        m_ConStatus;
    public ConnectionStatus Connection
    {
        get { return m_ConStatus; }
    }

    /// <summary>
    /// When true, Start never starts discovery, so with nothing saved and no URL the component
    /// stays idle.
    /// </summary>
    public bool             Passive;


    bool                    m_Connected;
    public bool             Connected
    {
        get { return m_Connected; }
    }

    bool                    m_Authenticated;
    public bool             LoggedIn
    {
        get { return m_Authenticated; }
    }

    /// <summary>
    /// Cleared and refilled by every ConnectToServer call from the version element and each setting
    /// element of the /api/connect reply.
    /// </summary>
    [HideInInspector]
    public Dictionary<string, string> Settings = new Dictionary<string, string>();

    /// <summary>
    /// Returns def when the last connect reply had no entry of that name.
    /// </summary>
    public string GetSetting( string name, string def = null)
    {
        if (Settings.ContainsKey(name))
        {
            return Settings[name];
        }

        return def;
    }

    string      m_AuthCode  = string.Empty;
    public string AuthCode
    {
        get { return m_AuthCode; }
    }

    /// <summary>
    /// With port 80 or a URL that already holds a colon, the URL is returned unchanged. Example:
    /// "host" with port 8080 gives "host:8080"; "host:9000" stays "host:9000" whatever the port.
    /// </summary>
    public string WebURL
    {
        get
        {
            if (WebPortNumber == 80)
            {
                return WebServerURL;
            }

            int x = WebServerURL.IndexOf(":");
            if (x == -1)
            {
                return WebServerURL + ":" + WebPortNumber.ToString();
            }

            return WebServerURL;
        }
    }

    /// <summary>
    /// Same result as WebURL written as one condition: the port is appended only when it is not 80
    /// and the URL has no colon.
    /// </summary>
    public string HostName
    {
        get
        {
            if ( ( WebPortNumber == 80 ) || ( WebServerURL.IndexOf(":") != -1 ) )
            {
                return WebServerURL;
            }

            return WebServerURL + ":" + WebPortNumber.ToString();
        }
    }

    /// <summary>
    /// Falls back to WebServerURL until ConnectToServer has filled SubscriptionHost.
    /// </summary>
    public string SubscriptionHostName
    {
        get
        {
            if (SubscriptionHost == string.Empty)
            {
                return WebServerURL;
            }

            return SubscriptionHost;
        }
    }

    private string          TmpServerName = "demo-server.example";

    public bool             ConnectionRequired = true;

    public int EnvironmentAsset
    {
        get
        {
            return 5;
        }
    }

    [HideInInspector]
    public List<Subsite>    SubSites;

    float                   MessageTimer = -1.0f;
    string                  Message = string.Empty;

    string                  TmpUsername = string.Empty;
    string                  TmpPassword = string.Empty;

    bool                    ShowUI;

    public Texture2D            StatusBackground;
    public Texture2D            StatusForeground;
    public Texture2D            StatusWaiting;
    public Texture2D            StatusUpdates;

    float                   UpdateRot;
    float                   WaitingRot;

    DynamicServerSource     DSS;

    /// <summary>
    /// Start reads the recent list stored by AddToServerList under ServerNameCount and
    /// AddressList0..n; entry 0 is the most recently used address.
    /// </summary>
    void Start() 
    {
        string      Cnt = PlayerPrefs.GetString("ServerNameCount", "0");
        int         Count = int.Parse(Cnt);

        if ( Count == 0 )
        {
            // Stays null until AddToServerList creates the first entry, which is why later code
            // checks for null.
            RecentAddresses = null;
        }
        else
        {
            RecentAddresses = new string[Count];
        }

        for( int i=0; i<Count; i++ )
        {
            RecentAddresses[i] = PlayerPrefs.GetString("AddressList" + i, string.Empty );
        }

        string      RealServerName = null;
        if ( RecentAddresses != null )
        {
            RealServerName = RecentAddresses[0];
        }

        string      RealSiteName = PlayerPrefs.GetString("SiteName");

        if ((RealServerName != null) && (RealServerName != string.Empty))
        {
            // Connect to last server we successfully connected to
            if ((RealSiteName != null) && (RealSiteName != string.Empty) && (RealServerName.IndexOf("/s/") == -1))
            {
                // Example: saved address "server:8080" and saved site "plant" give
                // "server:8080/s/plant", which ConnectNamedServer then splits again.
                RealServerName = RealServerName + "/s/" + RealSiteName;
            }

            Debug.LogWarning("Connecting to ARDI Server: " + RealServerName);
            // Quiet makes the next AddToServerList skip once, so a reconnect to the saved address
            // does not rewrite the list.
            Quiet = true;
            ConnectNamedServer(RealServerName, RealSiteName);
            // An empty server string makes Connect reuse the fields ConnectNamedServer has just
            // set.
            Connect(string.Empty, true);
            return;
        }

        Debug.Log("Hmmm...no stored preferences. We've got to try something simpler!");
        if (WebServerURL != string.Empty)
        {
            // Old-style configuration
            Debug.Log("Got a URL here that I might be able to play with...");
            Quiet = true;
            ConnectNamedServer(WebServerURL, string.Empty);
            Connect(string.Empty, true);
            return;
        }

        // Last resort: discovery runs on its own thread so the blocking UDP receive does not stall
        // frames.
        if ( !Passive )
        {
            m_ConStatus = ConnectionStatus.searching;
            MonitorThread = new Thread(new ThreadStart(ClientThread));
            MonitorThread.Start();
        }
    }

    /// <summary>
    /// Resets the web address and ports to defaults and asks for the UI; credentials, settings and
    /// the other hosts keep their values.
    /// </summary>
    public void Close()
    {
        WebPortNumber       = 80;
        WebServerURL        = string.Empty;

        SubscriptionPortNumber = 8079;

        ShowUI = true;
    }

    /// <summary>
    /// Checks a user:pass@address string against /api/connect without changing the connection
    /// fields, apart from clearing Settings. It returns an empty string when the server answered
    /// and any needed credentials are present, otherwise one of three messages.
    /// </summary>
    public string ValidateConnectInfo( string URL )
    {
        string[] Components = URL.Split('@');

        string Address = URL;
        string User = string.Empty;
        string Pass = string.Empty;
        string VER = string.Empty;

        if (Components.Length > 1)
        {
            Address = Components[1];
            string[] A = Components[0].Split(':');

            User = A[0];
            if (A.Length > 1)
            {
                Pass = A[1];
            }
        }

        // Polls isDone in an empty loop, so the caller waits on the calling thread until the
        // request ends.
        WWW www = new WWW("http://" + Address + "/api/connect");
        while (!www.isDone)
        {
        }

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError("Connection Failed - " + www.error);
            return "Connection Failed";
        }

        bool AuthRequired = false;

        try
        {
            Settings.Clear();

            XmlDocument Doc = new XmlDocument();
            Doc.XmlResolver = null;
            Doc.LoadXml(www.text);

            string FriendlyName = string.Empty;
            XmlNodeList nm = Doc.GetElementsByTagName("name");

            if (nm.Count > 0)
            {
                FriendlyName = nm[0].InnerText;
            }

            nm = Doc.GetElementsByTagName("auth");
            if ((nm.Count > 0) && (nm[0].InnerText != "no"))
            {
                AuthRequired = true;
            }

            VER = "0.9.5"; // lowest version
            nm = Doc.GetElementsByTagName("version");
            if (nm.Count > 0)
            {
                VER = nm[0].InnerText; // version specified
            }

            // Only presence is checked here; the credentials are not sent to /api/auth.
            if (AuthRequired)
            {
                if ((User == string.Empty) || (Pass == string.Empty))
                {
                    return "Authentication Required";
                }
            }
        }
        catch (Exception )
        {
            return "Unexpected Response";
        }

        return string.Empty;
    }
    /// <summary>
    /// Runs on MonitorThread. A found server with a non-zero web port sets the address and raises
    /// Discovered for Update to act on; any other outcome ends with the status disconnected.
    /// </summary>
    void ClientThread()
    {
        if ( WebServerURL == string.Empty )
        {
            ARDI.AutoDiscoveryClient discoverer = new ARDI.AutoDiscoveryClient();
            discoverer.ServerName = "ARDI";
            discoverer.BroadcastAddress = DiscoveryAddress;
            ARDI.AutoDiscoveryClient.ServerDetails det = discoverer.GetRunningServer();

            if ( det != null )
            {
                try
                { 
                    WebPortNumber = det.WebServerPort;

                    if ( WebPortNumber != 0 )
                    {
                        WebServerURL = det.Endpoint.Address.ToString();
                        ShowMessage("Connecting To " + WebServerURL);
                        Discovered = true;
                        return;
                    }
                }
                catch
                {
                }
            }
        }
        // Reached when discovery returns nothing, reports web port 0, or throws.
        m_ConStatus = ConnectionStatus.disconnected;
    }

    void Update()
    {
        if ( Discovered )
        {
            Discovered = false;
            Connect(WebServerURL + ":" + WebPortNumber);
        }
    }
    void ShowMessage( string Msg )
    {

    }

    /// <summary>
    /// Most recent first, at most ten entries once AddToServerList trims it, and mirrored in
    /// PlayerPrefs.
    /// </summary>
    string[]                RecentAddresses;
    bool                    AddServerMode;
    /// <summary>
    /// The exact string given to ConnectNamedServer, including any credentials and site path; this
    /// is what AddToServerList saves.
    /// </summary>
    string                  CompleteURL;
    
    /// <summary>
    /// Expects a non-null list and 0 &lt;= x &lt; Length; the remaining entries keep their order.
    /// </summary>
    public void RemoveServer( int x )
    {
        string[]        NewList = new string[RecentAddresses.Length - 1];
        int             n = 0;

        for( int i=0; i<RecentAddresses.Length; i++ )
        {
            if ( i == x )
            {
                continue;
            }

            NewList[n] = RecentAddresses[i];
            n++;
        }

        RecentAddresses = NewList;

        Debug.Log("Removed Server - There Are Now " + RecentAddresses.Length);
        // Keys beyond the new count stay in PlayerPrefs, but Start reads only up to
        // ServerNameCount, so they are ignored.
        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString());

        for( int i=0; i<RecentAddresses.Length; i++ )
        {
            PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
        }

        PlayerPrefs.Save();
    }

    /// <summary>
    /// Splits S into credentials, host, port and path, and saves the site name. Example:
    /// "bob:pw@server:8080/s/plant" gives site "plant", Username "bob", Password "pw", port 8080
    /// and WebServerURL "server/s/plant". It only sets fields; ConnectToServer must run afterwards
    /// to use them.
    /// </summary>
    private void ConnectNamedServer( string S, string St="" )
    {
        CompleteURL = S;

        m_Connected = false;

        if ( ButtonAnimator != null )
        {
            ButtonAnimator.SetBool("Connected", false);
            ButtonAnimator.SetBool("WantSubscription", false);
            ButtonAnimator.SetBool("Subscribed", false);
        }

        FullServerName = S;

        // First, scan for Site Selection
        int     sitdex = S.IndexOf("/s/");
        // The site is taken from the whole string, so everything after "/s/" becomes the site
        // name.
        if (sitdex != -1)
        {
            string Site = S.Substring(sitdex+3);

            PlayerPrefs.SetString("SiteName", Site);
            PlayerPrefs.Save();

            St = Site;
        }

        // St is saved even when empty, which clears a previously stored site.
        DefaultSiteName = St;
        PlayerPrefs.SetString("SiteName", St);
        PlayerPrefs.Save();

        // Check For User:Pass Components
        Username = string.Empty;
        Password = string.Empty;
        // The last '@' splits the string and the first ':' of the left part separates user from
        // password, so a password may contain ':'. Without a ':' both stay empty.
        int Dex = S.LastIndexOf('@');
        if ( Dex > -1 )
        {
            string G = S.Substring(0, Dex);      // Pass:User
            S = S.Substring(Dex+1);             // Server:Port

            Dex = G.IndexOf(":");
            if ( Dex != -1 )
            {
                Password = G.Substring(Dex+1);
                Username = G.Substring(0, Dex);
            }
        }

        // Now check Server:Port
        string[] comp = S.Split(new char[] { ':' });

        // No colon means port 80, and any path such as "/s/plant" stays in WebServerURL.
        if (comp.Length == 1)
        {
            WebServerURL = comp [0];
            WebPortNumber = 80;
            ShowMessage("Connecting To " + WebServerURL);
            Debug.Log("Connecting To: " + WebServerURL);

            ShowUI = false;
        }
        else
        {
            WebServerURL = comp [0];

            string Suffix = string.Empty;
            
            // The path is cut off before parsing: "8080/s/plant" gives port text "8080" and Suffix
            // "/s/plant".
            int Dex2 = comp [1].IndexOf('/');
            if ( Dex2 != -1 )
            {
                Suffix = comp [1].Substring(Dex2);
                comp[1] = comp[1].Substring(0,Dex2);
            }

            try
            {
                WebPortNumber = int.Parse(comp [1]);
            }
            catch
            {
                // A port that does not parse falls back to 80 instead of stopping the connect.
                WebPortNumber = 80;
            }

            ShowMessage ("Connecting To " + WebServerURL + ":" + WebPortNumber + Suffix);
            Debug.Log("Connecting To: " + WebServerURL + ":" + WebPortNumber + Suffix);
            ShowUI = false;

            // The path is put back so ConnectToServer can rebuild host:port/path.
            WebServerURL += Suffix;
        }
    }

    bool                    ShowAddServerPage = false;

    /// <summary>
    /// Always quiet, so a site connection is not added to the recent list. An empty Server
    /// reconnects with the current fields.
    /// </summary>
    public void ConnectSite(string Server = "")
    {
        Quiet = true;

        if (Server != string.Empty)
        {
            // First, scan for Site Selection
            int sitdex = Server.IndexOf("/s/");
            if (sitdex != -1)
            {
                string Site = Server.Substring(sitdex + 3);

                PlayerPrefs.SetString("SiteName", Site);
                PlayerPrefs.Save();
            }

            ConnectNamedServer(Server);
        }

        StartCoroutine(ConnectToServer());
    }

    /// <summary>
    /// Moves S to the front of the recent list, adding it if new and dropping the oldest past ten
    /// entries. When Quiet is set it only clears the flag.
    /// </summary>
    void AddToServerList( string S )
    {
        if (Quiet)
        {
            Quiet = false;
            return;
        }

        bool        Listed = false;

        // Do we already have this in the list?

        if ( RecentAddresses != null )
        {
            foreach( string s in RecentAddresses )
            {
                if ( S == s )
                {
                    Listed = true;
                }
            }
        }

        if ( !Listed )
        {
            if ( RecentAddresses == null )
            {
                RecentAddresses = new string[1];
                RecentAddresses[0] = S;
            }
            else if ( RecentAddresses.Length >= 10 )
            {
                // At ten entries the last one is overwritten by the shift, so the length stays
                // fixed.
                for( int i=9; i>0; i-- )
                {
                    RecentAddresses[i] = RecentAddresses[i-1];
                }
                RecentAddresses[0] = S;
            }
            else
            {
                // Example: [a, b] plus c gives [c, a, b].
                string[]        New = new string[RecentAddresses.Length + 1];

                for( int i=0; i<RecentAddresses.Length; i++ )
                {
                    New[i+1] = RecentAddresses[i];
                }

                New[0] = S;
                RecentAddresses = New;
            }
        }
        else if ( RecentAddresses[0] != S )
        {
            // Already listed but not first: it moves to the front, e.g. [a, b, c] with b gives [b,
            // a, c].
            int         q = 1;
            string[]    Reordered = new string[RecentAddresses.Length];

            for( int i=0; i<RecentAddresses.Length; i++ )
            {
                if ( RecentAddresses[i] == S )
                {
                    continue;
                }

                Reordered[q] = RecentAddresses[i];
                q++;
            }

            Reordered[0] = S;
            RecentAddresses = Reordered;
        }

        Debug.Log("Saving Server Address to List: " + S);
        // The list is written out in full so the stored order matches the array.
        PlayerPrefs.SetString("ServerNameCount", RecentAddresses.Length.ToString() );

        for( int i=0; i<RecentAddresses.Length; i++ )
        {
            PlayerPrefs.SetString("AddressList" + i, RecentAddresses[i]);
        }
    }

    string      FullServerName = string.Empty;
    string      DefaultSiteName = string.Empty;
    /// <summary>
    /// Set by Connect or ConnectSite and consumed by the next AddToServerList.
    /// </summary>
    bool        Quiet;

    /// <summary>
    /// Rebuilds host:port/path from WebServerURL and WebPortNumber and verifies the server with
    /// /api/connect. It stores the reply's services, settings and sites, then decides between site
    /// selection, an open connection and authentication. Each exit leaves m_ConStatus as failed,
    /// selecting, authrequired or connected.
    /// </summary>
    IEnumerator ConnectToServer()
    {
        m_ConStatus = ConnectionStatus.connecting;

        string ServerName   = WebServerURL;
        int    Port         = WebPortNumber;

        Debug.Log("Raw Server Name : " + ServerName);

        // Once connected, the URL holds its port
        int pc = ServerName.IndexOf(':');
        // Example: "server:8080/s/plant" gives Port 8080 and ServerName "server/s/plant", so the
        // port is not doubled below.
        if ( pc > -1 )
        {
            int pe = ( ServerName.IndexOf('/') == -1 ) ? ServerName.Length : ServerName.IndexOf('/');
            Port = int.Parse(ServerName.Substring(pc+1, pe-pc-1));
            ServerName = ServerName.Remove(pc, pe-pc);
        }

        string HostName = ServerName;
        int ps = ServerName.IndexOf('/');
        // Example: "server/s/plant" with port 8080 gives "server:8080/s/plant" and HostName
        // "server"; a trailing '/' on the path is dropped.
        if ( ps > -1 )
        {
            Debug.Log("Removing Components...");
            string Host = ServerName.Substring(0,ps);
            string URL = ServerName.Substring(ps);

            if ( URL[URL.Length-1] == '/' )
            {
                URL = URL.Substring(0, URL.Length-1);
            }

            ServerName = Host + ":" + Port + URL;
            HostName = Host;
            Debug.Log("Final Result: " + ServerName);
        }
        else
        {
            ServerName = ServerName + ":" + Port.ToString();
        }

        Debug.Log("Confirming Settings With http://" + ServerName + "/api/connect");

        WWW www = new WWW("http://" + ServerName + "/api/connect");
        // Yielding lets the request run across frames; the coroutine resumes when it completes.
        yield return www;

        if (!string.IsNullOrEmpty (www.error))
        {
            Debug.LogError("Connection Failed - " + www.error );
            m_ConStatus = ConnectionStatus.failed;

            if (ButtonAnimator != null)
            {
                ButtonAnimator.SetBool("Connected", false);
            }
        }
        else
        {
            bool        Failed          = false;
            bool        AuthRequired    = false;

            // Successfully contacted Server Address Specified.
            try
            {
                Settings.Clear();

                // Parse XML Here To Confirm Correct Server...
                XmlDocument Doc = new XmlDocument();
                Doc.XmlResolver = null;
                Doc.LoadXml(www.text);

                string      FriendlyName = string.Empty;
                XmlNodeList nm = Doc.GetElementsByTagName("name");

                if (nm.Count > 0)
                {
                    FriendlyName = nm[0].InnerText;
                }

                Settings.Clear();
                nm = Doc.GetElementsByTagName("auth");
                if ((nm.Count > 0) && (nm[0].InnerText != "no"))
                {
                    AuthRequired = true;
                }

                nm = Doc.GetElementsByTagName("version");
                if (nm.Count > 0)
                {
                    Settings.Add("version", nm[0].InnerText);
                }

                nm = Doc.GetElementsByTagName("sites");
                if (nm.Count > 0)
                {
                    SubSites = new List<Subsite>();

                    foreach (XmlNode N in nm[0])
                    {
                        // Any site element without a url attribute throws, and the catch below
                        // marks the connection failed.
                        SubSites.Add(new Subsite(N.Attributes["url"].Value, N.InnerText));
                    }
                    Debug.Log("Site List Loaded");
                }
                
                // Grab *new* version of this info...
                XmlNodeList nl = Doc.GetElementsByTagName("service");

                // From here WebServerURL holds the port, which is why later calls parse it back
                // out first.
                WebServerURL    = ServerName;
                WebPortNumber   = Port;

                // Each service element must have name and port attributes, or the connect fails
                // through the catch. Only data falls back to HostName; mumble and collab keep
                // their previous host when none is given.
                foreach (XmlNode N in nl)
                {
                    if ( N.Attributes["name"].Value == "web" )
                    {
                        WebPortNumber = int.Parse(N.Attributes["port"].Value);
                    }

                    if ( N.Attributes["name"].Value == "data" )
                    {
                        SubscriptionPortNumber = int.Parse(N.Attributes["port"].Value);

                        XmlAttribute A = (XmlAttribute)N.Attributes.GetNamedItem("host");
                        if ( A != null )
                        {
                            SubscriptionHost = A.Value;
                        }
                        else
                        {
                            SubscriptionHost = HostName;
                        }
                    }

                    if ( N.Attributes["name"].Value == "mumble" )
                    {
                        MumblePort = int.Parse(N.Attributes["port"].Value);
                        XmlAttribute A = (XmlAttribute)N.Attributes.GetNamedItem("host");
                        if ( A != null )
                        {
                            MumbleHost = A.Value;
                        }
                    }

                    if (N.Attributes["name"].Value == "collab")
                    {
                        CollabPort = int.Parse(N.Attributes["port"].Value);
                        XmlAttribute A = (XmlAttribute)N.Attributes.GetNamedItem("host");

                        if (A != null)
                        {
                            CollabHost = A.Value;
                        }
                    }
                }

                nl = Doc.GetElementsByTagName("setting");

                foreach( XmlNode N in nl )
                {
                    // Add throws on a repeated name, including one named "version", which the
                    // catch turns into a failed connection.
                    Settings.Add( N.Attributes["name"].Value, N.InnerText );
                }

                Debug.Log("Load Complete!");

                try
                {
                    ShowMessage("Connected To " + WebServerURL);
                }
                catch {

                }
            }
            catch ( Exception e )
            {
                Debug.Log("Connection Failed Due To Exception - " + e.Message);
                m_ConStatus = ConnectionStatus.failed;
                Failed = true;
            }

            if (!Failed)
            {
                Debug.Log("ARDI Server '" + ServerName + "' Verified");

                // Only a verified server reaches the recent list, and a quiet connect leaves it
                // untouched.
                TmpServerName = WebServerURL;
                AddToServerList(CompleteURL);

                // Do we need to list sub-sites?
                bool    SiteNeeded = false;
                // A list of several sites without a "/s/" path in the address means a site must be
                // picked first, so authentication is skipped.
                if (( SubSites != null ) && ( SubSites.Count > 1 ) && (WebServerURL.IndexOf("/s/") == -1 ) )
                {
                    SiteNeeded = true;
                }

                PlayerPrefs.SetString("ServerName", FullServerName);

                if (!SiteNeeded)
                {
                    m_ConStatus = ConnectionStatus.connected;

                    try
                    {
                        if (SubscriptionHost == string.Empty)
                        {
                            SubscriptionHost = WebServerURL;
                            Debug.Log("Initial Host Name: " + WebServerURL);

                            int ps1 = SubscriptionHost.IndexOf(':');
                            int ps2 = SubscriptionHost.IndexOf('/');

                            // The host ends at the first ':' or '/', whichever comes first.
                            // Example: "server:8080/s/plant" gives "server".
                            if ( (ps1 == -1) || ( ( ps2 != -1 ) && ( ps2 < ps1 ) ) )
                            {
                                ps1 = ps2;
                            }

                            if ( ps1 >= 0 )
                            {
                                SubscriptionHost = SubscriptionHost.Substring(0, ps1);
                            }

                            Debug.Log("Simplified Subscription Host Name: " + SubscriptionHost);
                        }
                        else
                        {
                            Debug.Log("Subscription Host Name: " + SubscriptionHost);
                        }
                    }
                    catch
                    {
                        Debug.LogError("WTF?");
                    }

                    // OK - now try to authenticate

                    if (!AuthRequired)
                    {
                        // An open server counts as connected before any login, so credentials
                        // below only add an auth code.
                        Debug.Log("Authorisation Not Required - Connection Successful!");
                        m_Connected = true;
                        if (ButtonAnimator != null)
                        {
                            ButtonAnimator.SetBool("Connected", true);
                        }

                        ConnectedToARDI();
                    }

                    // With credentials on an open server a successful login calls ConnectedToARDI
                    // again, so the configuration is fetched twice.
                    if (Username != string.Empty)
                    {
                        Debug.Log("Authenticating With Credentials " + Username + " @ http://" + ServerName + "/api/auth");

                        WWWForm Frm = new WWWForm();
                        Frm.AddField("username", Username);
                        Frm.AddField("password", Password);
                        www = new WWW("http://" + ServerName + "/api/auth", Frm);
                        yield return www;

                        // A failed request keeps an open server connected but leaves an
                        // auth-required server in authrequired.
                        if (!string.IsNullOrEmpty(www.error))
                        {
                            if (!AuthRequired)
                            {
                                m_Connected = true;
                                if (ButtonAnimator != null)
                                {
                                    ButtonAnimator.SetBool("Connected", true);
                                }
                            }
                            else
                            {
                                m_ConStatus = ConnectionStatus.authrequired;
                            }

                            m_Authenticated = false;
                        }
                        else
                        {
                            Debug.Log("Authentication Response Received");

                            XmlDocument Doc = new XmlDocument();
                            Doc.XmlResolver = null;
                            Doc.LoadXml(www.text);

                            XmlNodeList Lst = Doc.GetElementsByTagName("error");
                            if ( Lst.Count > 0 )
                            {
                                Debug.LogError("Authentication Failed");
                                if (!AuthRequired)
                                {
                                    m_Connected = true;
                                    if (ButtonAnimator != null)
                                    {
                                        ButtonAnimator.SetBool("Connected", true);
                                    }
                                }
                                else
                                {
                                    m_ConStatus = ConnectionStatus.authrequired;
                                }
                                m_Authenticated = false;
                            }
                            else
                            {
                                // Only an authcode element completes the login; a reply with
                                // neither element leaves the state as set above.
                                Lst = Doc.GetElementsByTagName("authcode");
                                if ( Lst.Count > 0 )
                                {
                                    m_Connected = true;
                                    if (ButtonAnimator != null)
                                    {
                                        ButtonAnimator.SetBool("Connected", true);
                                    }
                                    m_Authenticated = true;
                                    m_AuthCode = Lst[0].InnerText;

                                    ConnectedToARDI();
                                }
                            }
                        }
                    }
                    else if (AuthRequired)
                    {
                        m_ConStatus = ConnectionStatus.authrequired;
                    }
                }
                else
                {
                    // The animator shows Connected while m_Connected stays false.
                    m_ConStatus = ConnectionStatus.selecting;
                    Debug.Log("User needs to select a site before continuing...");

                    if (ButtonAnimator != null)
                    {
                        ButtonAnimator.SetBool("Connected", true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Entry point for loading configuration after a connection or login.
    /// </summary>
    void ConnectedToARDI()
    {
        StartCoroutine(GetConfigDetails());
    }

    /// <summary>
    /// Fetches /api/getconfiguration and gives its root's child nodes to the PropertyDisplay on the
    /// DataCore object, creating the component or clearing the existing one so old entries do not
    /// mix in.
    /// </summary>
    IEnumerator GetConfigDetails()
    {
        Debug.Log("Request Configuration From http://" + ServerName + "/api/getconfiguration");

        WWW www = new WWW("http://" + WebServerURL + "/api/getconfiguration");
        yield return www;

        XmlDocument     Doc = new XmlDocument();
        Doc.XmlResolver = null;
        Doc.LoadXml(www.text);

        PropertyDisplay PD = DataCore.GetCore().GetComponent<PropertyDisplay>();
        if (PD == null)
        {
            PD = DataCore.GetCore().gameObject.AddComponent<PropertyDisplay>();
        }
        else
        {
            PD.Clear();
        }

        PD.LoadFromXML(Doc.DocumentElement.ChildNodes);
    }

    /// <summary>
    /// Appends the auth code as apicode. Example: "h/api/x" becomes "h/api/x?apicode=CODE", and
    /// "h/api/x?a=1" becomes "h/api/x?a=1&amp;apicode=CODE". Without a code the URL is returned as
    /// is.
    /// </summary>
    public string Sign( string URL )
    {
        // If this is an ARDI Server, we have to authenticate...

        if ((m_AuthCode != null) && (m_AuthCode != string.Empty))
        {
            var x = URL.IndexOf('?');

            if (x == -1)
            {
                URL = URL + "?apicode=" + m_AuthCode;
            }
            else
            {
                URL = URL + "&apicode=" + m_AuthCode;
            }
        }

        return URL;
    }

    /// <summary>
    /// Qt sets whether the next list update is skipped. A non-empty Server is parsed first so the
    /// coroutine sees the new fields.
    /// </summary>
    public void Connect( string Server="", bool Qt=false )
    {
        Quiet = Qt;

        if ( Server != string.Empty )
        {
            ConnectNamedServer(Server);
        }

        StartCoroutine(ConnectToServer());
    }

    /// <summary>
    /// Stops the discovery thread if it was started.
    /// </summary>
    void OnDestroy()
    {
        if (MonitorThread != null)
        {
            MonitorThread.Abort();
        }
    }
}
