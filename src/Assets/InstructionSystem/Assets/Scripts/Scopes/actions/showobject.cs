/*
 * Enables the renderer of the object found by Parent.Get and, when AndChildren is "yes", of every
 * descendant, then finishes. If the object is missing, it logs an error.
 */
using UnityEngine;

public class showobject : ScriptStep
{
    public string Target;

    public string AndChildren = "yes";

    /// <summary>
    /// Recursively enables the renderer of G and of each descendant that has one.
    /// </summary>
    private void ShowChildren(GameObject G)
    {
        if (G.GetComponent<Renderer>() != null)
        {
            G.GetComponent<Renderer>().enabled = true;
        }

        int ChildCount = G.transform.GetChildCount();
        for (int i = 0; i < ChildCount; i++)
        {
            ShowChildren(G.transform.GetChild(i).gameObject);
        }
    }
    
    public override void Begin()
    {
        GameObject TargetObject = Parent.Get(Target);

        if (TargetObject == null)
        {
            Debug.LogError("Could Not Find Target Object");
        }
        else
        {
            if (TargetObject.GetComponent<Renderer>() != null)
            {
                TargetObject.GetComponent<Renderer>().enabled = true;
            }

            // The recursion starts at the target itself, so the target's renderer is set a second
            // time.
            if (AndChildren == "yes") { ShowChildren(TargetObject); }
        }

        Finished();
    }
}
