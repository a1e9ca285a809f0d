/*
 * When connected, hides this object if the server's version setting, defaulting to 0.9.7, is lower
 * than TargetVersion.
 */
using UnityEngine;

public class OnlyForVersion : MonoBehaviour {

	public string TargetVersion = "0.9.8";
	// Use this for initialization
	void Start () {
		ARDIServer S = DataCore.GetCore().GetComponent<ARDIServer>();
		if (S.Connected)
		{
			string Vers = S.GetSetting("version","0.9.7");
			if (new System.Version(Vers).CompareTo(new System.Version(TargetVersion))<0) // Less Than
			{
				gameObject.SetActive(false);
			}
		}
	}
}
