using UnityEngine;
using System;

/// <summary>
/// A latch polled every frame: once OnSetVariable equals OnSetValue, SetValue is written and only
/// the reset condition is watched, and the reverse after that.
/// </summary>
public class SetResetResponse : MonoBehaviour
{
    public String VariableName;

    public String SetValue = String.Empty;  // Will Just Set When Becomes Active If No Animator exists
    public String ResetValue = String.Empty; // Will Just SEt...

    // When To Engage The Animation (Multi-Mode ANDing)
    public String OnSetVariable = String.Empty;
    public String OnSetValue = String.Empty; // On = <this>
    public String OnResetVariable = String.Empty;
    public String OnResetValue = String.Empty; // Off = <This>

    private bool IsSet = false;


    void Update()
    {
        // Only one condition is checked per state, so when both hold the variable switches between
        // SetValue and ResetValue on every frame.
        if (IsSet)  // Could Be Displaying A False
        {
            if (InteractionSystem.GetValue(OnResetVariable) == OnResetValue)
            {
                InteractionSystem.SetValue(VariableName, ResetValue);
                IsSet = false;
            }
        }
        else
        {
            if (InteractionSystem.GetValue(OnSetVariable) == OnSetValue)
            {
                InteractionSystem.SetValue(VariableName, SetValue);
                IsSet = true;
            }
        }
    }
    
}
