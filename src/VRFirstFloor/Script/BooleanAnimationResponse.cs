/*
 * Drives two Animator booleans from a shared property. "1" sets BooleanName and "^" sets
 * UnknownName. Any other value clears both. The property is looked up in Start and, while still
 * missing, again on each frame.
 */
using UnityEngine;

public class BooleanAnimationResponse : MonoBehaviour,ISharedPropertyUser
{
	public string PropertyName;
	public string BooleanName;
	public string UnknownName = "Unknown";

	SharedProperty SP;

	void Start()
	{
		SP = InteractionSystem.DependAlways(this.gameObject, this, PropertyName);
		PropertyUpdated();
	}

	void Update()
	{
		// Keeps retrying until the property exists, then applies its current value once.
		if (SP==null)
		{
			SP = InteractionSystem.DependAlways(this.gameObject, this, PropertyName);
			PropertyUpdated();
		}
	}
	
	public void PropertyUpdated()
	{
		if (SP==null) return;

		Animator A = this.GetComponent<Animator>();

		bool On = false;
		// Only the exact string "1" counts as on, so "^" turns BooleanName off and UnknownName on.
		if (SP.Value=="1")
		{
			On = true;
		}

		A.SetBool(BooleanName,On);

		if (SP.Value=="^")
		{
			A.SetBool(UnknownName,true);
		}
		else
		{
			A.SetBool(UnknownName,false);
		}
	}
}
