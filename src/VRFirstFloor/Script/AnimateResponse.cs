/*
 * Plays a legacy animation clip forward when a shared property takes a chosen value, and backward
 * when it leaves that value. Start must run first so Target and Prop are set before any change
 * notification arrives.
 */
using UnityEngine;

public class AnimateResponse : MonoBehaviour,ISharedPropertyUser
{
	public GameObject Target;
	public AnimationClip Anim;
	/// <summary>
	/// True once the forward play has started. It keeps repeated notifications with the same result
	/// from restarting the clip.
	/// </summary>
	bool State = false;
	
	private SharedProperty Prop;
	public string VarName = string.Empty;
	public string VarValue = string.Empty;
	public float WindDownSpeed = 1.0f;
	public float WindUpSpeed = 2.0f;
	
	void Start()
	{
		if (Target==null)
		{
			Target = this.gameObject;
		}

		Prop = InteractionSystem.Depend(this.gameObject, this, VarName);
	}
	
	public void PropertyUpdated()
	{
		if (Prop.Value==VarValue)
		{
			if (State==false)
			{
				Target.GetComponent<Animation>().Play(Anim.name);
				Target.GetComponent<Animation>()[Anim.name].time = 0;
				Target.GetComponent<Animation>()[Anim.name].speed = WindDownSpeed;
				State = true;
			}
		}
		else
		{
			if (State==true)
			{			
				// Starting at normalized time 1 with negative speed runs the clip from its end
				// back to its start, at WindUpSpeed.
				Target.GetComponent<Animation>().Play(Anim.name);
				Target.GetComponent<Animation>()[Anim.name].normalizedTime = 1.0f;
				Target.GetComponent<Animation>()[Anim.name].speed = -WindUpSpeed;
				State = false;
			}
		}
	}
}
