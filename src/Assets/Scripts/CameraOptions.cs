/*
 * At start, hides its own object and shows the assigned Closer object, if any.
 */
using UnityEngine;


public class CameraOptions : MonoBehaviour {

	public ARController ARC;

	public GameObject Closer;
	// Use this for initialization
	void Start () 
	{
		this.gameObject.SetActive(false);
		if (Closer!=null) Closer.SetActive(true);
	}
	public void ShowCameraInfo()
	{
	}
}
