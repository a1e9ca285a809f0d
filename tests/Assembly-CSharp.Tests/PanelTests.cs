/*
 * Exercises the UI panel scripts on the EngineTest host. Panels get an Animator and count as open
 * through Shown, which reads its In and Out bools. ToggleSet and handed-over UITransitions are
 * checked by those bools and by IsOpen and IsForeground. Escapable is driven by key presses and
 * on-screen button presses through Host. The small startup and button scripts are checked by what
 * they change on their objects after a few frames.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Panels and buttons: UITransition, ToggleSet, Escapable and the small UI scripts.
public class PanelTests : EngineTest
{
	// A panel that hands over to another and can be closed meanwhile, as ServerBrowser's AddServer and CloseBrowser do.
	class Browser : UITransition
	{
		/// <summary>
		/// OverrideUI hands this panel over to other, and the test then opens other itself.
		/// </summary>
		public void Over(UITransition other) { OverrideUI(other); }
		/// <summary>
		/// Closes in two steps, CloseUI then CancelUI, so closing the other panel afterwards does
		/// not bring this one back.
		/// </summary>
		public void Close() { CloseUI(); CancelUI(); }
	}

	// Something open that Escape closes first (IndustrialUI's part).
	class Popup : MonoBehaviour, EscapableAction
	{
		/// <summary>
		/// Deactivating its own object lets the test tell, by activeSelf, which popup an Escape
		/// closed.
		/// </summary>
		public void Escaped() { gameObject.SetActive(false); }
	}

	/// <summary>
	/// The Animator is added before T, so it is already on the object when T is added; Shown reads
	/// its bools.
	/// </summary>
	static T Panel<T>(string name) where T : UITransition
	{
		GameObject g = Make(name);
		g.AddComponent<Animator>();
		return g.AddComponent<T>();
	}

	static bool Shown(UITransition p)
	{
		Animator a = p.GetComponent<Animator>();
		// Open means active, In set and Out cleared, so a panel that plays Out counts as not shown
		// even while IsOpen, as after a handover.
		return p.gameObject.activeSelf && a.GetBool("In") && !a.GetBool("Out");
	}

	/// <summary>
	/// Down and up are both set before the one frame runs.
	/// </summary>
	static void Press(KeyCode key) { Host.SetKey(key, true); Host.SetKey(key, false); Frames(1); }

	[Fact]
	public void ToggleSetOpensOnePanelAtATimeAndEscapeClosesIt()
	{
		ToggleSet set = Add<ToggleSet>("ToggleSet");
		UITransition search = Panel<UITransition>("Search"), pins = Panel<UITransition>("Pins");
		search.gameObject.SetActive(false);
		pins.gameObject.SetActive(false);
		Image searchButton = Add<Image>("SearchButton"), pinsButton = Add<Image>("PinsButton");
		set.Toggles = new[] {
			new ToggleSet.ToggleButton { UIElement = search, Name = "Search", Img = searchButton },
			new ToggleSet.ToggleButton { UIElement = pins, Name = "Pins", Img = pinsButton } };
		Frames(1);
		// The button colours the set is expected to give: white at half alpha for the open panel's
		// button, black at half alpha for the others.
		Color lit = new Color(1, 1, 1, 0.5f), dark = new Color(0, 0, 0, 0.5f);

		set.ToggleTo("Search");
		Assert.True(Shown(search));
		Assert.Equal(lit, searchButton.color);
		// Opening Pins closes Search, so only one panel of the set is open at a time.
		set.ToggleTo("Pins");
		Assert.True(Shown(pins) && !search.IsOpen && !search.GetComponent<Animator>().GetBool("In"));
		Assert.Equal(dark, searchButton.color);
		Assert.Equal(lit, pinsButton.color);
		// Asking for the already open name again closes that panel rather than reopening it.
		set.ToggleTo("Pins");
		Assert.False(pins.IsOpen);
		Assert.Equal(dark, pinsButton.color);

		// Escape reports false when no panel is open, and true once it has closed one.
		Assert.False(set.Escape());
		set.ToggleTo("Search");
		Assert.True(set.Escape());
		Assert.False(search.IsOpen);
		Assert.Equal(dark, searchButton.color);
	}

	[Fact]
	public void APanelHandedOverIsRestoredWhenTheOtherCloses()
	{
		Browser browser = Panel<Browser>("ServerBrowser");
		browser.OpenByDefault = true;
		UITransition creator = Panel<UITransition>("ServerCreator");
		Frames(1);
		// OpenByDefault opens the browser by the first frame without any call.
		Assert.True(Shown(browser) && browser.IsForeground);

		browser.Over(creator);
		creator.OpenUI();
		Frames(2);
		// While handed over, the browser plays Out but stays IsOpen, losing only the foreground.
		Assert.True(browser.GetComponent<Animator>().GetBool("Out"));
		Assert.True(browser.IsOpen && !browser.IsForeground);
		// Toggling the open creator closes it, which brings the browser back in and to the
		// foreground.
		creator.ToggleUI();
		Frames(1);
		Assert.True(Shown(browser) && browser.IsForeground);

		// Closed while handed over: not restored when the other closes.
		browser.Over(creator);
		creator.OpenUI();
		browser.Close();
		creator.ToggleUI();
		Frames(2);
		Assert.False(browser.IsOpen);
		Assert.False(browser.GetComponent<Animator>().GetBool("In"));
	}

	[Fact]
	public void EscapeClosesTheLastOpenThingThenQuitsOrGoesToTheLevel()
	{
		Escapable esc = Add<Escapable>("Escapable");
		esc.OnLastEscape = Escapable.EscapeOptions.exitapplication;
		esc.EscButtonTexture = new Texture2D(32, 32);
		Popup first = Add<Popup>("Details"), second = Add<Popup>("Menu");
		Frames(1);
		Escapable.AddEscapable(first);
		Escapable.AddEscapable(second);

		// Popups close last added first: second, then first.
		Press(KeyCode.Escape);
		Press(KeyCode.Escape);  // within 0.1 s of the last one: ignored
		Assert.False(second.gameObject.activeSelf);
		Assert.True(first.gameObject.activeSelf);
		Frames(3);
		Host.PressButton("");  // the on-screen escape button
		Frames(2);
		// The button closes first, by then the only escapable, without quitting; quitting takes an
		// Escape with nothing left to close.
		Assert.False(first.gameObject.activeSelf);
		Assert.False(Host.QuitRequested);
		first.gameObject.SetActive(true);
		Escapable.AddEscapable(first);
		Host.SetScreen(720, 1280);  // portrait: the button still shows
		Frames(1);
		Host.PressButton("");
		Frames(2);
		Assert.False(first.gameObject.activeSelf);
		Press(KeyCode.Escape);
		// With no escapable left and exitapplication chosen, this Escape quits.
		Assert.True(Host.QuitRequested);

		// Clearing the host resets QuitRequested, which was true just above, so the gotoscene half
		// starts fresh.
		Host.Clear();
		esc = Add<Escapable>("Escapable");
		esc.OnLastEscape = Escapable.EscapeOptions.gotoscene;
		esc.SceneName = "MainMenu";
		Frames(1);
		Press(KeyCode.Escape);
		// gotoscene loads SceneName instead of quitting.
		Assert.Equal("MainMenu", Host.LoadedLevel);
		Assert.False(Host.QuitRequested);
	}

	[Fact]
	public void SmallButtonsDoTheirOneThing()
	{
		GameObject options = Make("OptionList");
		options.SetActive(false);
		ShowOptions show = Add<ShowOptions>("OptionsButton");
		show.OptionList = options;
		// Each call flips OptionList's active state.
		show.ShowOptionList();
		Assert.True(options.activeSelf);
		show.ShowOptionList();
		Assert.False(options.activeSelf);

		Image bar = Add<Image>("Bar");
		bar.color = new Color(0.2f, 0.3f, 0.4f, 0.95f);
		HighContrastButton contrast = Add<HighContrastButton>("Contrast", bar.gameObject);
		// Toggle changes only the alpha of the Image on its own object, 0.95 to 0.5 and back,
		// keeping the RGB.
		contrast.Toggle();
		Assert.Equal(new Color(0.2f, 0.3f, 0.4f, 0.5f), bar.color);
		contrast.Toggle();
		Assert.Equal(0.95f, bar.color.a);

		// CloseUp requests that the application quit.
		Add<CloseUIButton>("Close").CloseUp();
		Assert.True(Host.QuitRequested);
	}

	[Fact]
	public void TabMovesToTheFieldBelow()
	{
		EventSystem es = Add<EventSystem>("EventSystem");
		GameObject canvas = Make("Canvas");
		canvas.AddComponent<TabToNextField>();
		InputField user = Add<InputField>("User", canvas), password = Add<InputField>("Password", canvas);
		// Fields are ordered by height: User at y 100 sits above Password at y 50.
		user.transform.localPosition = new Vector3(0, 100, 0);
		password.transform.localPosition = new Vector3(0, 50, 0);
		Frames(1);
		es.SetSelectedGameObject(user.gameObject, null);
		Press(KeyCode.Tab);
		Assert.Same(password.gameObject, es.currentSelectedGameObject);
		// From the lowest field, Tab leaves the selection where it is.
		Press(KeyCode.Tab);
		Assert.Same(password.gameObject, es.currentSelectedGameObject);
	}

	[Fact]
	public void OnScreenKeyboardHidesASecondAfterClose()
	{
		TextWriter stdout = Console.Out;
		StringWriter log = new StringWriter();
		// The keyboard reports through Console, so its output is captured here and restored in
		// finally even when an assert fails.
		Console.SetOut(log);
		try
		{
			OnScreenKeyboard osk = Add<OnScreenKeyboard>("Keyboard");
			Frames(10);
			osk.Open();
			osk.Close();
			Frames(25);
			Assert.DoesNotContain("Trying To Hide", log.ToString());
			Frames(30);
			// Splitting on the message gives two parts for one occurrence: nothing 25 frames after
			// Close, and exactly one by 55.
			Assert.Equal(2, log.ToString().Split("Trying To Hide On-Screen Keyboard").Length);  // once
		}
		finally { Console.SetOut(stdout); }
	}

	[Fact]
	public void StartupScriptsKeepAwakeRemoveThemselvesOrHide()
	{
		Add<StayAwake>("Awake");
		GameObject mobile = Make("MobileControls");
		mobile.AddComponent<OnlyOnMobile>();
		GameObject stick = Make("Stick", mobile);
		GameObject cameraInfo = Make("CameraInfo"), closer = Make("Closer");
		closer.SetActive(false);
		cameraInfo.AddComponent<CameraOptions>().Closer = closer;
		SelfDestruct note = Add<SelfDestruct>("Note"), kept = Add<SelfDestruct>("Kept");
		note.SetTimeout(0.5f);
		Frames(1);

		// StayAwake has set the screen never to sleep by the first frame.
		Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
		// OnlyOnMobile has destroyed its object here, taking the child Stick with it; Unity's ==
		// null is true for destroyed objects.
		Assert.True(mobile == null && stick == null);
		// CameraOptions hides its own object and shows its Closer.
		Assert.False(cameraInfo.activeSelf);
		Assert.True(closer.activeSelf);
		Frames(12);
		// The 0.5 s timeout has not run out 13 frames in but has by 17, while Kept, given no
		// timeout, stays.
		Assert.True(note != null);
		Frames(4);
		Assert.True(note == null);
		Assert.True(kept != null);
	}
}
