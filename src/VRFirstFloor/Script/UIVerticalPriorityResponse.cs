/*
 * Raises or lowers this object's priority in a UIVerticalManager from a shared property. Any value
 * other than "0" sets priority and shows the object, and "0" clears priority. The property is
 * looked up in Start and retried each frame until found.
 */
using UnityEngine;

public class UIVerticalPriorityResponse : MonoBehaviour,ISharedPropertyUser
{
	public UIVerticalManager Manager;
	public string PropertyName;
	
	SharedProperty SP;
	
	void Start()
	{
		SP = InteractionSystem.DependAlways(this.gameObject, this, PropertyName);
		PropertyUpdated();
	}
	
	void Update()
	{
		if (SP==null)
		{
			SP = InteractionSystem.DependAlways(this.gameObject, this, PropertyName);
			PropertyUpdated();
		}
	}
	
	public void PropertyUpdated()
	{
		// Exceptions are swallowed, including the null SP on the first call before the property is
		// found.
		try
		{
			if (SP.Value!="0")
			{
				Manager.SetPriority(this.gameObject,true);
				Manager.Show(this.gameObject);
			}
			else
			{
				Manager.SetPriority(this.gameObject,false);
			}
		}
		catch
		{
		}
	}
}
