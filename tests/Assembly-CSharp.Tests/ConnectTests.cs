/*
 * Runs the ARDI server replacement on a temporary copy of its demo data and drives the client
 * scene's ARDIServer, forms and server lists against it. The tests check connection status,
 * status-panel texts, stored recent addresses and the rows the lists build. Serve, NotArdi and
 * ClosedAddress supply, in turn, a working server, a web server that is not ARDI and a port with
 * no listener. Each server and listener goes into Running and each temp file into DataFiles;
 * Dispose stops them and deletes the files after the base teardown. Recent addresses are read back
 * from PlayerPrefs through ServerNameCount and AddressList0..n, newest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ArdiServerReplacement;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Status = ARDIServer.ConnectionStatus;

// Connecting the AR client to the ARDI server replacement through the scene's connection panels.
public class ConnectTests : EngineTest
{
	/// <summary>
	/// Servers and listeners a test started, disposed in Dispose so their ports and accept loops
	/// end with the test.
	/// </summary>
	readonly List<IDisposable> Running = new List<IDisposable>();
	/// <summary>
	/// Temp copies of the data file, deleted only after the servers are disposed.
	/// </summary>
	readonly List<string> DataFiles = new List<string>();
	/// <summary>
	/// Expected field backgrounds: Red marks a field the form rejected, White one it accepted.
	/// </summary>
	static readonly Color Red = new Color(1f, 0.6f, 0.6f, 1f), White = new Color(1f, 1f, 1f, 1f);

	public override void Dispose()
	{
		base.Dispose();
		Running.ForEach(r => r.Dispose());
		DataFiles.ForEach(File.Delete);
	}

	// The replacement on a copy of the demo data file (edited first when asked); no discovery unless a port is given
	ReplacementServer Serve(Func<string, string> edit = null, int discoveryPort = -1)
	{
		// Each server gets its own file, so an edit made for one test cannot reach another.
		string file = Path.GetTempFileName();
		DataFiles.Add(file);
		string data = File.ReadAllText(ReplacementServer.DefaultDataFile);
		File.WriteAllText(file, edit == null ? data : edit(data));
		var server = new ReplacementServer(file, 0, 0, discoveryPort);
		Running.Add(server);
		server.Start();
		return server;
	}

	// The client's scene, started; passive: no discovery at start
	static ClientScene Scene(bool passive = true)
	{
		ClientScene C = new ClientScene();
		C.Server.Passive = passive;
		Frames(1);
		return C;
	}

	// An address on this machine where nothing listens
	static string ClosedAddress()
	{
		// Port 0 lets the system pick a free port, and stopping the listener at once leaves an
		// address where connecting is refused.
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return "127.0.0.1:" + port;
	}

	// A local web server that is not ARDI: every request gets a plain-text page
	string NotArdi()
	{
		var l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		Running.Add(l);
		// The accept loop reads each client's request head up to the blank line or until the
		// socket closes, then sends the fixed page and closes the connection; it runs until the
		// listener is stopped in Dispose.
		Task.Run(async () =>
		{
			// Content-Length 9 matches the nine bytes of the body.
			byte[] page = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/plain\r\nContent-Length: 9\r\nConnection: close\r\n\r\nIt works!");
			while (true)
			{
				using (TcpClient c = await l.AcceptTcpClientAsync())
				{
					NetworkStream s = c.GetStream();
					string head = string.Empty;
					byte[] b = new byte[4096];
					// n starts at 1 so the first read happens; each read's bytes are appended to
					// head, and a zero-byte read from a closed socket ends the loop.
					for (int n = 1; n > 0 && !head.Contains("\r\n\r\n"); head += Encoding.ASCII.GetString(b, 0, n))
						n = await s.ReadAsync(b, 0, b.Length);
					await s.WriteAsync(page, 0, page.Length);
				}
			}
		});
		return "127.0.0.1:" + ((IPEndPoint)l.LocalEndpoint).Port;
	}

	static string[] Stored()
	{
		// The count is stored as a string; with no key it reads as "0" and the result is empty.
		int n = int.Parse(PlayerPrefs.GetString("ServerNameCount", "0"));
		return Enumerable.Range(0, n).Select(i => PlayerPrefs.GetString("AddressList" + i)).ToArray();
	}

	// The rows a browser made from its template, in list order
	static List<T> Rows<T>(GameObject list, GameObject template) where T : Component
	{
		var rows = new List<T>();
		for (int i = 0; i < list.transform.childCount; i++)
			if (list.transform.GetChild(i).gameObject.name == template.name + "(Clone)")
				rows.Add(list.transform.GetChild(i).GetComponent<T>());
		return rows;
	}

	/// <summary>
	/// The first child's Text holds the row's caption.
	/// </summary>
	static string Label(Component row) { return row.transform.GetChild(0).GetComponent<Text>().text; }

	// The colour of a form field (a Text's field is its parent)
	static Color FieldColour(Component field) { return (field is Text ? field.transform.parent : field.transform).GetComponent<Image>().color; }

	[Fact]
	public void ConnectByAddressReadsTheReplyLogsInAndLoadsTheDisplayConfiguration()
	{
		ReplacementServer S = Serve();
		ClientScene C = Scene();
		ARDIServer A = C.Server;
		// Credentials go in front of the address and the site path after it; WebServerURL is
		// expected without the credentials.
		A.Connect("admin:secret@" + S.WebAddress + "/s/north");
		// Waiting for the digital colours shows the display configuration loaded after login.
		RunUntil(() => C.Core.GetComponent<PropertyDisplay>() != null && C.Core.GetComponent<PropertyDisplay>().Digitals.Count > 0);

		Assert.Equal(Status.connected, A.Connection);
		Assert.True(A.Connected && A.LoggedIn && A.ButtonAnimator.GetBool("Connected"));
		Assert.Equal(S.WebAddress + "/s/north", A.WebServerURL);
		Assert.Equal("127.0.0.1", A.SubscriptionHostName);
		Assert.Equal(S.DataPort, A.SubscriptionPortNumber);
		Assert.Equal("1.0", A.GetSetting("version"));
		Assert.Equal("enabled", A.GetSetting("isolation"));
		Assert.Equal(new[] { "Main Site", "North Site" }, A.SubSites.Select(s => s.Name));
		Assert.NotEmpty(A.AuthCode);
		// Sign appends the apicode parameter with the current auth code to a URL that already has
		// a query.
		Assert.Equal("x?asset=1&apicode=" + A.AuthCode, A.Sign("x?asset=1"));
		PropertyDisplay.Digital D = C.Core.GetComponent<PropertyDisplay>().Digitals.Single();
		Assert.Equal(82, D.ID);
		// Digital 82's zero colour is grey, 0x88 in each channel.
		Assert.Equal(new Color(0x88 / 255f, 0x88 / 255f, 0x88 / 255f, 1f), D.Zero);

		// Connecting again to the address it holds logs in anew
		string Code = A.AuthCode;
		A.Connect();
		// The wait ends on a failure as well as on a new auth code; the next assertion tells the
		// two apart.
		RunUntil(() => A.Connection == Status.failed || A.AuthCode != Code);
		Assert.Equal(Status.connected, A.Connection);
		// HostName keeps the address without the credentials.
		Assert.Equal(S.WebAddress + "/s/north", A.HostName);
	}

	[Fact]
	public void ConnectEndsAsTheReplySaysWhenItCannotLogIn()
	{
		ReplacementServer S = Serve();
		ClientScene C = Scene();
		ARDIServer A = C.Server;
		A.Connect(ClosedAddress());
		RunUntil(() => A.Connection == Status.failed);
		A.Connect(NotArdi());
		RunUntil(() => A.Connection == Status.failed);
		Assert.False(A.Connected);
		Assert.False(A.ButtonAnimator.GetBool("Connected"));
		// Failed connections store no address.
		Assert.Empty(Stored());

		A.Connect(S.WebAddress + "/s/main");
		// The main site without credentials stops at authrequired.
		RunUntil(() => A.Connection == Status.authrequired);
		Assert.False(A.Connected);

		TextWriter Before = Console.Error;
		var Errors = new StringWriter();
		Console.SetError(Errors);   // the client logs the refused login as an error
		// The finally restores Console.Error even if the wait throws, so later output is not
		// captured.
		try
		{
			A.Connect("admin:wrong@" + S.WebAddress + "/s/main");
			RunUntil(() => Errors.ToString().Contains("Authentication Failed"));
		}
		finally { Console.SetError(Before); }
		Frames(1);
		// After a refused login, the status stays authrequired, the panel stays open and the auth
		// code is emptied.
		Assert.Equal(Status.authrequired, A.Connection);
		Assert.Equal("This Server Requires Authentication", C.Details.Status.text);
		Assert.True(C.Details.IsOpen);
		Assert.False(A.Connected || A.LoggedIn);
		Assert.Empty(A.AuthCode);
	}

	[Fact]
	public void AddServerFormShowsEachErrorAndConnectsAGoodAddress()
	{
		ReplacementServer S = Serve();
		ClientScene C = Scene();
		ServerCreator F = C.Creator;
		C.Details.OpenList();
		C.Servers.AddServer();
		Assert.True(F.IsOpen);
		Assert.Equal("Add An ARDI Server", F.TitleBar.text);

		Func<string, string, string, string> Submit = (url, user, password) =>
		{
			F.URL.text = url;
			F.Username.text = user;
			F.Password.text = password;
			F.Connect();
			return F.TitleBar.text;
		};
		Assert.Equal("Connection Failed", Submit(ClosedAddress(), "", ""));
		// A refused connection marks only the URL field red.
		Assert.Equal(Red, FieldColour(F.URL));
		Assert.Equal("Unexpected Response", Submit(NotArdi(), "", ""));
		Assert.Equal("Authentication Required", Submit(S.WebAddress, "", ""));
		// A server that asks for a login turns the URL white and both credential fields red.
		Assert.Equal(new[] { White, Red, Red }, new[] { FieldColour(F.URL), FieldColour(F.Username), FieldColour(F.Password) });
		Assert.True(F.IsOpen);

		Submit(S.WebAddress + "/s/main", "admin", "secret");
		// A good address closes both the form and the server list before the connection completes.
		Assert.False(F.IsOpen);
		Assert.False(C.Servers.IsOpen);
		RunUntil(() => C.Server.Connected);
		Frames(1);
		Assert.True(C.Server.LoggedIn);
		Assert.Equal(S.WebAddress + "/s/main", C.Server.WebServerURL);
		Assert.Equal("Connected", C.Details.Status.text);
		Assert.False(C.Details.IsOpen);
	}

	[Fact]
	public void RecentServersListOpensAndDeletesStoredAddresses()
	{
		ReplacementServer S = Serve();
		ClientScene C = Scene();
		string Main = "admin:secret@" + S.WebAddress + "/s/main", North = "admin:secret@" + S.WebAddress + "/s/north";
		foreach (string address in new[] { Main, North })
		{
			C.Server.Connect(address);
			RunUntil(() => C.Server.Connected);
		}
		// The newest connection comes first.
		Assert.Equal(new[] { North, Main }, Stored());

		C.StatusButton.OpenServerList();
		Frames(1);
		List<UIServerButton> Open = Rows<UIServerButton>(C.Servers.ServerList, C.Servers.ServerButton);
		// Row captions drop the password but keep the user name.
		Assert.Equal(new[] { "admin@" + S.WebAddress + "/s/north", "admin@" + S.WebAddress + "/s/main" }, Open.Select(Label));
		Open[1].OpenServer();
		Assert.False(C.Servers.IsOpen);
		RunUntil(() => C.Server.Connected);
		Assert.Equal(S.WebAddress + "/s/main", C.Server.WebServerURL);
		// Reopening Main moves it back to the front.
		Assert.Equal(new[] { Main, North }, Stored());

		C.StatusButton.OpenServerList();
		Frames(1);
		// Index 1 of the delete rows is North, which is now second in the list.
		Rows<UIServerButton>(C.Servers.ServerList, C.Servers.DeleteButton)[1].DeleteServer();
		Frames(1);
		Assert.Equal(new[] { Main }, Stored());
		Assert.Equal(new[] { "admin@" + S.WebAddress + "/s/main" }, Rows<UIServerButton>(C.Servers.ServerList, C.Servers.ServerButton).Select(Label));
		Assert.Single(Rows<UIServerButton>(C.Servers.ServerList, C.Servers.DeleteButton));

		C.Server.Connect(Main);   // a deleted server stays deleted after further connects
		RunUntil(() => C.Server.Connected);
		Assert.Equal(new[] { Main }, Stored());
	}

	[Fact]
	public void RecentServersKeepTheLastTenAndScrollPastFour()
	{
		ReplacementServer S = Serve();
		string Dead = ClosedAddress();
		// Ten dead addresses fill the list to its cap.
		PlayerPrefs.SetString("ServerNameCount", "10");
		for (int i = 0; i < 10; i++)
			PlayerPrefs.SetString("AddressList" + i, Dead + "/s/old" + i);
		ClientScene C = Scene();   // reconnects to the first quietly: nothing listens there
		RunUntil(() => C.Server.Connection == Status.failed);
		C.Server.Connect("admin:secret@" + S.WebAddress);
		RunUntil(() => C.Server.Connection == Status.selecting);

		string[] Kept = Stored();
		Assert.Equal(10, Kept.Length);
		Assert.Equal("admin:secret@" + S.WebAddress, Kept[0]);
		// The new address goes first and the oldest, old9, drops out, so old8 is last.
		Assert.Equal(Dead + "/s/old8", Kept[9]);
		C.Details.OpenList();
		Frames(1);
		Assert.Equal(10, Rows<UIServerButton>(C.Servers.ServerList, C.Servers.ServerButton).Count);
		// The expected height is the six rows beyond four: (10 - 4) × 46 = 276.
		Assert.Equal(new Vector2(0, 6 * 46), C.Servers.ServerList.GetComponent<RectTransform>().sizeDelta);
	}

	[Fact]
	public void ServerWithSeveralSitesWaitsForTheSiteChosenInTheSiteList()
	{
		ReplacementServer S = Serve();
		ClientScene C = Scene();
		C.Server.Connect("admin:secret@" + S.WebAddress);
		RunUntil(() => C.Server.Connection == Status.selecting);
		Frames(1);
		Assert.False(C.Server.Connected);
		Assert.Equal("You need to choose a site", C.Details.Status.text);
		Assert.True(C.Sites.IsOpen);
		List<UISiteButton> Choices = Rows<UISiteButton>(C.Sites.ServerList, C.Sites.ServerButton);
		Assert.Equal(new[] { "Main Site", "North Site" }, Choices.Select(Label));
		// Each site row carries the base address with its /s/ path added.
		Assert.Equal("admin:secret@" + S.WebAddress + "/s/north", Choices[1].ServerURL);

		Choices[1].OpenServer();
		Assert.False(C.Sites.IsOpen);
		RunUntil(() => C.Server.Connected);
		Frames(1);
		Assert.True(C.Server.LoggedIn);
		Assert.Equal(S.WebAddress + "/s/north", C.Server.WebServerURL);
		Assert.Equal("Connected", C.Details.Status.text);
		Assert.False(C.Details.IsOpen);
		// The stored address stays the base one, and the chosen site is kept apart under SiteName.
		Assert.Equal(new[] { "admin:secret@" + S.WebAddress }, Stored());
		Assert.Equal("north", PlayerPrefs.GetString("SiteName"));
	}

	[Fact]
	public void StartReconnectsToTheLastServerAndSite()
	{
		ReplacementServer S = Serve();
		PlayerPrefs.SetString("ServerNameCount", "1");
		PlayerPrefs.SetString("AddressList0", "admin:secret@" + S.WebAddress);
		PlayerPrefs.SetString("SiteName", "north");
		ClientScene C = new ClientScene();
		// On start, the stored base address and SiteName north are joined into /s/north.
		RunUntil(() => C.Server.Connected);
		Assert.True(C.Server.LoggedIn);
		Assert.Equal(S.WebAddress + "/s/north", C.Server.WebServerURL);
		Assert.Equal(new[] { "admin:secret@" + S.WebAddress }, Stored());

		// an address stored with its site gets no second one
		Host.Clear();
		PlayerPrefs.SetString("AddressList0", "admin:secret@" + S.WebAddress + "/s/main");
		PlayerPrefs.SetString("SiteName", "main");
		C = new ClientScene();
		RunUntil(() => C.Server.Connected);
		// The site is not added twice: the URL is /s/main, not /s/main/s/main.
		Assert.Equal(S.WebAddress + "/s/main", C.Server.WebServerURL);
	}

	[Fact]
	public void StatusPanelShowsEachStatusAndClosesOnConnect()
	{
		ReplacementServer S = Serve();
		ClientScene C = Scene();
		Text Shown = C.Details.Status;
		// The status button's first child, expected hidden until the client is connected.
		GameObject Button = C.StatusButton.transform.GetChild(0).gameObject;
		Assert.Equal("No ARDI Connection Available", Shown.text);
		Assert.True(C.Details.IsOpen);

		string Closed = ClosedAddress();
		C.Server.Connect(Closed);
		Frames(1);
		Assert.Equal("Connecting To " + Closed, Shown.text);
		RunUntil(() => C.Server.Connection == Status.failed);
		Frames(1);
		Assert.Equal("Failed To Connect To " + Closed, Shown.text);
		C.Server.Connect(S.WebAddress + "/s/main");
		RunUntil(() => C.Server.Connection == Status.authrequired);
		Frames(1);
		Assert.Equal("This Server Requires Authentication", Shown.text);
		Assert.False(Button.activeSelf);

		C.Details.DemoAddress = "admin:secret@" + S.WebAddress + "/s/north";
		// The demo address is set directly, then opened through the panel.
		C.Details.OpenADemo();
		RunUntil(() => C.Server.Connected);
		Frames(2);
		Assert.Equal("Connected", Shown.text);
		Assert.False(C.Details.IsOpen);
		Assert.True(Button.activeSelf);
		Assert.True(C.NewerOnly.gameObject.activeSelf);
		// The only stored address is the earlier auth-required /s/main attempt; the closed address
		// left none.
		Assert.Equal(S.WebAddress + "/s/north", C.Server.WebServerURL);
		Assert.Equal(new[] { S.WebAddress + "/s/main" }, Stored());   // the demo is not kept
	}

	[Fact]
	public void StatusPanelWaitsOutALicenceErrorAndHidesFeaturesOfAnOlderServer()
	{
		// The edit enables a licence error of 30 and makes the server report version 0.9.5 with
		// auth off.
		ReplacementServer S = Serve(x => x.Replace("<!-- <setting name=\"license_error\">30</setting> -->", "<setting name=\"license_error\">30</setting>")
			.Replace("version=\"1.0\" auth=\"yes\"", "version=\"0.9.5\" auth=\"no\""));
		ClientScene C = Scene();
		Text Shown = C.Details.Status;
		OnlyForVersion Later = Add<OnlyForVersion>("LaterServerFeatures", C.NewerOnly.transform.parent.gameObject);
		// 0.9.10 checks that versions compare by number: 0.9.5 counts as older even though it
		// sorts after 0.9.10 as text.
		Later.TargetVersion = "0.9.10";
		C.Server.Connect(S.WebAddress + "/s/main");
		RunUntil(() => C.Server.Connected);
		Frames(1);
		Assert.Equal("License Exceeded - Please Wait", Shown.text);
		Frames(1);
		// One frame later, the panel counts down in whole seconds.
		Assert.Equal("License Exceeded - Wait 4 Seconds", Shown.text);
		Assert.True(C.Details.IsOpen);

		Frames(150);   // 5 s
		Assert.Equal("Connected", Shown.text);
		Assert.False(C.Details.IsOpen);
		Frames(1);
		Assert.True(C.StatusButton.transform.GetChild(0).gameObject.activeSelf);
		Assert.False(C.NewerOnly.gameObject.activeSelf);   // 0.9.5 is older than 0.9.8
		Assert.False(Later.gameObject.activeSelf);   // and than 0.9.10
	}

	[Fact]
	public void DiscoveryFindsTheLocalServerAndConnectsToIt()
	{
		// nothing answers: searching until the client gives up (5 s)
		ClientScene C = Scene(false);
		// A start that is not passive begins discovery at once.
		Assert.Equal(Status.searching, C.Server.Connection);
		Assert.Equal("Searching for Local ARDI Servers", C.Details.Status.text);
		RunUntil(() => C.Server.Connection == Status.disconnected, 8);
		Frames(1);
		Assert.Equal("No ARDI Connection Available", C.Details.Status.text);

		// The server answers discovery on the port a default AutoDiscoveryClient uses, so the
		// client's search reaches it.
		ReplacementServer S = Serve(null, new ARDI.AutoDiscoveryClient().PortNumber);
		Host.Clear();
		C = Scene(false);
		RunUntil(() => C.Server.Connection == Status.selecting);
		Frames(1);
		Assert.Equal(S.WebAddress, C.Server.WebServerURL);
		Assert.Equal("You need to choose a site", C.Details.Status.text);
		// The discovered base address is stored without a site.
		Assert.Equal(new[] { S.WebAddress }, Stored());
	}
}
