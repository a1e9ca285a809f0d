/*
 * Turns GloveController tilt flags into lock changes. It calls Toggle only when the lock state
 * differs from what the tilt asks for, so a held tilt does not flip the lock back and forth.
 */
using UnityEngine;

public class RemoteLock : MonoBehaviour {
	public GloveController Controller;
	public ToggleLock Toggle;
	
	// Update is called once per frame
	void Update () {
		if (Controller.Track) {
			if (Controller.LockDown) {
				if(!Toggle.Locked) {
					Toggle.Toggle ();
				}
			}
			if(Controller.Unlock) {
				if(Toggle.Locked) {
					Toggle.Toggle ();
				}
			}
		}
	}
}
