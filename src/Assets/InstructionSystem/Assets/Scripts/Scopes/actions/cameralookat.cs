/*
 * Turns the main camera over Timing seconds from its current rotation to face the named object,
 * eased with SmoothStep.
 */
using UnityEngine;

public class cameralookat : ScriptStep
{
    public string Target;

    public float Timing = 2.0f;

    private Quaternion Start;

    private Quaternion End;

    private float StartTime;

    private Camera Cam;

    public override void Begin()
    {
        Start = Camera.main.transform.rotation;
        GameObject TargetObject = Parent.Get(Target);
        Cam = Camera.main;
        // LookAt is used only to compute the end rotation. The start rotation is put back on the
        // next lines so the turn can be animated.
        Cam.transform.LookAt(TargetObject.transform);
        End = Cam.transform.rotation;
        Cam.transform.rotation = Start;
        StartTime = Time.time;
    }

    public override void OnUpdate()
    {
        float Completion = (Time.time - StartTime) / Timing;
        // SmoothStep clamps at 1, so the last frame lands exactly on End.
        if (Completion > 1) { Finished(); }

        Cam.transform.rotation = Quaternion.Slerp(Start, End, Mathf.SmoothStep(0, 1, Completion));
    }

    public override void Reset()
    {
        Cam.transform.rotation = Start;
    }

    public override void Skip()
    {
        Cam.transform.rotation = End;
    }
}
