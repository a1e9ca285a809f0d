/*
 * Base UI hook whose virtual methods do nothing and report zero height, for subclasses to
 * override.
 */
using UnityEngine;

public class AdditionalUIData : MonoBehaviour
{
	public virtual float DrawIt(GUIStyle St)
	{
		return 0;
	}
	
	public virtual void Activate()
	{
	}
	
	public virtual void Cancel()
	{
	}
	
	public virtual float TotalHeight()
	{
		return 0;
	}
}
