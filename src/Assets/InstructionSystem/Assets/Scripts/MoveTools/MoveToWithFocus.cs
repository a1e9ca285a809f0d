/*
 * Glides this object to Target over a time set by distance and MovementSpeed, facing LookAtTarget
 * the whole way and never coming closer to it than MinRange. Meanwhile the main camera turns from
 * its old rotation toward that facing. Go starts the move and takes the control lock. Update
 * drives the move while StartTime is not -1, and Finish releases the lock.
 */
using UnityEngine;

public class MoveToWithFocus : MonoBehaviour 
{
		public Transform Target;
		public Transform LookAtTarget;
		public float MinRange = 0.5f;
		float StartTime = -1;
		float TotalTime;
	public float MovementSpeed = 2;
		Vector3 OriginPosition;
		Quaternion InitialRotation;
		Quaternion FinalRotation;
		
		bool Rotating = false;
	bool WasLookEnabled = true;
		
	public void Go()
	{
		WasLookEnabled = true;

        ControlSystem.LockControl(this.gameObject);
		
		OriginPosition = this.transform.position;
		InitialRotation = Camera.main.transform.rotation;
		Camera.main.transform.LookAt(LookAtTarget);
		Rotating = true;
		StartTime = Time.time;
		
		// Duration in seconds. For example, 6 units at speed 2 takes 3 seconds.
		TotalTime = (Target.position - this.transform.position).magnitude/MovementSpeed;
	}
	
	void Finish()
	{
        ControlSystem.UnlockControl(this.gameObject);

        StartTime = -1;
	}

	// Update is called once per frame
	void Update () 
	{
		if (StartTime != -1)
		{
			float Progress = (Time.time - StartTime)/TotalTime;
			// When Progress reaches 1, Finish sets StartTime to -1 so later frames do nothing.
			// This frame still places the object exactly at Target.
			if (Progress >= 1) {Progress = 1; Finish();}
			
			this.transform.position = new Vector3(
			Mathf.SmoothStep(OriginPosition.x, Target.position.x, Progress),
			Mathf.SmoothStep(OriginPosition.y, Target.position.y, Progress),
			Mathf.SmoothStep(OriginPosition.z, Target.position.z, Progress));
				
			Vector3 D1 = this.transform.position - LookAtTarget.position;
				float Mag = D1.magnitude;
				// Inside MinRange, the offset from LookAtTarget is stretched to MinRange length.
				// For example, 0.25 away with MinRange 0.5 doubles the offset.
				if (Mag < MinRange)
				{
					float X = MinRange/Mag;
					
					this.transform.position-= D1;
					this.transform.position+= (D1)*X;
				}
			
				this.transform.LookAt(LookAtTarget);
				FinalRotation = this.transform.rotation;
			
				if (Rotating)
				{
					// The camera turn uses elapsed seconds directly, so it follows a one-second
					// curve whatever TotalTime is.
					float Amount = Mathf.SmoothStep(0,1,(Time.time-StartTime));
					if (Amount > 1) 
					{
						Camera.main.transform.rotation = FinalRotation;
						Rotating = false;
					}
					Camera.main.transform.rotation = Quaternion.Slerp(InitialRotation, FinalRotation, Amount);
				}
				
				
				
		}
	}
	

}
