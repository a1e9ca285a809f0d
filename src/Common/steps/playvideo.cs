/*
 * Plays a movie texture chosen by name from the ScriptSystemUI's Movies collection, centred on
 * screen over a black band. Begin finds and starts the movie. OnGUI calls Play once more on its
 * first pass, drops the movie once playback stops, and draws it. OnUpdate finishes the step once
 * the movie is null or stopped.
 */
using UnityEngine;

public class playvideo : ScriptStep
{
	public string FileName;
	
	private bool			MovieTexturePlaying	= false;
	private ScriptSystemUI	SSUI;
	private MovieTexture	CurrentMovie;
	
	
	public override void Begin( )
	{
		SSUI = Camera.main.GetComponent<ScriptSystemUI>();
		
		// Is The Movie In The Collection?
		string TempFileName = FileName;
		
		// No break, so if several movies share the name, the last one wins.
		foreach ( MovieTexture MT1 in SSUI.Movies ) {
			if ( MT1.name == TempFileName ) {
				CurrentMovie = MT1;
			}
		}
		
		// Only Play If There's A Movie
		if ( CurrentMovie != null ) {
			CurrentMovie.Play();
		} else {
			Debug.LogError ( "Movie '" + TempFileName + "' Is Not In The Collection" );
		}
		
		base.Begin();
	}
	
	
	public override void Skip( )
	{
		if ( CurrentMovie != null && CurrentMovie.isPlaying ) {
			CurrentMovie.Stop();
			CurrentMovie = null;
			MovieTexturePlaying = false;
		}
		
		base.Skip();
	}
	
	
	public override void OnGUI( )
	{
		if ( CurrentMovie != null ) {
			
			if ( MovieTexturePlaying == false ) {
				
				CurrentMovie.Play();
				MovieTexturePlaying = true;
				
			} else if ( CurrentMovie.isPlaying == false ) {
				CurrentMovie = null;
				MovieTexturePlaying = false;
			}
			
			
			
			// Check
			if ( CurrentMovie != null ) {
				
				// Cinema Black
				if ( SSUI != null ) {
					// At 1920x1080 the band is 1920x540 at y=270, and the movie fills 960x540 at
					// x=480 inside it.
					GUI.DrawTexture ( new Rect ( 0, Screen.height / 4, Screen.width, Screen.height / 2 ), SSUI.Black );
				}
				
				GUI.DrawTexture ( new Rect ( Screen.width / 4, Screen.height / 4, Screen.width / 2, Screen.height / 2 ), CurrentMovie );
			}
			
		
		}
	}
	
	public override void OnUpdate( )
	{
		// A movie not found by Begin ends the step on the first update.
		if ( CurrentMovie == null || CurrentMovie.isPlaying == false ) {
			Debug.Log ( "Movie Complete!" );
			Finished();
		}
	}

	public override void Cleanup()
	{
	}
}
