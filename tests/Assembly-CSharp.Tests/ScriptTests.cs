/*
 * ScriptScene gives each script test a main camera and a DataCore carrying the control and
 * interaction systems, with a PlayerControls set as the active control method. It adds helpers to
 * play inline steps, click, compare vectors and write Resources files. PlayerControls records
 * through On whether a script holds the player's controls. ScriptTests checks whole scripts:
 * loading by name, order under blocking, pause, delay and waitforclick steps, options that keep
 * changes or controls, conditional and unknown steps, walking the camera back, sound and movie
 * steps, and sub scripts. Most tests end by checking that the script stopped, freed the controls
 * and restored the camera.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The scene an instruction script plays in: a main camera, and a DataCore whose ControlSystem has the player's controls.
public abstract class ScriptScene : EngineTest
{
	/// <summary>
	/// Scene sets these fields. The media test skips Scene and sets Cam itself.
	/// </summary>
	protected Camera Cam;
	protected PlayerControls Control;

	/// <summary>
	/// Registering Control as the active control method is what lets a script's lock reach it
	/// through DisableController and EnableController.
	/// </summary>
	protected void Scene()
	{
		Cam = Add<Camera>("Main Camera");
		GameObject Core = Make("DataCore");
		Core.AddComponent<ControlSystem>();
		Core.AddComponent<InteractionSystem>();
		Control = Core.AddComponent<PlayerControls>();
		ControlSystem.ActiveControlMethod(Control);
	}

	/// <summary>
	/// Makes an object under parent and turns it off, so steps that show it can be checked.
	/// </summary>
	protected static GameObject Hidden(string name, GameObject parent)
	{
		GameObject G = Make(name, parent);
		G.SetActive(false);
		return G;
	}

	/// <summary>
	/// Wraps the steps in a script root element and starts playing at once. The steps take effect
	/// over the following frames.
	/// </summary>
	protected static ScriptSystem Play(string steps)
	{
		return ScriptSystem.RunScript("<script>" + steps + "</script>");
	}

	/// <summary>
	/// A click is a press held for one frame and then a release. The second frame lets the script
	/// see the release before the caller asserts.
	/// </summary>
	protected static void Click()
	{
		Host.SetMouseButton(0, true);
		Frames(1);
		Host.SetMouseButton(0, false);
		Frames(1);
	}

	protected static void Near(Vector3 expected, Vector3 actual, float within = 0.05f)
	{
		// The message names both vectors whenever the distance reaches within, which defaults to
		// 0.05.
		Assert.True((expected - actual).magnitude < within, "expected " + expected + ", got " + actual);
	}

	// A file under the build output's Resources/ folder, where Resources.Load looks.
	protected static string Resource(string path, byte[] content)
	{
		// The local named File hides System.IO.File, which is why the write below names the class
		// in full. Callers delete the file in a finally block.
		string File = Path.Combine(AppContext.BaseDirectory, "Resources", path);
		Directory.CreateDirectory(Path.GetDirectoryName(File));
		System.IO.File.WriteAllBytes(File, content);
		return File;
	}
}

// The player's control method: a script's lock turns it off.
public class PlayerControls : MonoBehaviour, IControlMethod
{
	/// <summary>
	/// On starts false, and only DisableController and EnableController change it, so it shows
	/// whether a script holds the lock. The other interface members do nothing.
	/// </summary>
	public bool On;
	public void DisableController() { On = false; }
	public void EnableController() { On = true; }
	public void Sync() { }
	public void LookAt(Vector3 V) { }
	public void SetRotation(Quaternion Q) { }
}

public class ScriptTests : ScriptScene
{
	[Fact]
	public void ScriptByNamePlaysInOrderUnderLockAndRestoresTheCamera()
	{
		Scene();
		GameObject Valve = Hidden("Valve", Make("Plant"));
		Make("Tank").transform.position = new Vector3(0, 0, 10);
		string File = Resource("ScriptTests/OpenValve.xml", System.Text.Encoding.UTF8.GetBytes(
			"<script>\n  <comment text=\"Open the valve\"/>\n  <activate target=\"Plant/Valve\"/>\n  <delay duration=\"1\"/>\n" +
			"  <movecamera target=\"Tank\" offset=\"0,0,-4\"/>\n  <waitforclick/>\n  <deactivate target=\"Valve\"/>\n</script>\n"));
		try
		{
			// The name OpenValve and the folder ScriptTests find the file written above under
			// Resources.
			ScriptSystem S = ScriptSystem.RunScript("OpenValve", "ScriptTests", null, null);
			Frames(1);
			// The comment step draws its text from the first frame until the script ends.
			Assert.Equal(new[] { "Open the valve" }, Host.Drawn);
			Assert.True(Valve.activeSelf);
			Assert.False(Control.On);
			Frames(20);
			// 20 frames fall inside the 1 s delay, so the camera has not moved at all.
			Assert.Equal(Vector3.zero, Cam.transform.position);   // the delay holds the camera move

			Frames(100);
			// Tank's (0,0,10) plus the offset (0,0,-4).
			Near(new Vector3(0, 0, 6), Cam.transform.position);
			Near(Vector3.forward, Cam.transform.forward);
			Assert.True(Valve.activeSelf);                       // waiting for the click
			Assert.Equal(new[] { "Open the valve" }, Host.Drawn);

			// The click ends waitforclick. The deactivate step and the end of the script follow in
			// the same two frames, clearing the comment, freeing the controls and sending the
			// camera home.
			Click();
			Assert.False(Valve.activeSelf);
			Assert.Empty(Host.Drawn);
			Assert.False(S.Playing);
			Assert.True(Control.On);
			Near(Vector3.zero, Cam.transform.position);
			Near(Vector3.forward, Cam.transform.forward);

			S = ScriptSystem.RunScript("NoSuchScript", "ScriptTests", null, null);   // logged, ends at once
			Frames(1);
			Assert.False(S.Playing);
			// Even a script that fails to load leaves the controls on after its first frame.
			Assert.True(Control.On);
		}
		finally { System.IO.File.Delete(File); }
	}

	[Fact]
	public void BlockersHoldTheNextStepsUntilDoneOrSkipped()
	{
		Scene();
		GameObject Plant = Make("Plant");
		GameObject Pump = Make("Pump", Plant);
		GameObject Valve = Hidden("Valve", Plant), Lamp = Hidden("Lamp", Plant);
		Make("Tank").transform.position = new Vector3(4, 0, 0);
		// Tank is at x=4 and the move takes 1 s. The block holds the activate step until the move
		// ends. The 5 s pause is cut short by SkipAhead, and the 5 s delay by Space, long before
		// either would run out.
		ScriptSystem S = Play("<moveobject target='Pump' to='Tank' offset='0,0,0' timing='1'/><block/><activate target='Plant/Valve'/>" +
			"<pause time='5'/><deactivate target='Valve'/><delay duration='5'/><activate target='Plant/Lamp'/><waitforclick/>");
		Frames(16);
		// 16 frames is about half the 1 s move, so x lies between 1 and 3.
		Assert.InRange(Pump.transform.position.x, 1f, 3f);
		Assert.False(Valve.activeSelf);                 // block waits for the move
		Frames(20);
		Near(new Vector3(4, 0, 0), Pump.transform.position);
		Assert.True(Valve.activeSelf);
		Frames(30);
		Assert.True(Valve.activeSelf);                  // pause holds
		// SkipAhead ends the pause early.
		S.SkipAhead();
		Frames(1);
		Assert.False(Valve.activeSelf);
		Frames(30);
		Assert.False(Lamp.activeSelf);                  // delay holds until Space
		// Space is pressed and released before waitforclick starts, so the later Return press is
		// what ends it.
		Host.SetKey(KeyCode.Space, true);
		Frames(1);
		Host.SetKey(KeyCode.Space, false);
		Frames(2);
		Assert.True(Lamp.activeSelf);
		Assert.True(S.Playing);                         // waitforclick takes only a fresh key or click
		Host.SetKey(KeyCode.Return, true);
		Frames(2);
		Assert.False(S.Playing);
		Near(Vector3.zero, Pump.transform.position);    // reset at the end
	}

	[Fact]
	public void OptionsLeaveTheValuesAndCameraOrTheControlsFree()
	{
		Scene();
		GameObject Pump = Make("Pump");
		Pump.transform.position = new Vector3(0, 0, 5);
		// With both options, the layer change and the camera move stay after the script ends. Pump
		// at (0,0,5) plus the offset (0,0,-2) leaves the camera at (0,0,3).
		ScriptSystem S = Play("<option name='noreturn'/><option name='leaveall'/><setvalue target='Pump' property='layer' value='5'/>" +
			"<movecamera target='Pump' offset='0,0,-2'/>");
		RunUntil(() => !S.Playing);
		Assert.Equal(5, Pump.layer);
		Near(new Vector3(0, 0, 3), Cam.transform.position);
		Assert.True(Control.On);

		// nocameralock keeps the controls on while the script plays as well as after it.
		S = Play("<option name='nocameralock'/><delay duration='1'/>");
		Frames(2);
		Assert.True(Control.On);
		RunUntil(() => !S.Playing);
		Assert.True(Control.On);
	}

	[Fact]
	public void IfEqualRunsItsChildrenOnAMatchAndCancelEndsWhatRuns()
	{
		Scene();
		GameObject Plant = Make("Plant");
		GameObject Pump = Hidden("Pump", Plant), Valve = Hidden("Valve", Plant);
		Make("Tank").transform.position = new Vector3(4, 0, 0);
		ScriptSystem S = Play("<ifequal a='part' b='pump'><activate target='Plant/Pump'/><moveobject target='Pump' to='Tank' offset='0,0,0' timing='5'/></ifequal>" +   // first step with children
			"<ifequal a='part' b='valve'><activate target='Plant/Valve'/></ifequal>" +
			"<sparkle/><cancel/><comment text='Done'/><sparkle><activate target='Plant/Valve'/></sparkle><waitforclick/>");   // an unknown step is skipped, with its children
		// Set before the first frame, so the ifequal steps see it when they run. Only the first
		// one matches, which leaves Valve hidden.
		S.SetValue("part", "pump");
		Frames(1);
		Assert.True(Pump.activeSelf);
		Assert.False(Valve.activeSelf);
		// The move is set to 5 s, yet one frame puts the pump at the tank: cancel ends the running
		// move at its end point.
		Near(new Vector3(4, 0, 0), Pump.transform.position);
		// Steps after cancel still run, so 'Done' is drawn. The unknown sparkle step's child never
		// shows Valve.
		Assert.Equal(new[] { "Done" }, Host.Drawn);
		Click();
		Assert.False(S.Playing);
	}

	[Fact]
	public void WalkBackTakesTheCameraHomeBeforeFreeingTheControls()
	{
		Scene();
		Make("Tank").transform.position = new Vector3(0, 0, 10);
		ScriptSystem S = Play("<movecamera target='Tank' offset='0,0,-4'/><block/>");
		// Set after Play but before any frame has run.
		S.CameraReturn = ScriptSystem.CameraOnFinish.walkback;
		RunUntil(() => !S.Playing);
		// Three frames after the script ends, the controls are still off and the camera is on its
		// way from z=6 back toward 0.
		Frames(3);
		Assert.False(Control.On);
		Assert.InRange(Cam.transform.position.z, 2f, 5.8f);
		// The controls come back only once the camera is home, to within 0.2.
		RunUntil(() => Control.On);
		Near(Vector3.zero, Cam.transform.position, 0.2f);
	}

	[Fact]
	public void MediaStepsPlaySoundAndMovieAndDrawTheirHints()
	{
		Cam = Add<Camera>("Main Camera");   // no DataCore object: the camera is the core
		// The UI component on the camera supplies the movies by name, the black backdrop and the
		// image drawn after the movie.
		ScriptSystemUI UI = Cam.gameObject.AddComponent<ScriptSystemUI>();
		MovieTexture Movie = new MovieTexture { duration = 2 };
		Movie.name = "intro";
		UI.Movies = new[] { Movie };
		UI.Black = new Texture2D(4, 4);
		UI.NextImage = new Texture2D(64, 32);
		// A PCM WAV file: a 44-byte header followed by 8000 sample bytes.
		byte[] Wav = new byte[44 + 8000];   // 1 s of 8 kHz 8-bit mono
		System.Text.Encoding.ASCII.GetBytes("RIFF----WAVEfmt ").CopyTo(Wav, 0);
		// The fmt chunk from byte 16: chunk size 16; format 1 and 1 channel as two 16-bit halves;
		// 8000 Hz; 8000 bytes per second; block align 1 and 8 bits per sample.
		int[] Fmt = { 16, 1 | 1 << 16, 8000, 8000, 1 | 8 << 16 };
		for (int i = 0; i < Fmt.Length; i++) BitConverter.GetBytes(Fmt[i]).CopyTo(Wav, 16 + 4 * i);
		// The data chunk id goes at 36, then its size of 8000 bytes at 40.
		System.Text.Encoding.ASCII.GetBytes("data").CopyTo(Wav, 36);
		BitConverter.GetBytes(8000).CopyTo(Wav, 40);
		string File = Resource("ScriptTests/chime.wav", Wav);
		try
		{
			// The filename is the resource path without its extension. The first block holds the
			// movie until the 1 s sound ends, and the second holds waitforclick until the 2 s
			// movie ends.
			ScriptSystem S = Play("<playaudio filename='/ScriptTests/chime'/><block/><playvideo filename='intro'/>" +
				"<comment text='Watch' position='bottom'/><block/><waitforclick/>");
			Frames(1);
			// playaudio plays through an AudioSource put on the camera, which acts as the core
			// here.
			AudioSource Sound = Cam.GetComponent<AudioSource>();
			Assert.True(Sound.isPlaying);
			Assert.Equal("chime", Sound.clip.name);
			Frames(25);
			Assert.Empty(Host.DrawnTextures);                // the sound holds the movie
			RunUntil(() => Host.DrawnTextures.Count > 0);
			// The AudioSource is removed once the sound has ended.
			Assert.Null(Cam.GetComponent<AudioSource>());
			// The black texture is drawn first, under the movie.
			Assert.Equal(new Texture[] { UI.Black, Movie }, Host.DrawnTextures.Select(D => D.texture));
			Assert.Equal(new[] { "Watch" }, Host.Drawn);
			// 55 more frames still fall inside the movie's 2 s.
			Frames(55);
			Assert.True(Movie.isPlaying);
			Assert.Equal(new[] { "Watch" }, Host.Drawn);
			Frames(10);
			Assert.Empty(Host.DrawnTextures);                // movie over, comment ended
			Assert.Empty(Host.Drawn);
			Frames(105);
			// After the movie, NextImage is the only texture drawn.
			Assert.Equal(UI.NextImage, Host.DrawnTextures.Single().texture);
			Assert.InRange(Host.DrawnTextures[0].color.a, 0.3f, 0.7f);   // fading in from 3 s to 4 s
			Click();
			Assert.False(S.Playing);
		}
		finally { System.IO.File.Delete(File); }
	}

	[Fact]
	public void SubScriptPlaysItsChildrenAndFinishesWhenTheyEnd()
	{
		Scene();
		GameObject Plant = Make("Plant");
		GameObject Pump = Hidden("Pump", Plant), Valve = Hidden("Valve", Plant);
		// SubScriptStep runs its child steps as a script of its own. The block after it waits
		// until they end, after the inner 1 s delay.
		ScriptSystem S = Play("<comment text='Outer'/><SubScriptStep><activate target='Plant/Pump'/><comment text='Inner'/>" +
			"<delay duration='1'/></SubScriptStep><block/><activate target='Plant/Valve'/><delay duration='1'/>");
		Frames(3);
		Assert.True(Pump.activeSelf);
		Assert.Equal(new[] { "Outer", "Inner" }, Host.Drawn);
		Frames(25);
		// 28 frames are short of the inner delay, so Valve is still hidden.
		Assert.False(Valve.activeSelf);
		RunUntil(() => Valve.activeSelf);
		// Once the outer script has moved past the sub script, neither comment is drawn.
		Assert.Empty(Host.Drawn);
		Assert.False(Control.On);                           // the outer script still holds the controls
		RunUntil(() => !S.Playing);
		Assert.True(Control.On);
	}
}
