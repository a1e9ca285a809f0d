/*
 * Shows a property's state both as a material colour and through a legacy animation clip. When the
 * value differs from VarValue, the clip plays forward. When the value equals VarValue, it plays
 * backward. A colour change that arrives while the clip is wound forward is delayed. The clip is
 * first reversed, and Update then applies the queued colour and plays the clip forward again.
 */
using UnityEngine;

[System.Serializable]
public class StateColorStages
{
	public string Value;
	public Color Color;
}

public class StateColorAnimation : MonoBehaviour,ISharedPropertyUser
{
	public StateColorStages[] States;

	public GameObject Target;
	public AnimationClip Anim;
	/// <summary>
	/// True while the clip is wound forward, meaning the value is not VarValue.
	/// </summary>
	bool State = false;
	/// <summary>
	/// Set when a colour must wait for the reverse play to finish. Update consumes it.
	/// </summary>
	bool NextColorWhenDone = false;
	Color NextColor = Color.white;
	
	private SharedProperty Prop;
	public string VarName = string.Empty;
	public string VarValue = string.Empty;
	public float WindDownSpeed = 1.0f;
	public float WindUpSpeed = 1.0f;
	public string MaterialProperty = string.Empty;
	
	void Start()
	{
		if (Target==null)
		{
			Target = this.gameObject;
		}
		
		Prop = InteractionSystem.Depend(this.gameObject, this, VarName);

		PropertyUpdated();
	}

	void Update()
	{
		if (Prop==null)
		{
			Prop = InteractionSystem.Depend(this.gameObject, this, VarName);
			PropertyUpdated();
		}

		if (NextColorWhenDone)
		{
			// Waits for the reverse play to stop before swapping colours, so the colour changes
			// while the clip sits at its start.
			if (Target.GetComponent<Animation>().isPlaying==false)
			{
				// The colour goes to this object's renderer, while the animation may run on a
				// different Target.
				this.GetComponent<Renderer>().material.SetColor(MaterialProperty,NextColor);
				Target.GetComponent<Animation>().Play(Anim.name);
				Target.GetComponent<Animation>()[Anim.name].time = 0;
				Target.GetComponent<Animation>()[Anim.name].speed = WindDownSpeed;
				NextColorWhenDone = false;
			}
		}
	}
	
	public void PropertyUpdated()
	{
		if (Prop==null) return;

		// The first matching stage decides the colour. If the clip is wound down, the colour is
		// applied at once. Otherwise it is queued behind a reverse play.
		foreach (StateColorStages S in States)
		{
			if (Prop.Value==S.Value)
			{
				if (State==false)
				{
					this.GetComponent<Renderer>().material.SetColor(MaterialProperty,S.Color);
				}
				else
				{
					NextColorWhenDone = true;
					NextColor = S.Color;

					Target.GetComponent<Animation>().Play(Anim.name);
					Target.GetComponent<Animation>()[Anim.name].normalizedTime = 1.0f;
					Target.GetComponent<Animation>()[Anim.name].speed = -WindUpSpeed;
				}
				break;
			}
		}

		// Runs after the colour step. Going from VarValue to any other value winds the clip down.
		// Returning to VarValue winds it up and drops any queued colour.
		if (Prop.Value!=VarValue)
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
				Target.GetComponent<Animation>().Play(Anim.name);
				Target.GetComponent<Animation>()[Anim.name].normalizedTime = 1.0f;
				Target.GetComponent<Animation>()[Anim.name].speed = -WindUpSpeed;
				State = false;
				NextColorWhenDone = false;
			}
		}
	}
}
