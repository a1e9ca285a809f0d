using UnityEngine;
using UnityEngine.UI;


public class OnScreenKeyboard : MonoBehaviour 
{
	// For Closing The Keyboard At The Netx Dialog
	float CloseTimer = -1;
	float LastOpen = -1;
	
	VirtualKeyboard	Kb	= new VirtualKeyboard();
	
	public void Open( )
	{
		#if UNITY_IPHONE
		#elif UNITY_ANDROID
		Debug.Log ( "Trying To Open On-Screen Keyboard" );
		LastOpen = Time.time;
		
		Kb.ShowOnScreenKeyboard();
		#endif
	}
	
	public void Close( )
	{
		Debug.Log ( "Triggering Close on OSK" );
		
		// Wait For The Next UI To Load Before Closing
		CloseTimer = Time.time - 0.1f;
	}

	
	public void Update( )
	{
		// Auto Close
		if ( ( Time.time - CloseTimer ) > 1.1f ) {
			
			if ( LastOpen < CloseTimer ) {
				Debug.Log ( "Trying To Hide On-Screen Keyboard" );
				
				#if UNITY_IPHONE
				
				#elif UNITY_ANDROID
				Kb.HideOnScreenKeyboard();
				
				#endif
			}
			CloseTimer = -1;
		}
		

		
	}
	
}
