using UnityEngine;

/// <summary>
/// Reports changes in the base readiness check to subclasses through StatusChanged, and never shows
/// up as a menu item.
/// </summary>
public abstract class ComplexResponse : Interaction, ISharedPropertyUser
{
    private bool WasActive;

    // This method is called when the status goes TRUE / FALSE
    // It allows this response to update custom variables (leds?) and
    // to start/stop playing scripts ...
    public abstract void StatusChanged(bool f);

 
    // We don't want to be placed as a menu item, so we override...
    public override bool isReady()
    {
        // Real readiness is read through base.isReady, so hiding from menus does not change the
        // tracked status.
        return false;
    }

    public override void Interact(Interactor I)
    {
    }


    // After everything is set up, we can run an additional routine
    public virtual void Init() { }

    void Start()
    {
        foreach (InteractionLink il in Conditions)
        {
            il.Prop = InteractionSystem.Depend(gameObject, this, il.Variable);
        }

        // StatusChanged always runs once at start with the initial state, before Init.
        if (base.isReady())
        {
            WasActive = true;
            StatusChanged(true);
        }
        else
        {
            WasActive = false;
            StatusChanged(false);
        }

        Init();
    }

    public void PropertyUpdated()
    {
        // While disabled, updates are ignored and WasActive is left as it was, so a change made
        // meanwhile is reported at the first update after enabling.
        if (!enabled) return;

        Debug.Log("Subscribed Property Has Been Updated!");

        // StatusChanged fires only on a transition, not on every update.
        if (base.isReady())
        {
            if (!WasActive)
            {
                StatusChanged(true);
            }
            WasActive = true;
        }
        else
        {
            if (WasActive)
            {
                StatusChanged(false);
            }
            WasActive = false;
        }
    }
}
