/*
 * Simulates a scan through MultiTagger. An empty ARDIID takes the marker path with ID; any other
 * value takes the markerless path with ARDIID.
 */
using UnityEngine;

public class PerformFakeScan : MonoBehaviour {
	public int ID;
	public string ARDIID = string.Empty;
	public void FakeScan() {
		if (ARDIID == string.Empty) {
			Debug.Log ("Marker-Based Scan");
			MultiTagger.FalseScanMarker (ID);
		} else {
			Debug.Log ("Markerless Scan");
			MultiTagger.FalseScanID(ARDIID);
		}
	}
}
