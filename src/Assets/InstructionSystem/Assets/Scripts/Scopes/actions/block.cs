/*
 * Blocking step that holds the script until no other step in the parent's active list is still
 * running, then calls SkipAhead and finishes. Persistent and completed steps are ignored.
 */
using UnityEngine;

public class block : ScriptStep
{
    public override void Begin()
    {
        Blocking = true;
    }

    public override void OnUpdate()
    {
        int ActiveOut = 0;
        for (int i = 0; i < Parent.Active.Count; i++)
        {
            if (Parent.Active[i] != this && !Parent.Active[i].Persistent && !Parent.Active[i].Complete)
            {
                ActiveOut++;
                // One pending step is enough to keep waiting, so the scan stops at the first one
                // found.
                break;
            }
        }

        if (ActiveOut == 0)
        {
            Blocking = false;
            Parent.SkipAhead();
            Finished();
        }
    }
}
