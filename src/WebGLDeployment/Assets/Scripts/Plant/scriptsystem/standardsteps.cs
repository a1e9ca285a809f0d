/*
 * Built-in step types that ScriptSystem creates from XML elements of the same name, with public
 * string fields filled from attributes. None sets Blocking, so each runs alongside the steps after
 * it. rulesystem and setproperty finish inside Begin, the animation steps and risingindicator
 * finish from OnUpdate, and pointat stays until skipped.
 */
using UnityEngine;

public class rulesystem : ScriptStep
{
    public string On = "yes";
    /// <summary>
    /// The object is cached across every rulesystem step. Since GameObject.Find finds only active
    /// objects, the cache is what lets a later step show the object again after it was hidden.
    /// </summary>
    private static GameObject G;

    public override void Begin()
    {
        if (G == null)
            G = GameObject.Find("Plant Rules");

        if (G != null)
        {
            // Only the exact text yes shows the object; any other value hides it.
            if (On == "yes")
            {
                G.active = true;
            }
            else
            {
                G.active = false;
            }
        }

        Finished();
    }
}

public class setproperty : ScriptStep
{
    public string target;
    public string amount;

    public override void Begin()
    {
        InteractionSystem.SetValue(target, amount);
        Finished();
    }
}

public class animateproperty : ScriptStep
{
    public string Target;
    private SharedProperty Prop;

    private float FromValue;
    public string Value = "100";
    private float ToValue = 100.0f;

    public string Duration = "2";
    private float Timing = 2.0f;

    private float StartTime = -1.0f;

    public override void Begin()
    {
        Prop = InteractionSystem.GetProp(Target);

        if (Prop == null)
        {
            Finished();
        }

        // All three parses share one try block, so the first bad value leaves itself and every
        // later one at their initial values: Timing 2, ToValue 100, FromValue 0.
        try
        {
            Timing = float.Parse(Duration);
            ToValue = float.Parse(Value);
            FromValue = float.Parse(Prop.Value);
        }
        catch
        {
        }

        StartTime = Time.time;
    }

    public override void OnUpdate()
    {
        // SmoothStep clamps and eases the elapsed fraction. With Timing 2, FromValue 20 and
        // ToValue 100, one second in gives 0.5 and a value of 60. At the end Current is exactly 1,
        // so the last value written is ToValue.
        float Current = Mathf.SmoothStep(0.0f, 1.0f, (Time.time - StartTime) / Timing);

        if (Current >= 1.0f)
        {
            Prop.Set(Mathf.Lerp(FromValue, ToValue, Current).ToString(), true);
            Finished();
        }
        else
        {
            Prop.Set(Mathf.Lerp(FromValue, ToValue, Current).ToString(), true);
        }
    }
}

public class animatepropertysmooth : ScriptStep
{
    public string Target;
    private SharedProperty Prop;

    private float FromValue;
    public string Value = "100";
    private float ToValue = 100.0f;

    public string Duration = "2";
    private float Timing = 2.0f;

    private float StartTime = -1.0f;

    public override void Begin()
    {
        Prop = InteractionSystem.GetProp(Target);

        if (Prop == null)
        {
            Finished();
        }

        try
        {
            Timing = float.Parse(Duration);
            ToValue = float.Parse(Value);
            FromValue = float.Parse(Prop.Value);
        }
        catch
        {
        }

        StartTime = Time.time;
    }

    public override void OnUpdate()
    {
        // Easing twice steepens the curve. At a quarter of the time, one pass gives about 0.156
        // and two give about 0.066, while the midpoint stays at 0.5.
        float Current = Mathf.SmoothStep(0.0f, 1.0f,
                                         Mathf.SmoothStep(0.0f, 1.0f, (Time.time - StartTime) / Timing));

        if (Current >= 1.0f)
        {
            Prop.Set(Mathf.Lerp(FromValue, ToValue, Current).ToString(), true);
            Finished();
        }
        else
        {
            Prop.Set(Mathf.Lerp(FromValue, ToValue, Current).ToString(), true);
        }
    }
}

public class pointat : ScriptStep
{
    public string Target;
    public string With;
    private GameObject Targ;
    private GameObject Clone;

    public override void Begin()
    {
        // With must be a slash path, since GetInactiveObjectByName returns null for a single name.
        // The target needs a Renderer on itself.
        Targ = Parent.GetObjectByName(Target);
        GameObject Src = Parent.GetInactiveObjectByName(With);

        if (Targ == null || Src == null)
        {
            Debug.LogError("UNABLE TO FIND TARGET: " + (Targ == null ? Target : With));
            Finished();
            return;
        }

        Clone = (GameObject)GameObject.Instantiate(Src);
        // The template may be inactive, so the copy and all its descendants are switched on.
        Activate(Clone);
        Clone.transform.parent = Targ.transform;

        // The marker is placed at the centre of the target's bounds and then raised one unit along
        // its own up axis.
        Clone.transform.position = Targ.GetComponent<Renderer>().bounds.center;
        Clone.transform.Translate(0.0f, 1.0f, 0.0f);

        // Persistent without Complete keeps the step in Active. Only Skip, reached through Next or
        // Stop, finishes it and removes the marker.
        Persistent = true;
    }

    private void Activate(GameObject G)
    {
        G.active = true;

        for (int i = 0; i < G.transform.GetChildCount(); i++)
        {
            Activate(G.transform.GetChild(i).gameObject);
        }
    }

