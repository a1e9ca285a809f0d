/*
 * Derives one shared property from others. Each condition pairs a property with an expected
 * string, and Comparison combines the matches to pick ValueIfTrue or ValueIfFalse. Start connects
 * to the output and subscribes as a reader to each input, so nothing is evaluated until an input
 * changes and calls PropertyUpdated.
 */
using UnityEngine;
using System;

[Serializable] public class BasicCondition
{
    public String Variable;
    public String Value;
    public SharedProperty Property;
}

public class BasicLogic : MonoBehaviour, ISharedPropertyUser
{
    public enum Expression
    {
        and,
        or,
        nor,
        xor
    }


    public String VariableName = String.Empty;
    public String ValueIfTrue = String.Empty;
    public String ValueIfFalse = String.Empty;

    public BasicCondition[] Conditions;
    public Expression Comparison;

    /// <summary>
    /// When false, a failed evaluation leaves the output as it was.
    /// </summary>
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
            bool isAny = false;
            bool isAll = true;
            bool isNone = true;

            // One pass records whether every condition matched, at least one matched, or none
            // matched.
            foreach (BasicCondition BC in Conditions)
            {
                if (BC.Property.Value != BC.Value)
                {
                    isAll = false;
                }
                else
                {
                    isAny = true;
                    isNone = false;
                }
            }

            bool Success = false;
            switch (Comparison)
            {
                case Expression.and:
                    { if (isAll) Success = true; break; }
                case Expression.or:
                    { if (isAny) Success = true; break; }
                case Expression.nor:
                    { if (isNone) Success = true; break; }
                // Succeeds when some but not all conditions match: with two conditions, one match
                // succeeds and two matches fail.
                case Expression.xor:
                    { if (isAny) if (!isAll) Success = true; break; }
            }

            if (Success)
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
