/*
 * Applies one named option to the parent script, then finishes. "leaveall" turns off cleanup at
 * the end, "nocameralock" gives up camera control, and "noreturn" leaves the camera where it ends.
 * Other names change nothing.
 */
using UnityEngine;

public class option : ScriptStep
{
    public string name;

    public override void Begin()
    {
        if (name == "leaveall")
        {
            Parent.CleanupAtEnd = false;
        }

        if (name == "nocameralock")
        {
            // Control is unlocked only if the parent held it.
            if (Parent.CameraControl) { ControlSystem.UnlockControl(Parent.gameObject); }
            Parent.CameraControl = false;
        }

        if (name == "noreturn")
        {
            Parent.CameraReturn = ScriptSystem.CameraOnFinish.leave;
        }

        Blocking = false;
		Finished ();
    }
}
