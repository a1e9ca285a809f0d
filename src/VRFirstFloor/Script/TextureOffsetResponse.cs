/*
 * Scrolls this object's main texture vertically to follow a numeric shared variable.
 * PropertyUpdated sets a new target, and Update eases toward it over ResponseTime seconds. The
 * vertical offset is the eased value plus the fixed Offset.
 */
using UnityEngine;
        
public class TextureOffsetResponse : MonoBehaviour,ISharedPropertyUser {

	public float Offset = 0.0f;
	float frm = 0.0f;
	float Perc = 0.0f;
	private SharedVariable Prop;
	private float Speed;
	public string VarName = string.Empty;
	public float ResponseTime = 0.5f;
	private float Tm = -1;
	private float vl = -1;
	
	void Start()
	{
		Prop = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, VarName);
		PropertyUpdated();
	}
	
	void Update()
	{
		if (Prop==null)
		{
			Prop = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, VarName);
			PropertyUpdated();
		}

		// Tm is -1 while idle, so the material is touched only during a transition.
		if (Tm!=-1)
		{
			// With ResponseTime 0.5, 0.25 s into a move p is 0.5. Past 1 it is clamped and the
			// move ends.
			float p = (Time.time-Tm)/ResponseTime;
			if (p>1.0f)
			{
				p = 1.0f;
				Tm = -1;
			}

			Perc = Mathf.SmoothStep(frm,vl,p);

			GetComponent<Renderer>().material.mainTextureOffset = new Vector2(0.0f, Perc+Offset);
		}
	}
	
	public void PropertyUpdated()
	{
		if (Prop==null) return;

		float temp = 0;
		// Values that do not parse are ignored and leave the current target in place.
		if (float.TryParse(Prop.Value, out temp))
		{
			// With Minimum 0 and Maximum 200, "50" gives a target of 0.25.
			float Input = (temp-Prop.Minimum)/(Prop.Maximum-Prop.Minimum);
			if (Input!=vl)
			{
				// Starting from the current eased position lets a new value interrupt a move
				// without a jump.
				frm = Perc;
				vl = Input;
				Tm = Time.time;
			}
		}
	}

}
