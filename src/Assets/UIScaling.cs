/*
 * Derives a GUI scale from screen DPI relative to 160, multiplied by ZoomLevel, and reports the
 * screen size in scaled units. Scale also sets GUI.matrix, while ScaleDetail only computes.
 */
using UnityEngine;

public class ScaleDetails {
	public float Scaling=1;
    public float ScreenWidth = Screen.width;
    public float ScreenHeight = Screen.height;

    public float Offset(float Off) {
        return Off / Scaling;
    }
}


public class UIScaling {
    public static float ZoomLevel = 1;

	static UIScaling() {
		ZoomLevel = 1;
		if (PlayerPrefs.HasKey("ZoomLevel")) {
			ZoomLevel = PlayerPrefs.GetFloat("ZoomLevel");
			if (ZoomLevel<1)
				ZoomLevel = 1;
			if (ZoomLevel>10)
				ZoomLevel = 10;
		}
        // This assignment follows the PlayerPrefs read, so ZoomLevel starts at 1 whatever value is
        // stored.
        ZoomLevel = 1.0f;
	}
	public static ScaleDetails Scale(float xbase, float ybase) {
		ScaleDetails SD = new ScaleDetails();
		// At 320 dpi the factor is 2, so a 1080-pixel-wide screen reports a ScreenWidth of 540. A
		// dpi of 0 falls back to 1.
		float sca = Screen.dpi / 160.0f;
		if (Screen.dpi == 0)
			sca = 1;
		sca *= ZoomLevel;
		// Translating to (xbase, ybase), scaling, and translating back makes the scale pivot on
		// that point.
		GUI.matrix = Matrix4x4.TRS(new Vector3(xbase, ybase, 0), Quaternion.identity, new Vector3(1, 1, 1));
		GUI.matrix *= Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(sca,sca,1));
		GUI.matrix *= Matrix4x4.TRS(new Vector3(-xbase, -ybase, 0), Quaternion.identity, new Vector3(1, 1, 1));
		SD.Scaling = sca;
		SD.ScreenWidth = Screen.width / sca;
		SD.ScreenHeight = Screen.height / sca;
		return SD;
	}

	public static ScaleDetails ScaleDetail() {
		ScaleDetails SD = new ScaleDetails();
		float sca = Screen.dpi / 160.0f;
		if (Screen.dpi == 0)
			sca = 1;
		sca *= ZoomLevel;
		SD.Scaling = sca;
		SD.ScreenWidth = Screen.width / sca;
		SD.ScreenHeight = Screen.height / sca;
		return SD;
	}

    /// <summary>
    /// pointer is in screen pixels, while xoffset and width are in scaled units. With Scaling 2,
    /// xoffset 10, width 100 and pointer 120, the result is (120 − 20) / 200 = 0.5.
    /// </summary>
    public static float SliderBarPercentage(ScaleDetails SD, float xoffset, float width, float pointer) {
        return (pointer - xoffset * SD.Scaling) / (width * SD.Scaling);
    }

}
