/*
 * Keeps GloveController.Track in step with the saved TwistModeEnabled preference. It shows the
 * Tracking or NotTracking sprite on this object's Image and flips both the flag and the saved
 * value when pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class GloveToggle : MonoBehaviour {
	public GloveController Ctrl;
	public Sprite NotTracking;
	public Sprite Tracking;
	// Use this for initialization
	void Start () {
		// When the preference has never been saved, it defaults to 0, so tracking starts off.
		int TrackingSetting = PlayerPrefs.GetInt("TwistModeEnabled", 0);
		if (TrackingSetting == 1) {
			Ctrl.Track = true;
		}
		else {
			Ctrl.Track = false;
		}
		if (Ctrl.Track) {
			Button iButton = this.gameObject.GetComponent<Button>();
			Image iIcon = this.gameObject.GetComponent<Image>();
			iIcon.sprite = Tracking;
		}
		else {
			Button iButton = this.gameObject.GetComponent<Button>();
			Image iIcon = this.gameObject.GetComponent<Image>();
			iIcon.sprite = NotTracking;
		}
	}
	
	public void ToggleGloveMode() {
		if (Ctrl.Track) {
			Ctrl.Track = false;
			Button iButton = this.gameObject.GetComponent<Button>();
			Image iIcon = this.gameObject.GetComponent<Image>();
			iIcon.sprite = NotTracking;
			// The new state is saved at once, so the next Start restores it.
			PlayerPrefs.SetInt("TwistModeEnabled", 0);
		}
		else {
			Ctrl.Track = true;
			Button iButton = this.gameObject.GetComponent<Button>();
			Image iIcon = this.gameObject.GetComponent<Image>();
			iIcon.sprite = Tracking;
			PlayerPrefs.SetInt("TwistModeEnabled", 1);

		}
	}
}