    public override void Skip()
    {
        Object.Destroy(Clone);
        Clone = null;

        Finished();
    }

    public override void Cleanup()
    {
        if (Clone != null)
        {
            Object.Destroy(Clone);
            Clone = null;
        }

        base.Cleanup();
    }
}

public class risingindicator : ScriptStep
{
    public string Target;
    public string With;

    public string Duration = "1";
    private float Timing = 1.0f;

    private Vector3 PositionFrom = Vector3.zero;
    private Vector3 PositionTo = Vector3.zero;

    private GameObject Targ;
    private GameObject Clone;

    private float StartTime = -1.0f;

    public override void Begin()
    {
        Targ = Parent.GetObjectByName(Target);
        GameObject Src = Parent.GetInactiveObjectByName(With);

        if (Targ == null || Src == null)
        {
            Finished();
            return;
        }

        try
        {
            Timing = float.Parse(Duration);
        }
        catch
        {
        }

        Clone = (GameObject)GameObject.Instantiate(Src);
        Activate(Clone);

        // The marker rises by the full height of the target and its descendants, starting from the
        // target's own bounds centre.
        Vector2 VE = GetObjectVerticalExtent(Targ);
        float Size = VE.y - VE.x;

        PositionFrom = Targ.GetComponent<Renderer>().bounds.center;
        PositionTo = new Vector3(PositionFrom.x, PositionFrom.y + Size, PositionFrom.z);
        Clone.transform.position = PositionFrom;

        float S = GetObjectSize(Targ);
        // The scale is the largest bounds dimension; for example, bounds of 2 by 5 by 1 give a
        // scale of 5.
        Clone.transform.localScale = new Vector3(S, S, S);

        StartTime = Time.time;
    }

    /// <summary>
    /// Returns the lowest bottom and highest top over G and all its descendants. With no renderer
    /// anywhere, the starting pair float.MaxValue and float.MinValue is returned.
    /// </summary>
    private Vector2 GetObjectVerticalExtent(GameObject G)
    {
        Vector2 Ret = new Vector2(float.MaxValue, float.MinValue);

        if (G.GetComponent<Renderer>() != null)
        {
            Bounds B = G.GetComponent<Renderer>().bounds;

            if (B.center.y + B.extents.y > Ret.y)
            {
                Ret = new Vector2(Ret.x, B.center.y + B.extents.y);
            }
            if (B.center.y - B.extents.y < Ret.x)
            {
                Ret = new Vector2(B.center.y - B.extents.y, Ret.y);
            }
        }

        for (int i = 0; i < G.transform.GetChildCount(); i++)
        {
            Vector2 V = GetObjectVerticalExtent(G.transform.GetChild(i).gameObject);

            if (V.y > Ret.y)
            {
                Ret = new Vector2(Ret.x, V.y);
            }
            if (V.x < Ret.x)
            {
                Ret = new Vector2(V.x, Ret.y);
            }
        }

        return Ret;
    }

    /// <summary>
    /// Uses G's own renderer when present and ignores its children. Otherwise it returns the
    /// largest child result, or 0 when no child has a renderer.
    /// </summary>
    private float GetObjectSize(GameObject G)
    {
        if (G.GetComponent<Renderer>() != null)
        {
            Bounds B = G.GetComponent<Renderer>().bounds;
            float S = B.size.x;

            if (B.size.y > S)
            {
                S = B.size.y;
            }
            if (B.size.z > S)
            {
                S = B.size.z;
            }

            return S;
        }

        float FS = 0.0f;
        for (int i = 0; i < G.transform.GetChildCount(); i++)
        {
            float S = GetObjectSize(G.transform.GetChild(i).gameObject);

            if (S > FS)
            {
                FS = S;
            }
        }

        return FS;
    }

    private void Activate(GameObject G)
    {
        G.active = true;

        for (int i = 0; i < G.transform.GetChildCount(); i++)
        {
            Activate(G.transform.GetChild(i).gameObject);
        }
    }

    public override void Skip()
    {
        if (Clone != null)
        {
            Object.Destroy(Clone);
            Clone = null;
        }

        Finished();
    }

    public override void Cleanup()
    {
        if (Clone != null)
        {
            Object.Destroy(Clone);
        }
    }

    public override void OnUpdate()
    {
        if (Clone == null)
        {
            return;
        }

        // Progress is linear over Timing; at 1 the marker is destroyed and the step finishes.
        float Current = (Time.time - StartTime) / Timing;

        if (Current >= 1.0f)
        {
            Current = 1.0f;
            Finished();

            Object.Destroy(Clone);
            Clone = null;
            return;
        }

        // Alpha ramps up over the first tenth of the time and down over the last tenth, so it is
        // 0.5 at both 0.05 and 0.95; between 0.1 and 0.9 it is left unchanged.
        if (Current < 0.1f)
        {
            float FAlpha = Current * 10.0f;
            Clone.GetComponent<Renderer>().material.SetColor("_Color", new Color(0.0f, 1.0f, 0.0f, FAlpha));
        }
        if (Current > 0.9f)
        {
            float FAlpha = 1.0f - ((Current - 0.9f) * 10.0f);
            Clone.GetComponent<Renderer>().material.SetColor("_Color", new Color(0.0f, 1.0f, 0.0f, FAlpha));
        }

        Clone.transform.position = Vector3.Lerp(PositionFrom, PositionTo, Current);
    }
}
