/*
 * Moves AR_Mode to its next mode, then shows that mode's label. Any mode other than ident or
 * marker shows "Normal Scan".
 */
using UnityEngine;
using UnityEngine.UI;

public class ScanModeButton : MonoBehaviour {
	public ARMode AR_Mode;
	public Text Txt;
	public void NextScanMode() {
		AR_Mode.Next ();
		string Data = "Normal Scan";
		switch(AR_Mode.CurrentMode) {
		case ARMode.ModeType.ident:
			Data = "Identify Assets";
			break;
		case ARMode.ModeType.marker:
			Data = "Identitfy Markers";
			break;
		}
		Txt.text = Data;
	}
}
