/*
 * Looks up the named object among inactive objects, activates it and every descendant, then
 * finishes at once.
 */
using UnityEngine;

public class activate : ScriptStep
{
    public string Target = "";

    public override void Begin()
    {
        GameObject TargetObject = Parent.GetInactiveObjectByName(Target);

        Activate(TargetObject);

        Finished();
    }

    void Activate(GameObject GO)
    {
        // Depth first: each child subtree is activated before its parent.
        for (int i = 0; i < GO.transform.GetChildCount(); i++)
        {
            Activate(GO.transform.GetChild(i).gameObject);
        }

        GO.active = true;
    }

    void Deactivate(GameObject GO)
    {
        for (int i = 0; i < GO.transform.GetChildCount(); i++)
        {
            Deactivate(GO.transform.GetChild(i).gameObject);
        }

        GO.active = false;
    }
}
