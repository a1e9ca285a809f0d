/*
 * Resolves a dotted member path such as "Pos.x" into the field or property at its last segment, so
 * that member can be read and written as text. Get splits the path at the first dot and looks up
 * the segment among public fields, then properties. It then recurses into that member's current
 * value, passing the new instance as Owner. SetValue writes the converted text and then walks the
 * Owner chain, storing changed struct copies back into their containers.
 */
using UnityEngine;
using System.Reflection;

public class BindingReflectionOptions
{
    public FieldInfo Field;
    public PropertyInfo Property;
    public object Parent;
    public BindingReflectionOptions Owner;

    public static BindingReflectionOptions Get(object Obj, string Value, BindingReflectionOptions Owner = null)
    {
        BindingReflectionOptions BRO = new BindingReflectionOptions();
        BRO.Parent = Obj;

        if (Obj is System.ValueType)
        {
            // A copy of a struct member: SetValue writes the changed copy back to its owner
            BRO.Owner = Owner;
        }

        System.Type Type = Obj.GetType();

        string Children = string.Empty;
        // For example, "Pos.x" gives Value "Pos" and Children "x"; the rest of the path, dots
        // included, is handled by the recursive call.
        int Dot = Value.IndexOf(".");
        if (Dot > -1)
        {
            Children = Value.Substring(Dot + 1);
            Value = Value.Substring(0, Dot);
            Debug.LogWarning("Attempting To Locate Member " + Value + " With Children " + Children);
        }

        FieldInfo[] Fields = Type.GetFields();

        foreach (FieldInfo fi in Fields)
        {
            if (fi.Name == Value)
            {
                BRO.Field = fi;
                break;
            }
        }

        if (BRO.Field == null)
        {
            PropertyInfo[] Properties = Type.GetProperties();

            foreach (PropertyInfo pi in Properties)
            {
                if (pi.Name == Value)
                {
                    BRO.Property = pi;
                    break;
                }
            }
        }

        // An unmatched segment at any depth makes the whole lookup return null.
        if (BRO.Field == null && BRO.Property == null)
        {
            return null;
        }

        if (Children != string.Empty)
        {
            if (BRO.Field != null)
            {
                return Get(BRO.Field.GetValue(Obj), Children, BRO);
            }

            return Get(BRO.Property.GetValue(Obj, null), Children, BRO);
        }

        return BRO;
    }

    public static object GetCompatibleObject(System.Type T, string S)
    {
        return BindingDetail.GetCompatibleObject(T, S);
    }

    public string GetValue()
    {
        if (Field != null)
        {
            return Field.GetValue(Parent).ToString();
        }

        return Property.GetValue(Parent, null).ToString();
    }

    public void SetValue(string S)
    {
        if (Field != null)
        {
            Field.SetValue(Parent, GetCompatibleObject(Field.FieldType, S));
        }
        else
        {
            Property.SetValue(Parent, GetCompatibleObject(Property.PropertyType, S), null);
        }

        // Trace for "Pos.x" with Pos a Vector3 field: x is set on the boxed copy held in Parent,
        // and its Owner then writes that box back into Pos on the top object. The top level has no
        // Owner, so the loop stops there.
        for (BindingReflectionOptions O = this; O.Owner != null; O = O.Owner)
        {
            if (O.Owner.Field != null)
            {
                O.Owner.Field.SetValue(O.Owner.Parent, O.Parent);
            }
            else
            {
                O.Owner.Property.SetValue(O.Owner.Parent, O.Parent, null);
            }
        }
    }
}
