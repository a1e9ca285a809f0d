/*
 * Base for menu actions offered on an object, each gated by conditions on shared properties. A
 * condition compares a property's value with a stored string: as text for equal and notequal, and
 * as parsed floats for the ordering types. Action says whether all, any or none of the conditions
 * must hold. Start links each condition property to this object, and subclasses implement Interact
 * and set Running while a started action lasts.
 */
using UnityEngine;
using System;

[Serializable] public class InteractionLink
{
    public enum ComparisonType
    {
        equal,
        notequal,
        greater,
        greaterequal,
        less,
        lessequal
    }


    public String Variable;
    public String Value;
    public ComparisonType Comparison;

    public SharedProperty Prop;
}

public abstract class Interaction : MonoBehaviour
{
    public InteractionLink[] Conditions;

    public enum ConditionType
    {
        all,
        any,
        none,
        /// <summary>
        /// isReady never succeeds for this rule unless the condition list is empty. Interactor
        /// keeps the first ready such interaction as a fallback, shown only when nothing else is
        /// offered.
        /// </summary>
        remaining
    }
    public ConditionType Action;

    /// <summary>
    /// Interactor counts the interactions reporting this flag to decide when to rebuild its lists.
    /// </summary>
    protected bool Running = false;

    public abstract void Interact(Interactor I);
    public String Name = String.Empty;

    public bool isRunning()
    {
        return Running;
    }


    public void Start()
    {
        if (Conditions == null) return;
        for (int i = 0; i < Conditions.Length; i++)
        {
            Conditions[i].Prop = InteractionSystem.Link(gameObject, Conditions[i].Variable);
        }
    }


    public virtual bool isReady()
    {
        if (!enabled) return false;     // It's disabled, so back out...

        if (Conditions.Length == 0) return true;        // No Conditions, might not be a good idea...

        int conS = 0;
        foreach (InteractionLink il in Conditions)
        {
            bool Success = true;
            if (il.Prop == null)
            {
                il.Prop = InteractionSystem.Link(gameObject, il.Variable);
                if (il.Prop == null)
                {
                    Debug.Log("Unable To Find Property " + il.Variable);
                    // A property that is still missing is skipped without counting as a success.
                    // Under all the result is then false, while any and none judge only the
                    // remaining conditions.
                    continue;
                }
            }


            switch (il.Comparison)
            {
                case InteractionLink.ComparisonType.equal:
                    {
                        if (il.Value != il.Prop.Value) Success = false;
                        break;
                    }
                case InteractionLink.ComparisonType.notequal:
                    {
                        if (il.Value == il.Prop.Value) Success = false;
                        break;
                    }
                case InteractionLink.ComparisonType.greater:
                    {
                        if (float.Parse(il.Prop.Value) <= float.Parse(il.Value)) Success = false;
                        break;
                    }
                case InteractionLink.ComparisonType.greaterequal:
                    {
                        if (float.Parse(il.Prop.Value) < float.Parse(il.Value)) Success = false;
                        break;
                    }
                case InteractionLink.ComparisonType.less:
                    {
                        if (float.Parse(il.Prop.Value) >= float.Parse(il.Value)) Success = false;
                        break;
                    }
                case InteractionLink.ComparisonType.lessequal:
                    {
                        if (float.Parse(il.Prop.Value) > float.Parse(il.Value)) Success = false;
                        break;
                    }
            }

            // any returns at the first success, while all and none compare the final count. For
            // example, three conditions with two successes give conS = 2, which fails both.
            if (Action == ConditionType.any && Success) return true;
            if (Success) conS++;
        }

        if (Action == ConditionType.all && conS == Conditions.Length) return true;
        if (Action == ConditionType.none && conS == 0) return true;
        return false;
    }

}
