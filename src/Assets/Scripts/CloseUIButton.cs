/*
 * Logs a message and quits the application when CloseUp is called.
 */
using UnityEngine;

public class CloseUIButton : MonoBehaviour {

	public void CloseUp()
	{
		Debug.Log("Closing Application!");
	Application.Quit();
	}
}
