/*
 * Blocking step that waits Duration seconds. It ends early while Space or the left mouse button is
 * held.
 */
using UnityEngine;

public class delay : ScriptStep
{
    public string Duration = "0.1";

    float Timing = -1;

    private float Dur = 0.1f;

    public override void Begin()
    {
        Blocking = true;
        Timing = Time.time;
        // If Duration cannot be parsed, the default of 0.1 seconds stays.
        try { Dur = float.Parse(Duration); } catch { }
    }

    public override void Skip()
    {
        Blocking = false;
        Finished();
    }

    public override void OnUpdate()
    {
        if (Time.time - Timing > Dur) { Blocking = false; Finished(); }
        if (Input.GetKey(KeyCode.Space) || Input.GetMouseButton(0)) { Blocking = false; Finished(); }
    }
}
