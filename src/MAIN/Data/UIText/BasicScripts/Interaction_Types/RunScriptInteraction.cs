/*
 * Menu action that starts the named script through ScriptSystem, passing "Intro" as the second
 * argument, with CameraControl off and CameraReturn set to leave. It stays running until Update
 * sees the script stop playing.
 */
using UnityEngine;

// Start A Script
public class RunScriptInteraction : Interaction
{
    private ScriptSystem Current;
    public string ScriptName = string.Empty;

    public void Update()
    {
        if (Running && Current != null && !Current.Playing)
        {
            Running = false;
        }
    }

    public override void Interact(Interactor I)
    {
        Current = ScriptSystem.RunScript(ScriptName, "Intro", DataCore.GetCore(), null);
        Current.CameraControl = false;
        Current.CameraReturn = ScriptSystem.CameraOnFinish.leave;
        Running = true;
    }
}
