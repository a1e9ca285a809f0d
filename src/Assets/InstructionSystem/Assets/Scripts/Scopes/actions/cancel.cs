/*
 * Makes the parent script skip ahead, then finishes at once.
 */
using UnityEngine;

public class cancel : ScriptStep
{
    public override void Begin()
    {
        Parent.SkipAhead();
        Finished ();
    }
}
