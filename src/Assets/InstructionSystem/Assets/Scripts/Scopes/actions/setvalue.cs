/*
 * Sets a property on the named object from the string Value through BindingReflectionOptions. The
 * previous value is kept as a string and written back in Cleanup. If the object or property is
 * missing, the step finishes without changing anything.
 */
using UnityEngine;

public class setvalue : ScriptStep
{
    protected BindingReflectionOptions T;
    public string Target = "";
    public string Property = "";
    public string Value = "";

    private string OldValue = "";

    public override void Begin()
    {
        GameObject GO = Parent.GetObjectByName(Target);
        if (GO == null)
        {
            Finished();
            return;
        }

        T = BindingReflectionOptions.Get(GO, Property);
        if (T == null) { Finished(); return; }

        OldValue = T.GetValue();

        T.SetValue(Value);

        Finished();
    }

    public override void Cleanup()
    {
        // T is null when Begin stopped early, so nothing is restored.
        if (T != null) { T.SetValue(OldValue); }
    }
}
