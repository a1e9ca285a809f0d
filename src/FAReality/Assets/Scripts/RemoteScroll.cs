/*
 * Scrolls ScrollRegion by tilt each frame. For example, with ScrollAmount 0.5, Sensitivity 0.3 and
 * a 0.02 s frame, the normalized position moves 0.003.
 */
using UnityEngine;
using UnityEngine.UI;

public class RemoteScroll : MonoBehaviour {
	public ScrollRect ScrollRegion;
	public GloveController Controller;
	public float Sensitivity = 0.3f;
	
	// Update is called once per frame
	void Update () {
		if (Controller.Track && Controller.ScrollAmount != 0.0f) {
			ScrollRegion.verticalNormalizedPosition = ScrollRegion.verticalNormalizedPosition + Time.deltaTime * Sensitivity * Controller.ScrollAmount;
		}
	}
}
