/*
 * Finishes at once and lets its children run only when the parent's value for key a equals b.
 */
using UnityEngine;

public class ifequal : ScriptStep
{
    public string a;

    public string b;
    
    public override void Begin()
    {
        Finished();
    }

    public override bool AllowChildren()
    {
        if (Parent.GetValue(a) == b)
        {
            return true;
        }
        return false;
    }
}
