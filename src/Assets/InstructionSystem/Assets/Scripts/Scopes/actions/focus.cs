/*
 * Sets the parent's focused object by a scene-wide name search, or clears it for an empty name or
 * "none", then finishes.
 */
using UnityEngine;

public class focus : ScriptStep
{
    public string Target;

    public override void Begin()
    {
        if (Target == "" || Target == "none") { Parent.FocusedObject = null; Finished(); return; }
        Parent.FocusedObject = GameObject.Find(Target);
        if (Parent.FocusedObject == null) { Debug.LogWarning("Instruction System: Focus Object '" + Target + "' Not Found"); }
        Finished();
    }
}
