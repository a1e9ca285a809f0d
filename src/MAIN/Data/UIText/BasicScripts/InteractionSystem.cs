/*
 * Keeps the registry of shared properties in the scene and resolves names of the form
 * "object.property". The static helpers find this component on the DataCore object and register
 * callers as writers, condition users or readers. It also keeps a time-stamped cache of writes:
 * while Preload is positive this holds a baseline snapshot followed by the writes of the last
 * Preload seconds, and while Recording is on, Update replays those writes against PlaybackTime.
 * StartPlayback rewinds to Preload seconds ago, PlaybackReposition jumps to a time, and
 * StopPlayback writes each property's newest cached value back live.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[ExecuteInEditMode]
public class InteractionSystem : MonoBehaviour
{
    public List<SharedProperty> Properties = new List<SharedProperty>();
    public String Section = "Locks";
    public float Preload = 1.0f;
    public float PlaySpeed = 1.0f;

    private float PlaybackTime = -1.0f;
    private float PreloadInitTime = -1.0f;
    private List<CacheEntry> Cache = new List<CacheEntry>();

    public bool Recording = false;
    /// <summary>
    /// Index of the first cache entry not yet replayed, so each frame resumes where the last one
    /// stopped.
    /// </summary>
    private int LastPlaybackIndex = 0;
    private bool WasRecording = false;
    private bool WasPreloading = false;
    /// <summary>
    /// Number of baseline snapshot entries at the head of Cache; entries from this index on are
    /// timed writes.
    /// </summary>
    private int PreloadCopyIndex = 0;

    [HideInInspector] public bool IsCaching = false;


    private static InteractionSystem ISys = null;
    public static string GetValue(string Name)
    {
        if (ISys == null)
        {
            ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
        }
        SharedProperty P = ISys.GetProperty(Name);
        if (P == null)
        {
            return string.Empty;
        }
        else
        {
            return P.Value;
        }
    }
    public static SharedProperty GetProp(string Name)
    {
        if (ISys == null)
        {
            ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
        }

        foreach (SharedProperty p in ISys.Properties)
        {
            if ((p.gameObject.name + "." + p.Name) == Name)
            {
                return p;
            }
        }
        return null;
    }


    // 'Live' Access To The Property
    public SharedProperty GetProperty(string Name)
    {
        foreach (SharedProperty p in Properties)
        {
            if (p.gameObject.name + "." + p.Name == Name)
            {
                return p;
            }
        }
        return null;
    }

    /// <summary>
    /// Tries G's own properties by short name first, then qualifies a dotless name with G's name
    /// and searches the registry. For example, "Door" asked from object "Gate" matches Gate's own
    /// property named Door, and otherwise the registry entry "Gate.Door".
    /// </summary>
    public SharedProperty GetProperty(string Name, GameObject G)
    {
        if (G != null)
        {
            SharedProperty[] Props = G.GetComponents<SharedProperty>();
            foreach (SharedProperty p in Props)
            {
                if (p.Name == Name)
                {
                    return p;
                }
            }
            if (Name.IndexOf(".") == -1)
            {
                Name = G.name + "." + Name;
            }
        }
        foreach (SharedProperty p in Properties)
        {
            if (p.gameObject.name + "." + p.Name == Name)
            {
                return p;
            }
        }
        return null;
    }

    public static void SetValue(string Name, String Value)
    {
        InteractionSystem ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
        SharedProperty P = ISys.GetProperty(Name);
        if (P == null)
        {
            Debug.LogError("Accessing Invalid Property: " + Name);
            return;
        }

        P.Set(Value, true);
    }



    /// <summary>
    /// Connect, Link and Depend differ only in the use recorded on the property: writer, condition
    /// user, or reader that is called back on changes. Each one logs an error and returns null for
    /// an unknown name.
    /// </summary>
    public static SharedProperty Connect(GameObject G, string Name)
    {
        InteractionSystem ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
        SharedProperty P = ISys.GetProperty(Name, G);
        if (P == null)
        {
            Debug.LogError(G.name + " Is Accessing Invalid Property: " + Name);
            return null;
        }

        P.Connect(G);
        return P;
    }

    public static SharedProperty Link(GameObject G, string Name)
    {
        InteractionSystem ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
        SharedProperty P = ISys.GetProperty(Name, G);
        if (P == null)
        {
            Debug.LogError(G.name + " Is Accessing Invalid Property: " + Name);
            return null;
        }

        P.Link(G);
        return P;
    }

    public static SharedProperty Depend(GameObject G, ISharedPropertyUser I, string Name)
    {
        InteractionSystem ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
        SharedProperty P = ISys.GetProperty(Name, G);
        if (P == null)
        {
            Debug.LogError(G.name + " Is Accessing Invalid Property: " + Name);
            return null;
        }

        P.Depend(G, I);
        return P;
    }

    public static SharedProperty DependAlways(GameObject G, ISharedPropertyUser I, string Name)
    {
        InteractionSystem ISys = DataCore.GetCore().GetComponent<InteractionSystem>();
        SharedProperty P = ISys.GetProperty(Name, G);
        if (P == null)
        {
            Debug.LogError(G.name + " Is Accessing Invalid Property: " + Name);
            return null;
        }

        P.DependAlways(G, I);
        return P;
    }






    //********** Caching Routines
    private class CacheEntry
    {
        public float Timestamp;
        public SharedProperty Prop;
        public string Value;
        public CacheEntry(float T, SharedProperty P, string V) { Timestamp = T; Prop = P; Value = V; }
    }

    /// <summary>
    /// Stamps the write with the current time and appends it, so entries stay in time order for
    /// replay and for the backward scan in CacheGet.
    /// </summary>
    public void CacheSet(SharedProperty P, string Value, bool NewData = true)
    {
        Cache.Add(new CacheEntry(Time.time, P, Value));
    }



    public string CacheGet(SharedProperty P)
    {
        // Scans newest first so the latest write for P wins, and falls back to the live value when
        // P has no cached write.
        for (int i = Cache.Count-1; i >= 0; i-- )
        {
            if (Cache[i].Prop == P)
            {
                return Cache[i].Value;
            }
        }
        return P.Value;
    }



    // Cleanup
    public void RemoveProperty(SharedProperty P)
    {
        for (int i = Properties.Count-1; i >= 0; i--)
        {
            if (Properties[i] == P)
            {
                Properties.RemoveAt(i);
            }
        }
    }

    public void UpdateListUnder(GameObject Par)
    {
        SharedProperty[] SPs = Par.GetComponents<SharedProperty>();
        if (SPs != null)
        {
            foreach (SharedProperty sp in SPs)
            {
                bool isIn = false;
                foreach (SharedProperty Existing in Properties)
                {
                    if (Existing == sp) { isIn = true; break; }
                }
                if (!isIn) Properties.Add(sp);
            }
        }

        for (int i = 0; i < Par.transform.childCount; i++)
        {
            UpdateListUnder(Par.transform.GetChild(i).gameObject);
        }
    }


    public void UpdateList()
    {
        Properties.Clear();
        String DebugList = String.Empty;
        GameObject[] GList = (GameObject[])FindObjectsOfType(typeof(GameObject));

        foreach (GameObject g in GList)
        {
            DebugList += " | " + g.name;
            SharedProperty[] SPs = g.GetComponents<SharedProperty>();
            if (SPs != null)
            {
                foreach (SharedProperty sp in SPs)
                {
                    Properties.Add(sp);
                }
            }
        }
    }

    void Start()
    {
        UpdateList();
    }

    void Update()
    {
        // Handle Playback Functions
        if (Recording)
        {
            if (!WasRecording)
            {
                WasRecording = true;
                LastPlaybackIndex = 0;
            }
            PlaybackTime += Time.deltaTime * PlaySpeed;
            int i = 0;
            // Applies each entry stamped at or before PlaybackTime. For example, with PlaybackTime
            // at 10.5, entries at 10.0 and 10.4 are applied and the loop stops at one stamped
            // 10.6, which a later frame picks up.
            for (i = LastPlaybackIndex; i < Cache.Count; i++)
            {
                if (Cache[i].Timestamp > PlaybackTime) break;
                if (Cache[i].Value != Cache[i].Prop.Value) Cache[i].Prop.SetFromCache(Cache[i].Value);
            }
            LastPlaybackIndex = i;
        }
        else
        {
            // Reached when Recording is cleared directly rather than through StopPlayback, which
            // resets WasRecording itself. Reapplying the whole cache in order leaves each property
            // at its newest cached value.
            if (WasRecording)
            {
                foreach (CacheEntry ce in Cache)
                {
                    ce.Prop.SetFromCache(ce.Value);
                }
                WasRecording = false;
            }
        }
        // Handle Preloading Functions
        if (Preload > 0.0f && !Recording)
        {
            // On the first preload frame, every registered property is snapshotted under one
            // shared timestamp as the baseline.
            if (!WasPreloading)
            {
                PreloadInitTime = Time.time;
                foreach (SharedProperty P in Properties)
                {
                    Cache.Add(new CacheEntry(PreloadInitTime, P, P.Value));
                }
                WasPreloading = true;
                PreloadCopyIndex = Cache.Count;
            }
            float OldestTime = Time.time - Preload;
            // Timed writes older than the window are folded into the baseline: the value is copied
            // into that property's snapshot entry and the write is removed, with i-- keeping the
            // index on the next entry. For example, with Preload 1 at time 20, a write stamped
            // 18.7 updates the baseline and leaves the cache.
            for (int i = PreloadCopyIndex; i < Cache.Count; i++)
            {
                if ((Cache[i].Timestamp < OldestTime) && (Cache[i].Timestamp != PreloadInitTime))
                {
                    for (int j = 0; j < PreloadCopyIndex; j++)
                    {
                        if (Cache[i].Prop == Cache[j].Prop)
                        {
                            Cache[j].Value = Cache[i].Value;
                            break;
                        }
                    }
                    Cache.RemoveAt(i);
                    i--;
                }
            }
        }
        else
        {
            // Only a Preload of exactly zero discards the cache, baseline included, so a later
            // positive Preload takes a fresh snapshot. A negative Preload neither caches nor
            // clears.
            if ((Preload == 0.0f) && WasPreloading)
            {
                Cache.Clear();
                Cache = new List<CacheEntry>();
                WasPreloading = false;
            }
        }
    }




    // Begin Playing At (Rewind - Preload) 
    public void StartPlayback()
    {
        // Baseline entries are restamped to the rewind point, so the first replay frame applies
        // them before the timed writes.
        float Reinit = Time.time - Preload;
        Recording = true;
        PlaybackTime = Reinit;
        for (int i = 0; i < PreloadCopyIndex; i++)
        {
            Cache[i].Timestamp = Reinit;
        }
        PreloadInitTime = Reinit;
        LastPlaybackIndex = 0;
        PlaySpeed = 1.0f;
    }

    // Copy New Values On Exit
    public void StopPlayback()
    {
        List<SharedProperty> Done = new List<SharedProperty>();
        Recording = false;
        WasRecording = false;
        // Scans newest first so each property receives only its latest cached value. Since
        // Recording is already off, Set applies the value live and, while Preload is positive,
        // caches it again as a new write.
        for (int i = Cache.Count - 1; i >= 0; i--)
        {
            if (!Done.Contains(Cache[i].Prop))
            {
                Cache[i].Prop.Set(Cache[i].Value);
                Done.Add(Cache[i].Prop);
            }
        }
    }

    // Restart Playback At Time
    public void PlaybackReposition(float TargetTime)
    {
        // The next Update replays from the head of the cache, applying in order every entry
        // stamped no later than TargetTime, including the baseline when its stamp qualifies.
        LastPlaybackIndex = 0;
        PlaybackTime = TargetTime;
        PlaySpeed = 1.0f;
    }


}
