/*
 * Flies the main camera to a point at Offset from the named object while turning it to face that
 * object. Begin records the camera's original pose and the destination. OnUpdate turns the camera
 * over one second and moves it over a time set by the distance, both eased with SmoothStep, and
 * finishes once both times have passed. Reset puts the camera back only when the parent script
 * restores the camera on finish.
 */
using UnityEngine;

public class movecamera : ScriptStep
{
    public string Target = "";

    public string Offset = "1,0,0";

    GameObject CameraTarget;

    GameObject TargetObject;

    private Vector3 OriginalCameraPos;

    private Quaternion OriginalCameraOrientation;

    private Vector3 TargetCameraPos;

    private Quaternion TargetCameraOrientation;

    private float TotalTravelTime = -1;

    private float TotalTurnTime = -1;

    private float StartTime = -1;

    public override void Begin()
    {
        TargetObject = Parent.GetObjectByName(Target);

        if (TargetObject == null)
        {
            Debug.LogWarning("Instruction System: Camera Target Object Not Found");
            Finished();
            return;
        }

        OriginalCameraPos = Camera.main.transform.position;
        OriginalCameraOrientation = Camera.main.transform.rotation;

        Vector3 Offv = new Vector3(1, 1, 1);

        // Offset is read as "x,y,z" and needs three numeric parts. An empty Offset keeps (1,1,1).
        if (Offset != "")
        {
            string[] Parts = Offset.Split(new char[] { ',' });
            Offv = new Vector3(float.Parse(Parts[0]), float.Parse(Parts[1]), float.Parse(Parts[2]));
        }

        TargetCameraPos = TargetObject.transform.position + Offv;
        TargetCameraOrientation = Quaternion.LookRotation(TargetObject.transform.position - TargetCameraPos);

        StartTime = Time.time;

        // These are absolute end times, not durations. Travel takes 0.4 seconds per unit, so a
        // camera 5 units away arrives 2 seconds after the start. The turn always ends 1 second
        // after the start.
        TotalTravelTime = Time.time + ((TargetCameraPos - OriginalCameraPos).magnitude) * 0.4f;
        TotalTurnTime = Time.time + 1f;
    }



    public override void OnUpdate()
    {
        if(Time.time > TotalTravelTime && Time.time > TotalTurnTime)
        {
            Finished();
        }

        // Rotation Portion //
        float Completion = (Time.time - StartTime) / (TotalTurnTime - StartTime);
        // After one second the camera simply looks at the object each frame.
        if (Completion > 1) 
        {
            Camera.main.transform.LookAt(TargetObject.transform.position, new Vector3(0,1,0));
        }
        else
        {
            Quaternion Start = Camera.main.transform.rotation;
            // Each frame, LookAt gives the current facing rotation, so the camera follows the
            // object if it moves. The slerp then blends from the original orientation toward it.
            Camera.main.transform.LookAt(TargetObject.transform.position, new Vector3(0,1,0));
            Camera.main.transform.rotation = Quaternion.Slerp(OriginalCameraOrientation, Camera.main.transform.rotation, Mathf.SmoothStep(0, 1, Completion));
        }

        // Position Portion //
        Completion = (Time.time - StartTime) / (TotalTravelTime - StartTime);
        if (Completion > 1)
        {
            Camera.main.transform.position = TargetCameraPos;
        }
        else
        {
            // Position is eased with SmoothStep between the start and the destination.
            Camera.main.transform.position = Vector3.Lerp(OriginalCameraPos, TargetCameraPos, Mathf.SmoothStep(0, 1, Completion));
        }
    }

    public override void Skip()
    {
        // Only the position jumps. The rotation is left as it is.
        Camera.main.transform.position = TargetCameraPos;
    }

    public override void Reset()
    {
        // A null TargetObject means Begin ended early, so no original pose was saved.
        if (TargetObject != null && Parent.CameraReturn == ScriptSystem.CameraOnFinish.restore)
        {
            Camera.main.transform.position = OriginalCameraPos;
            Camera.main.transform.rotation = OriginalCameraOrientation;
        }
    }

    public override void Cleanup()
    {
        Object.Destroy(CameraTarget);
        base.Cleanup();
    }
}
