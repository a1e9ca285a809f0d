/*
 * Writes ValueIfTrue to a named shared property when every condition property equals its expected
 * string, and ValueIfFalse otherwise unless SetIfFalse is off. Start subscribes it as a reader of
 * each condition property, so PropertyUpdated re-evaluates on each change.
 */
using UnityEngine;
using System;

public class CalculatedSharedProperty : MonoBehaviour, ISharedPropertyUser
{
    public String VariableName = String.Empty;
    public String ValueIfTrue = String.Empty;
    public String ValueIfFalse = String.Empty;

    public BasicCondition[] Conditions;

    public bool SetIfFalse = true;

    private SharedProperty Prop;


    void Start()
    {
        Prop = InteractionSystem.Connect(gameObject, VariableName);
        for (int i = 0; i < Conditions.Length; i++)
        {
            Conditions[i].Property = InteractionSystem.Depend(gameObject, this, Conditions[i].Variable);
        }
    }



    // Performs The Evaluation When Triggered
    public void PropertyUpdated()
    {
        if (Conditions != null)
        {

            bool isAll = true;

            // Stops at the first mismatch; an empty condition list counts as all matching.
            foreach (BasicCondition BC in Conditions)
            {
                if (BC.Property.Value != BC.Value)
                {
                    isAll = false;
                    break;
                }
            }

            if (isAll)
            {
                Prop.Set(ValueIfTrue);
            }
            else
            {
                if (SetIfFalse) Prop.Set(ValueIfFalse);
            }
        }
    }

}
