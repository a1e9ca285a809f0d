/*
 * An interaction that toggles a shared property between an on value and an off value. When the
 * target has the clip, the toggle waits for the clip to finish. The menu label, Name, always
 * offers the opposite action. Interact starts the clip, and Update watches it and applies the
 * toggle at the end. If playing fails, the toggle happens at once.
 */
using UnityEngine;

public class Switch : Interaction
{
	/// <summary>
	/// Remembers the connected name so Update can reconnect when VariableName is changed at
	/// runtime.
	/// </summary>
	string OldVariableName = string.Empty;
	public string VariableName = string.Empty;
	public GameObject Target;
	public AnimationClip Anim;
	public bool AnimationTurnsOff = true;
	bool WasAnimating = false;
	AnimationState State;
	public string SwitchOnText = "Turn On";
	public string SwitchOnValue = "1";
	public string SwitchOffText = "Turn Off";
	public string SwitchOffValue = "0";
	private SharedProperty SwitchValue;
	
	void Start()
	{
		if (Target==null)
		{
			Target = this.gameObject;
		}

		SwitchValue = InteractionSystem.Connect(this.gameObject, VariableName);
		OldVariableName = VariableName;
		if (SwitchValue==null)
		{
			// An unknown variable is logged, and base.Start is then skipped for this switch.
			Debug.LogError("Switch Function - Invalid Variable : "+VariableName);
		}
		else
		{
			string State = SwitchValue.Value;
			// An empty value counts as off, so the first label offers SwitchOnText.
			if (State==string.Empty || State==SwitchOffValue)
			{
				this.Name = SwitchOnText;
			}
			else
			{
				this.Name = SwitchOffText;
			}
		
			base.Start();
		}
	}
	
	public override void Interact(Interactor I)
	{
		WasAnimating = false;
		
		// Any exception while starting the clip, such as a missing Animation component or clip,
		// falls through to an immediate toggle.
		try
		{
			Target.GetComponent<Animation>().Play(Anim.name);
			State = Target.GetComponent<Animation>()[Anim.name];

			// AnimationTurnsOff decides the direction. By default, turning on plays the clip
			// backward from its end and turning off plays it forward.
			if (SwitchValue.Value==SwitchOffValue)
			{
				if (AnimationTurnsOff==false)
				{
					State.time = 0;
					State.speed = 1.0f;
				}
				else
				{
					State.normalizedTime = 1.0f;
					State.speed = -1.0f;
				}
			}
			else
			{
				if (AnimationTurnsOff==false)
				{
					State.normalizedTime = 1.0f;
					State.speed = -1.0f;
				}
				else
				{
					State.time = 0;
					State.speed = 1.0f;
				}
			}
			
			Running = true;
		}
		catch
		{
			if (SwitchValue.Value==SwitchOffValue)
			{
				this.Name = SwitchOffText;
				SwitchValue.Set(SwitchOnValue,true);
				State = null;
			}
			else
			{
				this.Name = SwitchOnText;
				SwitchValue.Set(SwitchOffValue,true);
				State = null;
			}
			Running = false;
		}
	}
	
	void Update()
	{
		// Nothing is watched until Interact has started a clip.
		if (State==null)
		{
			return;
		}

		if (VariableName!=OldVariableName)
		{
			if (SwitchValue!=null)
			{
				SwitchValue.Unsubscribe(this.gameObject);
			}
			SwitchValue = InteractionSystem.Connect(this.gameObject, VariableName);
			OldVariableName = VariableName;
		}

		// The toggle is applied only after normalizedTime has been positive and then drops to zero
		// or below.
		if (State.normalizedTime>0)
		{
			if (WasAnimating==false)
			{
				WasAnimating = true;
			}
		}
		else
		{
			if (WasAnimating)
			{
				// Drop out on animation ended..
				if (SwitchValue.Value==SwitchOffValue)
				{
					this.Name = SwitchOffText;
					SwitchValue.Set(SwitchOnValue,true);
					State = null;
				}
				else
				{
					this.Name = SwitchOnText;
					SwitchValue.Set(SwitchOffValue,true);
					State = null;
				}
				Running = false;
			}
		}
	}
}
