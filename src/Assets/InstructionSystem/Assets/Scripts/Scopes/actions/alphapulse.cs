/*
 * Persistent step. It gathers every renderer under the named object, then on each update swings
 * their material alpha between 0 and 1, taking Speed seconds per ramp. Finished is called in
 * Begin, so the script moves on while OnUpdate keeps running. MovedOn sets every alpha to 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class alphapulse : ScriptStep
{
    public string Target = null;

    public float Speed = 1;

    private float StartTime = -1;

    private List<GameObject> ObjectList = new List<GameObject>();

    public override void Begin()
    {
        Persistent = true;
        GameObject TargetObject = Parent.GetObjectByName(Target);
        GetChildren(TargetObject);

        StartTime = Time.time;

        Finished();
    }

    public override void OnUpdate()
    {
        bool IsReversing = false;
        // Position within a cycle of 2*Speed seconds. In the second half the alpha ramps down
        // instead of up.
        float ReverseFlip = (Time.time - StartTime) % (Speed * 2);
        if (ReverseFlip > Speed) { IsReversing = true; }
        // For example, with Speed 1 at 1.25 seconds, ReverseFlip is 1.25, which is more than 1, so
        // the step is reversing and alpha 0.25 becomes 0.75.
        float alpha = ((Time.time - StartTime) % Speed) / Speed;
        if (IsReversing) { alpha = 1 - alpha; }
        foreach (GameObject GO in ObjectList)
        {
            Material[] Materials = GO.GetComponent<Renderer>().materials;
            for (int i = 0; i < Materials.Length; i ++)
            {
                Materials[i].color = new Color(Materials[i].color.r, Materials[i].color.g, Materials[i].color.b, alpha);
            }
        }
    }

    void GetChildren(GameObject GO)
    {
        for (int i = 0; i < GO.transform.GetChildCount(); i++)
        {
            GetChildren(GO.transform.GetChild(i).gameObject);
        }
        // Only objects with a renderer are stored, so the loops that use ObjectList call
        // GetComponent<Renderer> without a null check.
        if (GO.GetComponent<Renderer>()!=null && GO.GetComponent<Renderer>().materials!= null)
        {
            ObjectList.Add(GO);
        }
    }

    public override void MovedOn()
    {
        foreach (GameObject GO in ObjectList)
        {
            Material[] Materials = GO.GetComponent<Renderer>().materials;
            for (int i = 0; i < Materials.Length; i++)
            {
                Materials[i].color = new Color(Materials[i].color.r, Materials[i].color.g, Materials[i].color.b, 0);
            }
        }
    }
}
