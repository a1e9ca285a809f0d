/*
 * Plays an optional clip on a target when interacted with, and writes VariableValue into a named
 * shared property once the clip ends, or at once when there is no clip. Interact starts the clip
 * and marks the interaction running, and Update detects when it ends.
 */
using UnityEngine;
using System;

public class AnimateAndSet : Interaction
{
    public String VariableName = String.Empty;
    public String VariableValue = String.Empty;
    public GameObject Target;
    public AnimationClip Anim;
    private SharedProperty Prop;

    private bool WasAnimating = false;
    private AnimationState State;

    void Start()
    {
        if (Target == null) Target = gameObject;
        Prop = InteractionSystem.Link(gameObject, VariableName);
    }

    public override void Interact(Interactor I)
    {
        WasAnimating = false;
        if (Anim != null)
        {
            Target.GetComponent<Animation>().Play(Anim.name);
            State = Target.GetComponent<Animation>()[Anim.name];
            Running = true;
        }
        else
        {
            Prop.Set(VariableValue);
        }
    }

    void Update()
    {
        if (State == null) return;
        // Normalized time above zero means the clip is playing. Once it has been seen playing, a
        // return to zero is taken as its end.
        if (State.normalizedTime > 0.0f)
        {
            if (!WasAnimating)
            {
                WasAnimating = true;
            }
        }
        else
        {
            if (WasAnimating)
            {
                Prop.Set(VariableValue);
                State = null;
                Running = false;
            }
        }
    }
}
