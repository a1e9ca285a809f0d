/*
 * Binds a text value onto a public field or property of a Unity component, found by name through
 * reflection. SetValue resolves the member on its first call and caches the FieldInfo or
 * PropertyInfo. It also records the member's earlier value in ErrorValue and converts the text
 * with GetCompatibleObject before writing. When no member matches, the owning behaviour is
 * disabled and the available member names are logged.
 */
using UnityEngine;
using System.Reflection;

[System.Serializable]
public class BindingDetail
{
    public MonoBehaviour Parent;
    public Component Target;
    public string Property;
    public string ErrorValue = string.Empty;

    public FieldInfo TargetField;
    public PropertyInfo TargetProperty;

    /// <summary>
    /// Converts text to the member type. Strings pass through; float, int and short are parsed,
    /// giving 0 on failure. A bool is true only for yes, on, 1 or true in any case, so "Yes" gives
    /// true and "no" false. Any other type gets the raw string. If the conversion itself throws, as
    /// ToLower does on a null S, an empty string is returned.
    /// </summary>
    public static object GetCompatibleObject(System.Type T, string S)
    {
        try
        {
            if (T == typeof(string))
            {
                return S;
            }

            if (T == typeof(float))
            {
                try
                {
                    return float.Parse(S);
                }
                catch
                {
                    return 0.0f;
                }
            }

            if (T == typeof(int))
            {
                try
                {
                    return int.Parse(S);
                }
                catch
                {
                    return 0;
                }
            }

            if (T == typeof(short))
            {
                try
                {
                    return short.Parse(S);
                }
                catch
                {
                    return (short)0;
                }
            }

            if (T == typeof(bool))
            {
                bool Result = false;
                S = S.ToLower();

                if (S == "yes" || S == "on" || S == "1" || S == "true")
                {
                    Result = true;
                }

                return Result;
            }

            return S;
        }
        catch
        {
        }

        return string.Empty;
    }

    public void SetValue(string S)
    {
        // Both caches are empty on the first call and after a failed lookup. Nothing is cached on
        // failure, so every later call searches again.
        if (TargetField == null && TargetProperty == null)
        {
            // Use Reflection
            System.Type T = Target.GetType();

            FieldInfo[] Fields = T.GetFields();
            bool Found = false;
            foreach (FieldInfo fi in Fields)
            {
                if (fi.Name == Property)
                {
                    Found = true;
                    TargetField = fi;

                    // ErrorValue keeps the member's value from before the first write, unless it
                    // was set beforehand.
                    if (ErrorValue == string.Empty)
                    {
                        ErrorValue = fi.GetValue(Target).ToString();
                    }

                    fi.SetValue(Target, GetCompatibleObject(fi.FieldType, S));
                    break;
                }
            }

            PropertyInfo[] Properties = T.GetProperties();
            foreach (PropertyInfo pi in Properties)
            {
                if (pi.Name == Property)
                {
                    Found = true;
                    TargetProperty = pi;

                    if (ErrorValue == string.Empty)
                    {
                        ErrorValue = pi.GetValue(Target, null).ToString();
                    }

                    pi.SetValue(Target, GetCompatibleObject(pi.PropertyType, S), null);
                    break;
                }
            }

            // Candidates lists every public field name and then every property name, one per line,
            // to show what Property could have been.
            if (!Found)
            {
                Parent.enabled = false;
                string Candidates = string.Empty;

                foreach (FieldInfo fi in Fields)
                {
                    if (Candidates != string.Empty)
                    {
                        Candidates += "\n";
                    }
                    Candidates += fi.Name;
                }
                foreach (PropertyInfo pi in Properties)
                {
                    if (Candidates != string.Empty)
                    {
                        Candidates += "\n";
                    }
                    Candidates += pi.Name;
                }

                Debug.Log("Unable To Find Matching Property - Binding Disabled On " + Parent.gameObject.name);
                Debug.Log("Candidates Are: " + Candidates);
            }
        }
        else
        {
            // When both members were cached, the property is the one written.
            if (TargetProperty != null)
            {
                TargetProperty.SetValue(Target, GetCompatibleObject(TargetProperty.PropertyType, S), null);
            }
            else
            {
                TargetField.SetValue(Target, GetCompatibleObject(TargetField.FieldType, S));
            }
        }
    }
}
