/*
 * Sets the named object inactive, or logs an error if it is not found, then finishes at once.
 */
using UnityEngine;

public class disable : ScriptStep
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
            TargetObject.active = false;
        }

        Finished();
    }
}
