/*
 * A shared property with display settings. AsRawString shows numeric values with two decimals and
 * the raw text otherwise, while AsString applies Format.
 */
using System;

public class SharedVariable : SharedProperty
{
    public string Format;
    public float Minimum;
    public float Maximum;
    public bool Visible = true;

    public string AsRawString()
    {
        try
        {
            float r = float.Parse(Value);
            return String.Format("{0:0.00}", r);
        }
        catch
        {
            return Value;
        }
    }

    public string AsString()
    {
        if ((Format == null) || (Format == String.Empty))
        {
            return Value;
        }
        else
        {
            // A format starting with '|' is a lookup table: "|0=Off|1=On" maps "1" to "On", and
            // any unlisted value gives "Unknown".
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
                // Otherwise Format is a composite format string, applied to the parsed number when
                // Value parses and to the raw text otherwise. For example, "{0:0.0} m" with
                // "2.345" gives "2.3 m".
                try
                {
                    float r = float.Parse(Value);
                    return String.Format(Format, r);
                }
                catch
                {
                    return String.Format(Format, Value);
                }
            }
        }
    }

}
