/*
 * Gathers the interactions a player may choose on an object and runs a chosen one by name.
 * GetInteractions rebuilds the lists from the ready Interaction components, keeping the first
 * ready "remaining" one as a fallback, and CheckForChanges rebuilds when the count of running
 * interactions changes. An interaction may fill Subs on one call and act on ActiveSubItem on a
 * later one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class InteractionSubItem
{
    public string Name;

    public InteractionSubItem(string N)
    {
        Name = N;
    }

}


public class Interactor
{
    public List<string> Interactions = new List<string>();
    public List<Interaction> IList = new List<Interaction>();
    private Interaction[] I;

    private GameObject G;
    private Interaction Remaining;
    private int RunningCount = 0;

    public List<InteractionSubItem> Subs = new List<InteractionSubItem>();
    /// <summary>
    /// -1 means no sub-item is chosen. Interact resets this to -1 after every call, so a caller
    /// sets it just before calling.
    /// </summary>
    [HideInInspector] public int ActiveSubItem = -1;


    public Interactor() { }
    public Interactor(GameObject GO)
    {
        GetInteractions(GO);
    }
    public void CheckForChanges()
    {
        int newRunning = 0;

        foreach (Interaction ix in I)
        {
            if (ix.isRunning()) newRunning++;
        }

        if (newRunning != RunningCount)
        {
            GetInteractions(G);
            RunningCount = newRunning;
        }
    }
    public void AddInteractions(GameObject GO)
    {
        Identity ID = Identity.Get(GO);
        if (ID!=null)  GO = ID.gameObject;

        I = GO.GetComponents<Interaction>();

        // Check To See If We Have A Remaining Section...
        for (int i = 0; i < I.Length; i++)
        {
            try
            {
                if (I[i].isReady())
                {
                    if ((I[i].Action == Interaction.ConditionType.remaining) && (Remaining == null))
                    {
                        Remaining = I[i];
                    }
                    else
                    {
                        // A ready interaction that is running empties both lists, drops any
                        // fallback and ends the scan, so nothing is offered while it runs.
                        if (!I[i].isRunning())
                        {
                            IList.Add(I[i]);
                            Interactions.Add(I[i].Name);
                        }
                        else
                        {
                            IList.Clear();
                            Interactions.Clear();
                            Remaining = null;
                            break;  // We are already running, so we only want running ones...
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception from one interaction, such as a failed float parse in isReady, is
                // logged, and only that entry is skipped.
                Debug.LogWarning("Spotted Exception " + e.Message + " on Interaction " + i);
            }
        }
    }

    public void GetInteractions(GameObject GO)
    {
        IList.Clear();
        Interactions.Clear();
        Remaining = null;
        G = GO;
        RunningCount = 0;


        AddInteractions(GO);


        // Didn't find any available interactions, so load the remaining interaction that we found...
        if ((IList.Count == 0) && (Remaining != null))
        {
            Debug.Log("Introducing 'Remaining' Interaction");
            IList.Add(Remaining);
            Interactions.Add(Remaining.Name);
        }

        // Only the name list is sorted, and IList keeps component order, so Interact matches
        // entries by name, not by index.
        Interactions.Sort();
    }


    public void Interact(String Name)
    {
        Subs.Clear();

        for (int i = 0; i < IList.Count; i++)
        {
            if (IList[i].Name == Name)
            {
                IList[i].Interact(this);
                break;
            }
        }

        ActiveSubItem = -1;
    }
}
