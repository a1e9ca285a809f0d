/*
 * Destroys its object once Length seconds have passed after SetTimeout; until SetTimeout is
 * called, Update does nothing.
 */
using UnityEngine;

public class SelfDestruct : MonoBehaviour {

	private float Timeout = -1;
	private float Length = 1.0f;
	public void SetTimeout(float F)
	{
		Length = F;
		Timeout = Time.time;
	}


	void Update()
	{
		if (Timeout==-1) return;
		float A = Time.time-Timeout;
		if ((A/Length)>1)
		{
			Destroy(this.gameObject);
		}
	}
}
