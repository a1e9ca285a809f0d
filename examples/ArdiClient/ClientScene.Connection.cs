using UnityEngine;
using UnityEngine.UI;

public partial class ClientScene
{
	public ConnectionDetails Details;   // the connection panel shown at start: Status text, DemoButton
	public ServerStatus StatusButton;   // shown once connected (child 0 "Button"); reopens Details when the connection is lost
	public OnlyForVersion NewerOnly;    // under the status button: hidden for servers older than its TargetVersion
	public ServerBrowser Servers;       // recent servers: ServerList with the ServerButton / DeleteButton templates
	public SiteBrowser Sites;           // the sites of a server: ServerList with the ServerButton template
	public ServerCreator Creator;       // the add-server form: TitleBar, URL, Username, Password

	// The connection panels (docs/SCENE.md 5.8-5.14)
	void BuildConnection()
	{
		Details = Panel<ConnectionDetails>("ConnectionDetails");
		Details.OpenByDefault = true;
		Details.Status = Child<Text>(Details.gameObject, "Status");
		Details.DemoButton = Child<Button>(Details.gameObject, "DemoButton").gameObject;
		Child<Text>(Details.DemoButton, "Text").text = "Try A Demo";
		Details.DemoAddress = "admin:secret@127.0.0.1:8080";   // the server replacement's default web port: stays on this machine

		StatusButton = Child<ServerStatus>(Canvas, "ServerStatus");
		GameObject Shown = Child(StatusButton.gameObject, "Button", false);
		Shown.AddComponent<Image>();
		Shown.AddComponent<Button>();
		Child<Text>(Shown, "Text").text = "Servers";
		NewerOnly = Child<OnlyForVersion>(Shown, "NewerServerFeatures");

		Servers = Panel<ServerBrowser>("ServerBrowser");
		Servers.ServerList = ListOf(Servers.gameObject);
		Servers.ServerButton = ListButton<UIServerButton>(Servers.ServerList, "ServerButton", "").gameObject;
		Servers.DeleteButton = ListButton<UIServerButton>(Servers.ServerList, "DeleteButton", "X").gameObject;
		Servers.ServerButton.GetComponent<UIServerButton>().Brw = Servers;
		Servers.DeleteButton.GetComponent<UIServerButton>().Brw = Servers;
		Servers.StatusUI = Details;

		Sites = Panel<SiteBrowser>("SiteBrowser");
		Sites.ServerList = ListOf(Sites.gameObject);
		UISiteButton Site = ListButton<UISiteButton>(Sites.ServerList, "ServerButton", "");
		Site.Brw = Sites;
		Sites.ServerButton = Site.gameObject;
		Sites.StatusUI = Details;

		Creator = Panel<ServerCreator>("ServerCreator");
		Creator.TitleBar = Child<Text>(Creator.gameObject, "TitleBar");
		Creator.URL = Child<Text>(Field(Creator.gameObject, "URL").gameObject, "Text");
		Creator.Username = Child<Text>(Field(Creator.gameObject, "Username").gameObject, "Text");
		Creator.Password = Field(Creator.gameObject, "Password");
		Creator.Selector = Servers;

		Servers.AddServerUI = Creator.gameObject;
		Details.ServerList = Servers;
		Details.SiteList = Sites;
		Details.ServerButton = StatusButton;
		StatusButton.ServerList = Servers;
		StatusButton.ConDetails = Details;
	}

	// A UITransition panel on the canvas with the Animator it plays ("In", "Out")
	T Panel<T>(string name) where T : UITransition
	{
		GameObject P = Child(Canvas, name);
		P.AddComponent<Animator>();
		return P.AddComponent<T>();
	}

	// A scroll region holding the list the browser fills
	static GameObject ListOf(GameObject panel)
	{
		return Child(Child<ScrollRect>(panel, "ScrollRegion").gameObject, "ServerList");
	}

	// A row template (inactive) of a list: a button with its label as child 0
	static T ListButton<T>(GameObject list, string name, string label) where T : Component
	{
		GameObject B = Child(list, name, false);
		B.AddComponent<Image>();
		B.AddComponent<Button>();
		Child<Text>(B, "Text").text = label;
		return B.AddComponent<T>();
	}

	// An input field of a form (its Image turns red on errors)
	static InputField Field(GameObject form, string name)
	{
		InputField F = Child<InputField>(form, name);
		F.gameObject.AddComponent<Image>();
		return F;
	}
}
