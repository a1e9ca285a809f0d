/*
 * Spins this object about one local axis at a speed taken from a numeric shared variable.
 * PropertyUpdated converts the value once per change, and Update applies it each frame scaled by
 * the frame time.
 */
using UnityEngine;

public class RotationSpeedResponse : MonoBehaviour,ISharedPropertyUser
{
	private SharedVariable Prop;
	private float Speed;
	public enum RotationAxis
	{
		x,
		y,
		z
	}
	public RotationAxis Axis = RotationAxis.y;
	public string VarName = string.Empty;
	
	void Start()
	{
		Prop = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, VarName);
		PropertyUpdated();
	}
	
	void Update()
	{
		if (Axis==RotationAxis.y)
		{
			transform.Rotate(0, Speed*Time.deltaTime, 0);
		}
		if (Axis==RotationAxis.x)
		{
			transform.Rotate(Speed*Time.deltaTime, 0, 0);
		}
		if (Axis==RotationAxis.z)
		{
			transform.Rotate(0, 0, Speed*Time.deltaTime);
		}
	}
	
	public void PropertyUpdated()
	{
		float temp = float.Parse(Prop.Value);
		// Treats the value as turns per minute. "30" gives 30/60*360 = 180 degrees per second.
		Speed = ((temp)/60)*360.0f;
	}
}
