/*
 * A named string value on an object that other components write, test and subscribe to. Users
 * records each use as writer, condition or reader, and only readers are called back, through
 * PropertyUpdated, when Set or SetFromCache changes the value. Set consults the InteractionSystem:
 * while recording, writes go only into its cache, and while Preload is positive each write is also
 * cached with its time before being applied.
 */
using UnityEngine;
using System.Collections.Generic;

public class SharedPropertyUse
{
    public GameObject Obj;
    public ISharedPropertyUser User;
    public enum UseType
    {
        writer,     // Uses To Set
        reader,     // Uses To Generate Display Output
        condition   // Used To Make Decision
    }

    public UseType Use;
    /// <summary>
    /// Set by DependAlways; lets Notify call a reader whose object is inactive in the hierarchy.
    /// </summary>
    public bool EvenWhenDisabled;


    public SharedPropertyUse(GameObject G, ISharedPropertyUser R, UseType T)
    {
        User = R;
        Use = T;
        Obj = G;
    }

    //  For Saving
    public SharedPropertyUse(GameObject R, UseType T)
    {
        Obj = R;
        Use = T;
    }

}

public class SharedProperty : MonoBehaviour
{
    public string Name;
    public string Value;
    public List<SharedPropertyUse> Users = new List<SharedPropertyUse>();

    /// <summary>
    /// With LiveData during recording, returns the newest cached value, which may differ from
    /// Value; otherwise returns Value.
    /// </summary>
    public string Get(bool LiveData = false)
    {
        if (LiveData)
        {
            InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
            if (IS.Recording)
            {
                return IS.CacheGet(this);
            }
            else
            {
                return Value;
            }
        }
        else
        {
            return Value;
        }
    }

    public void Set(string V, bool NewData = true)
    {
        InteractionSystem IS = DataCore.GetCore().GetComponent<InteractionSystem>();
        if (IS.Recording)
        {
            // While recording, a write is cached only when it differs from both Value and the
            // newest cached value. Value stays unchanged, yet readers are notified.
            if ((V != Value) && (V != Get(true)))
            {
                IS.CacheSet(this, V, NewData);
                Notify();
            }
            return;
        }

        if ((IS.Preload > 0.0f) && !IS.Recording)
        {
            // Cached even when V equals Value, so the preload window records every write, not only
            // changes.
            IS.CacheSet(this, V, NewData);
        }

        if (V != Value)
        {
            Value = V;
            Notify();
        }
    }

    public void SetFromCache(string V)
    {
        if (V != Value)
        {
            Value = V;
            Notify();
        }
    }

    ///***** Cleanup
    // Remove Dependencies
    public void OnDestroy()
    {
        try
        {
            InteractionSystem ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
            ISys.RemoveProperty(this);
        }
        catch{}
    }


    // Forward Notification To All Who Want To Be Updated If Something Changes
    private void Notify()
    {
        // Loops over a copy so that callbacks and the unsubscribes below can alter Users mid-loop.
        foreach (SharedPropertyUse SPU in Users.ToArray())
        {
            if (SPU.Use == SharedPropertyUse.UseType.reader)
            {
                try
                {
                    // A reader whose cast or callback throws is dropped: the first entry for its
                    // user is removed, and then the first entry for its object.
                    MonoBehaviour C = (MonoBehaviour)SPU.User;
                    if (SPU.EvenWhenDisabled || C.gameObject.activeInHierarchy)
                    {
                        SPU.User.PropertyUpdated();
                    }
                }
                catch
                {
                    Unsubscribe(SPU.User);
                    Unsubscribe(SPU.Obj);
                }
            }
        }
    }



    /// <summary>
    /// ///     SUBSCRIPTION ///
    /// </summary>

    // Denote We Are Linked To A Spot
    public void Connect(GameObject P)
    {
        Users.Add(new SharedPropertyUse(P, SharedPropertyUse.UseType.writer));
    }

    public void Link(GameObject P)
    {
        Users.Add(new SharedPropertyUse(P, SharedPropertyUse.UseType.condition));
    }

    public void Depend(GameObject G, ISharedPropertyUser P)
    {
        Users.Add(new SharedPropertyUse(G, P, SharedPropertyUse.UseType.reader));
    }

    // Have to be notified even if the object is disabled
    public void DependAlways(GameObject G, ISharedPropertyUser P)
    {
        SharedPropertyUse PU = new SharedPropertyUse(G, P, SharedPropertyUse.UseType.reader);
        PU.EvenWhenDisabled = true;
        Users.Add(PU);
    }

    /// <summary>
    /// Removes only the first matching entry, so a user registered twice keeps one subscription.
    /// </summary>
    public void Unsubscribe(ISharedPropertyUser P)
    {
        for (int i = 0; i < Users.Count; i++)
        {
            if (Users[i].User == P)
            {
                Users.RemoveAt(i);
                return;
            }
        }
    }

    public void Unsubscribe(GameObject P)
    {
        for (int i = 0; i < Users.Count; i++)
        {
            if (Users[i].Obj == P)
            {
                Users.RemoveAt(i);
                return;
            }
        }
    }
}
