/*
 * An interaction that can run a script, set a shared property, then run a second script, in that
 * order. Interact starts whichever stage comes first. Update polls the running script and moves to
 * the next stage when it stops playing. Running, from the Interaction base, stays true until the
 * last stage ends.
 */
using UnityEngine;

public class ScriptAndSet : Interaction
{
	public string Before = string.Empty;
	public string After = string.Empty;
	public string Variable = string.Empty;
	public string Value = string.Empty;
	private SharedProperty Prop;
	private int Stage = 0;
	ScriptSystem Current;

	public override void Interact(Interactor I)
	{
		if (Variable!=string.Empty)
		{
			// The property is connected on each interaction, so a changed Variable name takes
			// effect the next time.
			Prop = InteractionSystem.Connect(this.gameObject, Variable);
		}

		if (Before!=string.Empty)
		{
			Stage = 0;
			// The Before text is wrapped in script tags. Camera control is turned off and the
			// camera is left where the script puts it.
			Current = ScriptSystem.RunScript("<script>"+Before+"</script>");
			Current.CameraControl = false;
			Current.CameraReturn = ScriptSystem.CameraOnFinish.leave;
			Running = true;
		}
		else
		{
			// Without a Before script, the value is set at once and only the After script, if any,
			// is run.
			if (Prop!=null)
			{
				Prop.Set(Value, true);
			}

			if (After!=string.Empty)
			{
				Stage = 1;
				Current = ScriptSystem.RunScript("<script>"+After+"</script>");
				Current.CameraControl = false;
				Current.CameraReturn = ScriptSystem.CameraOnFinish.leave;
				Running = true;
			}
		}
	}

	public void Update()
	{
		if (Running)
		{
			if (Current!=null && !Current.Playing)
			{
				Current = null;

				// Stage 0 means the Before script just finished. The value is set and then the
				// After script starts. Stage 1 means the last script is done.
				if (Stage==0)
				{
					if (Prop!=null)
					{
						Prop.Set(Value,true);
					}

					Stage = 1;
					if (After!=string.Empty)
					{
						Current = ScriptSystem.RunScript("<script>"+After+"</script>");
						Current.CameraControl = false;
						Current.CameraReturn = ScriptSystem.CameraOnFinish.leave;
					}
					else
					{
						Running = false;
					}
				}
				else
				{
					Running = false;
				}
			}
		}
	}
}
