/*
 * An interaction that fades the screen to black, sets a shared property while the screen is fully
 * black, then fades back in. Interact starts the sequence, and OnGUI advances Step from 1 through
 * 3 and back to 0.
 */
using UnityEngine;

public class ScreenFade : Interaction
{
	int Step;
	float Timing = -1;
	public string VariableName = string.Empty;
	public string VariableValue = string.Empty;
	public Texture2D Black;
	public bool AndBackAgain = true;
	private SharedProperty Prop;

	private void Start()
	{
		if (VariableName!=string.Empty)
		{
			// The property is connected only when a name is given. Without one the fade still runs
			// but sets nothing.
			Prop = InteractionSystem.Connect(this.gameObject, VariableName);
		}

		base.Start();
	}

	public override void Interact(Interactor I)
	{
		Timing = Time.time;
		// Step 1 fades out over one second, Step 2 is one fully black frame, Step 3 fades in over
		// one second, and Step 0 is idle.
		Step = 1;
	}

	void OnGUI()
	{
		// Steps are checked from 3 down to 1, so a step set lower in this call is drawn from the
		// next OnGUI call onward.
		if (Step==3)
		{
			float Perc = Time.time-Timing;

			if (Perc>=1.0f)
			{
				Timing = Time.time;
				Perc = 1.0f;
				Step = 0;
			}

			Perc = 1.0f-Perc;

			GUI.color = new Color(1,1,1,Perc);
			GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Black);
			GUI.color = Color.white;
		}

		if (Step==2)
		{
			Step = 3;
			
			GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Black);

			if (Prop!=null)
			{
				// The value is set while the screen is fully covered, so the change happens out of
				// sight.
				Prop.Set(VariableValue,true);
			}
		}

		if (Step==1)
		{
			float Perc = Time.time-Timing;

			if (Perc>=1.0f)
			{
				Step = 2;
				Timing = Time.time;
				Perc = 1.0f;
			}
			
			GUI.color = new Color(1,1,1,Perc);
			GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),Black);
			GUI.color = Color.white;
		}
	}
}
