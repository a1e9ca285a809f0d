/*
 * Sets the named object active, or logs an error if it is not found, then finishes at once.
 */
using UnityEngine;

public class enable : ScriptStep
{
    public string Target;

    public string AndChildren;

    public override void Begin()
    {
        GameObject TargetObject = Parent.GetObjectByName(Target);

        if (TargetObject == null)
        {
            Debug.LogError("Could Not Find Target Object");
        }
        else
        {
            TargetObject.active = true;
        }

        Finished();
    }
}
