using UnityEngine;
using UnityEngine.UI;

public class GloveController : MonoBehaviour {
	public GameObject GloveModeButton;
	public float Deadzone = 0.1f;
	public float Lockzone = 0.5f;
	public bool Track = false;
	private bool WasLockdown = false;
	public bool LockDown = false;
	public bool Unlock = false;
	public float ScrollAmount = 0.0f;
	private Gyroscope gyro;
	// Use this for initialization
	void Start () {
		//Check if device supports gyroscope
		if (!SystemInfo.supportsGyroscope) {
			//Log an error message
			Debug.LogError ("ERROR: This device does not support a gyroscope.");
			if (GloveModeButton != null) {
				Button b = GloveModeButton.GetComponent<Button> ();
				b.interactable = false;
			}

		}
		//If the device does support gyroscope get the gyroscope component
		else {
			gyro = Input.gyro;
			gyro.enabled = true;
			Debug.LogWarning ("This device has a gyroscope - Tilt Mode is enabled");
			
		}

	}

	// Update is called once per frame
	void Update () {
		// Outputs are reset every frame, so LockDown, Unlock and ScrollAmount hold only for the
		// frame that set them.
		ScrollAmount = 0.0f;
		LockDown = false;
		Unlock = false;
		//Don't bother if we're not tracking or there is no gyro
		if (gyro != null && Track) {
			Quaternion q = gyro.attitude;
			Vector3 axis;
			float angle;
			q.ToAngleAxis (out angle, out axis);

			float fg = Mathf.Abs (gyro.gravity.x);
			// Tilt inside Deadzone does nothing, and tilt beyond Lockzone locks or unlocks instead
			// of scrolling.
			if(fg > Deadzone) {
				if(fg > Lockzone) {
					if(gyro.gravity.x > 0.0f) {
						Unlock = true;
					} else {
						LockDown = true;
					}
				} else {
					// Maps tilt between the zones onto 0..1. With the defaults 0.1 and 0.5, a
					// gravity.x of 0.3 gives 0.5.
					ScrollAmount = (fg - Deadzone) / (Lockzone - Deadzone);
					if(gyro.gravity.x < 0.0f) { // change scroll direction
						ScrollAmount = -ScrollAmount;
					}
				}
			}
		}
	}
}
