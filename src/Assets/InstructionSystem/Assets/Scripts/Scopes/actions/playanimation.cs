/*
 * Plays a named clip on the named object at Speed: forward from the start when Speed is positive,
 * backward from the end otherwise. It finishes once the clip's normalized time has moved off 0 and
 * come back to it. An inactive target is activated for the run, and Reset deactivates it again.
 * When the target is the main camera, Begin starts camera control, and Cleanup ends it if that
 * call returned true.
 */
using UnityEngine;

public class playanimation : ScriptStep
{
    public string Target;

    public string AnimationName;

    public float Speed = 1;

    GameObject TargetObject;

    AnimationState Anim;

    bool WasActive = true;

    bool CameraPhysics;

    /// <summary>
    /// State 0 waits for playback to advance. State 1 waits for the time to return to 0.
    /// </summary>
    int State;

    public override void Begin()
    {
        TargetObject = Parent.GetObjectByName(Target);

        if (TargetObject == null)
        {
            Debug.LogWarning("Object '" + Target + "' Could Not Be Found");
            Finished();
            return;
        }

        if (!TargetObject.active)
        {
            TargetObject.active = true;
            WasActive = false;
        }

        if (TargetObject == Camera.main.gameObject)
        {
            CameraPhysics = ControlSystem.StartControl();
        }


        try
        {
            // Any failure in getting or starting the clip, such as a missing Animation component,
            // lands in the catch, which logs and finishes.
            Anim = TargetObject.GetComponent<Animation>()[AnimationName];
            Anim.normalizedSpeed = Speed;
            if(Speed > 0)
            {
                Anim.normalizedTime = 0;
            }
            else
            {
                Anim.normalizedTime = 1;
            }
            TargetObject.GetComponent<Animation>().Play(AnimationName);
            // The normalized time is set again after Play, so the chosen start point holds.
            Anim.speed = Speed;
            
            if (Speed > 0)
            {
                Anim.normalizedTime = 0;
            }
            else
            {
                Anim.normalizedTime = 1;
            }
        }
        catch
        {
            Debug.LogError("Unable To Start Animation!");
            Finished();
        }

        base.Begin();
    }

    public override void Skip()
    {
        Anim.normalizedTime = 1;
        base.Skip();
    }

    public override void Reset()
    {
        if (Anim == null) { return; }
        // Reset plays backward from just past the start, back toward 0.
        Anim.normalizedTime = 0.05f;
        Anim.normalizedSpeed = -1;
        TargetObject.GetComponent<Animation>().Play(AnimationName);
        if (!WasActive) { TargetObject.active = false; }
        base.Reset();
    }

    public override void OnUpdate()
    {
        if (State == 0 && Anim.normalizedTime > 0) { State = 1; }
        if (State == 1 && Anim.normalizedTime == 0) { Finished(); }
    }

    public override void Cleanup()
    {
        if (TargetObject == Camera.main.gameObject && CameraPhysics)
        {
            ControlSystem.EndControl();
        }
    }
}
