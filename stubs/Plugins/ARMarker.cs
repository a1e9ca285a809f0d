// Stand-in for ARToolKit for Unity's ARMarker: one trackable marker. The host says whether the camera sees it
// (Visible) and where (TransformationMatrix, in Unity's coordinates). Not ARToolKit's code.
using UnityEngine;

public class ARMarker : MonoBehaviour
{
	public MarkerType MarkerType = MarkerType.SquareBarcode;
	public string Tag = "";

	public int BarcodeID { get; set; }
	public bool Filtered { get; set; }
	public float FilterSampleRate { get; set; }
	public float PatternWidth { get; set; }

	// Host surface: the marker's pose relative to the camera.
	public Matrix4x4 TransformationMatrix { get; set; } = Matrix4x4.identity;

	bool loaded, seen;

	// Host surface: set to say the camera sees it; reads true only once the marker is loaded.
	public bool Visible { get { return loaded && seen; } set { seen = value; } }

	// Registers the marker with the tracker.
	public void Load() { loaded = true; }
}
