/*
 * Activates the object named Obj and all its descendants, places it at Offset from the object
 * named Target, turns it to face that object, then finishes.
 */
using UnityEngine;

public class pointer : ScriptStep
{
    public string Target;
    public string Obj;
    public string Offset = "";

    private Quaternion Start;

    private Quaternion End;

    public override void Begin()
    {
        // The names cross over: TargetObject is the pointer, looked up by Obj, and FromObject is
        // what it points at, looked up by Target.
        GameObject TargetObject = Parent.GetObjectByName(Obj);
        GameObject FromObject = Parent.GetObjectByName(Target);

        Activate(TargetObject);

        Vector3 Offv = new Vector3(1, 1, 1);

        // An empty Offset gives (1,1,1). Otherwise it is parsed as "x,y,z" and needs three numeric
        // parts.
        if (Offset != "")
        {
            string[] Parts = Offset.Split(new char[] { ',' });
            Offv = new Vector3(float.Parse(Parts[0]), float.Parse(Parts[1]), float.Parse(Parts[2]));
        }

        TargetObject.transform.position = FromObject.transform.position + Offv;

        TargetObject.transform.LookAt(FromObject.transform);

        Finished();
    }

    void Activate(GameObject GO)
    {
        for (int i = 0; i < GO.transform.GetChildCount(); i++)
        {
            Activate(GO.transform.GetChild(i).gameObject);
        }

        GO.active = true;
    }

    void Deactivate(GameObject GO)
    {
        for (int i = 0; i < GO.transform.GetChildCount(); i++)
        {
            Deactivate(GO.transform.GetChild(i).gameObject);
        }

        GO.active = false;
    }
}
