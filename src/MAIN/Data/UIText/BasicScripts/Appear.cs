/*
 * Toggles a target object between shown and hidden. The state is kept in a named shared property
 * as AppearValue or DisappearValue, and the menu label as AppearText or DisappearText. Interact
 * plays the clip forwards or backwards; when showing, it first enables the target tree and parents
 * it under this object. Update waits for the clip to end, then flips the property and the label,
 * and after hiding it disables the tree. AnimationTurnsOff swaps the direction used for each
 * transition.
 */
using UnityEngine;
using System;

public class Appear : Interaction
{
    public String VariableName = String.Empty;
    public bool AnimationTurnsOff = true;
    public String AppearText = "Turn On";
    public String AppearValue = "1";
    public String DisappearText = "Turn Off";
    public String DisappearValue = "0";

    public GameObject Target;
    public AnimationClip Anim;
    private SharedProperty Prop;

    private bool WasAnimating = false;
    private AnimationState State;


    void Start()
    {
        if (Target == null) Target = gameObject;
        Prop = InteractionSystem.Connect(gameObject, VariableName);
        String Val = Prop.Value;
        // An empty or DisappearValue property counts as hidden, so the label offers AppearText.
        if ((Val == String.Empty) || (Val == DisappearValue))
        {
            Name = AppearText;
        }
        else
        {
            Name = DisappearText;
        }
        // Links the inherited condition properties once the label is set.
        base.Start();
    }


    public override void Interact(Interactor I)
    {
        WasAnimating = false;
        Target.GetComponent<Animation>().Play(Anim.name);
        State = Target.GetComponent<Animation>()[Anim.name];
        if (Prop.Value == AppearValue)
        {
            if (!AnimationTurnsOff)
            {
                State.time = 0.0f;
                State.speed = 1.0f;
            }
            else
            {
                State.normalizedTime = 1.0f;
                State.speed = -1.0f;
            }
        }
        else
        {
            Activate(Target, true);
            Target.transform.parent = gameObject.transform;
            Debug.Log("Setting Parent!");
            if (!AnimationTurnsOff)
            {
                State.normalizedTime = 1.0f;
                State.speed = -1.0f;
            }
            else
            {
                State.time = 0.0f;
                State.speed = 1.0f;
            }
        }
    }

    /// <summary>
    /// Recurses into the children before setting the object itself, so the whole subtree ends in
    /// the same state.
    /// </summary>
    private void Activate(GameObject GO, bool en)
    {
        for (int i = 0; i < GO.transform.childCount; i++)
        {
            Activate(GO.transform.GetChild(i).gameObject, en);
        }
        GO.active = en;
    }

    void Update()
    {
        if (State == null) return;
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
                // The property changes only here, after the clip ends, so a DisappearValue still
                // present means a showing transition has just finished.
                if (Prop.Value == DisappearValue)
                {
                    Name = DisappearText;
                    Prop.Set(AppearValue);
                    State = null;
                }
                else
                {
                    Name = AppearText;
                    Prop.Set(DisappearValue);
                    State = null;
                    Activate(Target, false);
                }
                Running = false;
            }
        }
    }
}
