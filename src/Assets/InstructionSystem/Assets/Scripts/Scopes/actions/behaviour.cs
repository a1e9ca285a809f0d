/*
 * Sets the enabled flag on every MonoBehaviour of the named object whose runtime type name equals
 * Script, then finishes. If the object is missing, it only logs an error.
 */
using UnityEngine;
using System;

public class behaviour : ScriptStep
{
    public string Target;

    public string Script;

    public string Enable;
    
    public override void Begin()
    {
        GameObject TargetObject = Parent.GetObjectByName(Target);

        if (TargetObject == null)
        {
            Debug.LogError("Could Not Find Target Object");
        }
        else
        {
            MonoBehaviour[] Behaviours = TargetObject.GetComponents<MonoBehaviour>();

            foreach (MonoBehaviour B in Behaviours)
            {
                if (B.GetType().Name == Script)
                {
                    // Only the exact strings "true" or "yes" enable. Any other value, including
                    // null, disables.
                    if (Enable == "true" || Enable == "yes")
                    {
                        B.enabled = true;
                    }
                    else
                    {
                        B.enabled = false;
                    }
                }
            }
        }

        Finished();
    }
}
