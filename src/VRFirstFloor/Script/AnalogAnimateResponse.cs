/*
 * Scrubs a legacy animation clip to a point set by a numeric shared variable instead of playing
 * it. Start connects to the variable, starts the clip, then calls PropertyUpdated. That call, and
 * each later change, maps the value onto the clip's normalized time and freezes it there.
 */
using UnityEngine;

public class AnalogAnimateResponse : MonoBehaviour,ISharedPropertyUser
{
	public AnimationClip Anim;
	public bool Reverse = false;
	AnimationState ActiveAnim;

	
	private SharedVariable Prop;
	public string VarName = string.Empty;

	void Start()
	{
		Prop = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, VarName);
		
		this.gameObject.GetComponent<Animation>().Play(Anim.name);
		ActiveAnim = this.gameObject.GetComponent<Animation>()[Anim.name];
		ActiveAnim.speed = 1.0f;
		ActiveAnim.normalizedTime = 0.0f;

		PropertyUpdated();
	}
	
	public void PropertyUpdated()
	{
		float temp = float.Parse(Prop.Value);
		// Scales the value into 0..1 by the variable's range. With Minimum 0 and Maximum 100, "25"
		// gives 0.25. With Reverse set, the clip is placed at 0.75.
		float perc = (temp-Prop.Minimum)/(Prop.Maximum-Prop.Minimum);

		// Zero speed holds the clip at the chosen frame, so the pose follows only the property.
		ActiveAnim.speed = 0.0f;

		if (Reverse)
		{
			ActiveAnim.normalizedTime = 1.0f-perc;
		}
		else
		{
			ActiveAnim.normalizedTime = perc;
		}
	}
}
