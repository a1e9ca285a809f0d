/*
 * Moves the object named Target over Timing seconds to the position of the object named To plus
 * Offset, easing each axis with SmoothStep. Reset returns the object to where it started, and Skip
 * puts it at the end.
 */
using UnityEngine;

public class moveobject : ScriptStep
{
    public string Target;

    public string To;

    public string Offset = "";

    public float Timing = 2.0f;

    private Vector3 Start;

    private Vector3 End;

    private GameObject Ob;

    private float StartTime;

    public override void Begin()
    {
        Ob = Parent.GetObjectByName(Target);
        Start = Ob.transform.position;
        
        GameObject TargetObject = Parent.GetObjectByName(To);

        // An empty Offset gives (1,1,1). Otherwise Offset is parsed as "x,y,z".
        Vector3 Offv = new Vector3(1, 1, 1);

        if (Offset != "")
        {
            string[] Parts = Offset.Split(new char[] { ',' });
            Offv = new Vector3(float.Parse(Parts[0]), float.Parse(Parts[1]), float.Parse(Parts[2]));
        }

        End = TargetObject.transform.position + Offv;

        Debug.Log("Moving To " + End);

        StartTime = Time.time;
    }

    public override void OnUpdate()
    {
        float Completion = (Time.time - StartTime) / Timing;
        // Once past 1, the object snaps to End and the step finishes. SmoothStep clamps, so the
        // assignment below also yields End.
        if (Completion > 1)
        {
            Ob.transform.position = End;
            Finished(); 
        }

        Ob.transform.position = new Vector3(
            Mathf.SmoothStep(Start.x, End.x, Completion),
            Mathf.SmoothStep(Start.y, End.y, Completion),
            Mathf.SmoothStep(Start.z, End.z, Completion));
    }

    public override void Reset()
    {
        Ob.transform.position = Start;
    }

    public override void Skip()
    {
        Ob.transform.position = End;
    }
}
