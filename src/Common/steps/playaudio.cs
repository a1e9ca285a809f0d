using UnityEngine;

/// <summary>
/// Plays a clip from Resources through an AudioSource on the main camera, and finishes when the
/// clip stops.
/// </summary>
public class playaudio : ScriptStep
{
	public string FileName;
	
	AudioSource		Src;
	bool			Created;
		
	public override void Begin( )
	{
		// Create The Audio Source
		if ( Src == null && Src == null ) {
			Src = Camera.main.gameObject.AddComponent<AudioSource>();
			Src.loop = false;
			Src.bypassEffects = true;
			
			Created = true;
		}
		
		// Setup
		try {
			
			string TempFileName = FileName;
			
			// A leading '/' makes the path relative to the Resources root; otherwise the name is
			// taken relative to the script's folder. An empty FileName throws here, and the catch
			// finishes the step.
			if ( TempFileName[0] == '/' ) {
				TempFileName = TempFileName.Substring(1);
			} else {
				
				// Try Any Folder Of This Script
				if ( Parent.Folder != "" ) {
					TempFileName = Parent.Folder + "/" + TempFileName;
				}
				
			}
			
			
			// Load The Effect
			Src.clip = Resources.Load(TempFileName,typeof(AudioClip)) as AudioClip;
			// A missing clip is only logged; Play is still called.
			if ( Src.clip == null ) {
				Debug.LogError ( "Unable To Play " + TempFileName );
			}
			
			// Play
			Src.Play();
			
		} catch {
			Finished();
		}
		
		
		base.Begin();
	}
	
	
	public override void Skip( )
	{
		// Clean Up The Audio Source
		Src.Stop();
		
		// Created ensures only a source this step added is destroyed, and only once across Skip,
		// OnUpdate and Cleanup.
		if ( Created ) {
			Object.Destroy ( Src );
		}
		
		Created = false;
		
		base.Skip();
	}
	
	
	public override void OnUpdate( )
	{
		if ( !Src.isPlaying ) {
			
			
			// Clean Up The Audio Source
			if ( Created ) {
				Object.Destroy ( Src );
			}
			
			Created = false;
			
			// Complete
			Finished();
		}
	}
	
	
	public override void Cleanup()
	{
		// Clean Up The Audio Source
		if ( Created) {
			Object.Destroy ( Src );
		}
		
		Created = false;
	}
}
