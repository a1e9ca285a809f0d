/*
 * Moves this object toward Target across the horizontal plane each frame. It also turns the object
 * from its starting rotation to Target's rotation, in step with the distance covered. The
 * ControlSystem lock is held for the whole move. The first Update after enabling records the start
 * state. Near the end the object snaps into place, the lock is released and the component disables
 * itself, so enabling it again starts a new move.
 */
using UnityEngine;

public class MoveTo : MonoBehaviour 
{

	public float Speed = 5.0f;
		
	public float RotarySpeed = 60.0f;
		
	public GameObject NotifyWhenDone;
		
	public Transform Target;

    public bool ScaleRotationToDistance = true;

    public bool ScaleSpeedToDistance = true;

	Quaternion FromQuat;

	float StartTime;

	float TotalDistance;

    public bool WasLookActive = true;
    public bool WasMovementActive = true;
		
	/// <summary>
	/// True means the next Update is the first frame of a new move, so the start rotation and start
	/// distance must be recorded.
	/// </summary>
	bool MLActive = true;

	// Update is called once per frame
	void Update () 
	{
			if (MLActive)
			{
                ControlSystem.LockControl(this.gameObject);

				FromQuat = this.transform.localRotation;
				// -1 marks the start distance as not yet measured. It is filled in from the first
				// distance reading below.
				TotalDistance = -1;
				MLActive = false;
				
			}

		Vector3 dist;
				
		// If Target is missing, reading its position throws. The lock is then released and this
		// component destroys itself.
		try { dist = this.transform.position-Target.position;  }
		catch { ControlSystem.UnlockControl(this.gameObject); GameObject.Destroy(this); return; }
		dist.y = 0;
		
		float mag = dist.magnitude;
		if (TotalDistance == -1)
		{
			TotalDistance = Mathf.Abs(mag);
		}
		float tempSpeed = Speed;
		if (ScaleSpeedToDistance)
		{
			// With scaling on, speed is distance plus one, so the object slows as it closes in.
			// For example, at 4 units away it moves 5 units per second.
			tempSpeed = mag+1;

		}
		
		if (Mathf.Abs(mag) > 0.01)
		{		
			dist.Normalize();
			dist*= tempSpeed;	
			dist*= Time.deltaTime;
			this.transform.localPosition-= dist;
				
		}
		else
		{
			this.transform.position = Target.position;
		}
				
		// Fraction of the start distance already covered. For example, a start of 10 and a current
		// 2.5 gives 0.75.
		float lerp = (TotalDistance - mag)/TotalDistance;
				
		if (lerp < 0.98) 
		{
            this.transform.rotation = Quaternion.Slerp(FromQuat, Target.rotation, lerp);
		}
		else
		{
			this.transform.rotation = Target.rotation;

            ControlSystem.UnlockControl(this.gameObject);

			MLActive = true;
            this.enabled = false;
		}
	}
}
