using UnityEngine;

public class rotatecamera : ScriptStep
{
	public string Target;
	public string Duration = "1";
	
	private float RealDuration = 1;
	
	private Quaternion InitialRotation;
	private Quaternion FinalRotation;
	
	private float StartTime;
	
	public override void Begin( )
	{
		// Find The Target
		GameObject Obj = Parent.GetObjectByName ( Target );
		
		// Save The Initial Rotation
		InitialRotation = Camera.main.transform.rotation;
		
		// Find What The Final Rotation Is And Then Set To Begin Rotation
		Camera.main.transform.LookAt ( Obj.transform );
		// LookAt only works out the end rotation; the camera is then restored so the turn starts
		// where it was.
		FinalRotation = Camera.main.transform.rotation;
		Camera.main.transform.rotation = InitialRotation;
		
		// Parse Duration
		RealDuration = float.Parse ( Duration );
		
		// Start Time
		StartTime = Time.time;
	}
	
	
	public override void Skip( )
	{
		// Jump To End Rotation
		Camera.main.transform.rotation = FinalRotation;
		
		base.Skip();
	}
	
	public override void OnUpdate( )
	{
		// With Duration "2" and 0.5 s elapsed, t = 0.25.
		float t = ( Time.time - StartTime ) / RealDuration;
		
		if ( t > 1 ) {
			Camera.main.transform.rotation = FinalRotation;
			Finished();
		}
		
		// Slerp clamps t to 1, so this keeps the final rotation once finished.
		Camera.main.transform.rotation = Quaternion.Slerp(InitialRotation,FinalRotation, t);
	}
}
