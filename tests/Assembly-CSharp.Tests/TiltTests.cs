using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Tilt control: GloveController reads the gyroscope; GloveToggle switches it (saved); RemoteScroll and RemoteLock act on tilts.
public class TiltTests : EngineTest
{
	/// <summary>
	/// Each call makes a new sprite, so Assert.Same can tell the tracking and not-tracking icons
	/// apart.
	/// </summary>
	static Sprite Icon() { return Sprite.Create(new Texture2D(8, 8), new Rect(0, 0, 8, 8), Vector2.zero); }

	GloveController Ctrl;
	Button ModeButton;
	GloveToggle Toggle;
	ScrollRect Scroll;
	ToggleLock Lock;
	GameObject Overlay;

	// SCENE.md 5.15: the tilt-mode button [Button, Image, GloveToggle] and GloveController; an overlay with its scrolling
	// info [ScrollRect] and its lock bar [Image] > Lock [Image, ToggleLock]; AR [ARController, MultiTagger] running.
	void Scene()
	{
		Ctrl = Add<GloveController>("Tilt");
		ModeButton = Add<Button>("TiltButton");
		ModeButton.gameObject.AddComponent<Image>();
		Ctrl.GloveModeButton = ModeButton.gameObject;
		Toggle = ModeButton.gameObject.AddComponent<GloveToggle>();
		Toggle.Ctrl = Ctrl;
		Toggle.NotTracking = Icon();
		Toggle.Tracking = Icon();

		GameObject ar = Make("AR");
		ar.AddComponent<ARController>();
		ar.AddComponent<MultiTagger>();

		Overlay = Make("Overlay");
		Scroll = Add<ScrollRect>("ScrollRegion", Overlay);
		RemoteScroll rs = Overlay.AddComponent<RemoteScroll>();
		rs.Controller = Ctrl;
		rs.ScrollRegion = Scroll;
		Image bar = Add<Image>("Bar", Overlay);
		Lock = Add<ToggleLock>("Lock", bar.gameObject);
		Lock.gameObject.AddComponent<Image>();
		Lock.LockImage = Icon();
		Lock.UnlockImage = Icon();
		Lock.LockID = 3;
		Lock.RootGO = Overlay;
		RemoteLock rl = Overlay.AddComponent<RemoteLock>();
		rl.Controller = Ctrl;
		rl.Toggle = Lock;
		Frames(1);
	}

	/// <summary>
	/// Only the sideways gravity x varies, and y stays at -0.9. gyro false reports no gyroscope.
	/// </summary>
	static void Tilt(float x, bool gyro = true) { Host.SetGyro(gyro, Quaternion.identity, new Vector3(x, -0.9f, 0)); }

	[Fact]
	public void TiltScrollsThePanelAndAHardTiltLocksOrUnlocksTheOverlay()
	{
		// The gyroscope must be present before the scene starts, or the mode button is made
		// non-interactable.
		Tilt(0f);
		Scene();
		Assert.True(ModeButton.interactable);
		Assert.False(Ctrl.Track);
		Assert.Same(Toggle.NotTracking, ModeButton.GetComponent<Image>().sprite);
		Tilt(-0.3f);
		Frames(30);
		Assert.Equal(1f, Scroll.verticalNormalizedPosition);  // tilt mode is off

		Toggle.ToggleGloveMode();
		Assert.Same(Toggle.Tracking, ModeButton.GetComponent<Image>().sprite);
		Frames(30);
		Assert.Equal(0.85f, Scroll.verticalNormalizedPosition, 3);  // half way into the scroll zone: 0.15/s
		Tilt(0.05f);
		Frames(10);
		Assert.Equal(0.85f, Scroll.verticalNormalizedPosition, 3);  // within the dead zone

		// A hard tilt of -0.8 locks the overlay and leaves the scroll position where it was.
		Tilt(-0.8f);
		Frames(5);
		Assert.True(Lock.Locked);
		Assert.Same(Lock.LockImage, Lock.GetComponent<Image>().sprite);
		Assert.Equal(new Color(1f, 0.9f, 0.9f, 0.95f), Lock.transform.parent.GetComponent<Image>().color);
		Assert.Equal(0.85f, Scroll.verticalNormalizedPosition, 3);

		Tilt(0.8f);
		Frames(1);
		Assert.False(Lock.Locked);
		Frames(1);
		Assert.True(Overlay == null);  // unlocked while its marker is out of view: the overlay goes

		// The setting is kept for the next start.
		Host.Clear();
		Scene();
		Assert.True(Ctrl.Track);
		Assert.Same(Toggle.Tracking, ModeButton.GetComponent<Image>().sprite);
		Toggle.ToggleGloveMode();
		// Toggling off saves 0. The default of 5 would show if the key were missing.
		Assert.Equal(0, PlayerPrefs.GetInt("TwistModeEnabled", 5));
	}

	[Fact]
	public void WithoutAGyroscopeTheButtonIsOffAndTiltDoesNothing()
	{
		// The saved setting still turns tracking on without a gyroscope, but the button stays off
		// and tilts do nothing.
		PlayerPrefs.SetInt("TwistModeEnabled", 1);
		Scene();
		Assert.False(ModeButton.interactable);
		Assert.True(Ctrl.Track);
		Tilt(-0.8f, false);
		Frames(10);
		Assert.Equal(1f, Scroll.verticalNormalizedPosition);
		Assert.False(Lock.Locked);
	}
}
