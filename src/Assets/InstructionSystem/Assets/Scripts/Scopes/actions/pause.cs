/*
 * Blocking step that finishes once the time string, parsed as seconds, has passed. Input cannot
 * cut it short.
 */
using UnityEngine;

public class pause : ScriptStep
{
    public string time = "1";

    private float EndTime;

    public override void Begin()
    {
        EndTime = Time.time + float.Parse(time);
        Blocking = true;
    }
    
    public override void OnUpdate()
    {
        if (Time.time > EndTime)
        {
            Blocking = false;
            Finished();
        }
    }
}
