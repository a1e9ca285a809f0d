/*
 * A shared variable that mirrors another one named by Parent. Start copies the parent's format,
 * range and current value, and as a subscribed reader it copies the value again on every parent
 * change. Trace turns a property's full name into its parent's name when that property is a
 * dependent variable, and returns the name unchanged otherwise.
 */
using System;
using UnityEngine;

public class DependentVariable : SharedVariable, ISharedPropertyUser
{
    public String Parent;

    private SharedVariable ParVar;

    public static string Trace(string Real)
    {
        try
        {
            SharedProperty P = InteractionSystem.GetProp(Real);
            DependentVariable DV = (DependentVariable)P;
            if (DV != null)
            {
                return DV.Parent;
            }
        }
        catch  { }
        return Real;
    }

    void Start()
    {
        ParVar = (SharedVariable)InteractionSystem.Depend(gameObject, this, Parent);
        Format = ParVar.Format;
        Minimum = ParVar.Minimum;
        Maximum = ParVar.Maximum;
        Set(ParVar.Value, true);
    }

    public string AsString()
    {
        if ((Format == null) || (Format == String.Empty))
        {
            return Value;
        }
        else
        {
            if ((Format[0] == '|'))              // Select One Of Several Strings...
            {
                string[] Vals = Format.Split('|');
                for (int i = 1; i < Vals.Length; i++)
                {
                    string[] Data = Vals[i].Split('=');
                    if (Data.Length > 1)
                    {
                        if (Value == Data[0])
                        {
                            return Data[1];
                        }
                    }
                }
                return "Unknown";
            }
            else
            {
                try
                {
                    // Unlike SharedVariable.AsString, a numeric value is first rounded to a
                    // whole-number string, so "3.6" with format "{0} V" gives "4 V".
                    float r = float.Parse(Value);
                    return String.Format(Format, String.Format("{0:0}", r));
                }
                catch
                {
                    return String.Format(Format, Value);
                }
            }
        }
    }


    public void PropertyUpdated()
    {
        Set(ParVar.Value, true);
    }
 
    


}
