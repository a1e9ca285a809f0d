/*
 * Turns the object named Obj over Timing seconds to face the object named Target, eased with
 * SmoothStep. If either object is missing, it logs and finishes without turning.
 */
using UnityEngine;

public class lookat : ScriptStep
{
    public string Target;

    public string Obj;

    public float Timing = 2.0f;

    private Quaternion Start;

    private Quaternion End;

    private float StartTime;

    private GameObject Ob;

    public override void Begin()
    {
        Debug.Log("Looking At " + Target);
        GameObject TargetObject = Parent.GetObjectByName(Target);
        if (TargetObject == null) { Debug.Log("Can't Find The Object!"); Finished(); return; }
        Ob = Parent.GetObjectByName(Obj);
        if (Ob == null) { Debug.Log("Can't Find The Object!"); Finished(); return; }
        // LookAt supplies the end rotation, and then the start is restored so the turn animates
        // from it.
        Start = Ob.transform.rotation;
        Ob.transform.LookAt(TargetObject.transform);
        End = Ob.transform.rotation;
        Ob.transform.rotation = Start;
        StartTime = Time.time;
    }

    public override void OnUpdate()
    {
        float Completion = (Time.time - StartTime) / Timing;
        // SmoothStep clamps at 1, so the final frame sets the rotation exactly to End.
        if (Completion > 1) { Finished(); }

        Ob.transform.rotation = Quaternion.Slerp(Start, End, Mathf.SmoothStep(0, 1, Completion));
    }

    public override void Reset()
    {
        // Ob is null when Begin stopped early, and then there is nothing to restore.
        if (Ob != null) { Ob.transform.rotation = Start; }
    }

    public override void Skip()
    {
        Ob.transform.rotation = End;
    }
}
