/*
 * Creates a copy of SubMenuPrefab under InfoParent and resets its local position, rotation and
 * scale, so the copy sits at the parent's origin at unit size.
 */
using UnityEngine;

public class OpenSubMenu : MonoBehaviour {
	public GameObject SubMenuPrefab;
	public GameObject InfoParent;
	public void OpenMenu() {
		Debug.Log ("Attempting To Open Sub Menu!");
		GameObject  m  = GameObject.Instantiate (SubMenuPrefab) as GameObject;
		m.transform.SetParent (InfoParent.transform);
		m.transform.localPosition = Vector3.zero;
		m.transform.localRotation = Quaternion.identity;
		m.transform.localScale = new Vector3 (1, 1, 1);
		m.SetActive (true);
	}
}
