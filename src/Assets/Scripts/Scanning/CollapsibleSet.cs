using UnityEngine;
using System.Collections.Generic;

// A heading whose button opens and closes the rows under it (closed at first).
// Rows that were shown by other code stay shown when the set closes.
public class CollapsibleSet : MonoBehaviour {

    public UIVerticalManager Manager;

    private List<GameObject> Children = new List<GameObject>();
    private List<GameObject> Opened = new List<GameObject>(); // Rows this set has shown
    private bool Open;

    public void AddChild(GameObject Row)
    {
        Children.Add(Row);

        if (Open && !Row.activeSelf)
        {
            Row.SetActive(true);
            Opened.Add(Row);
        }
    }

    // Heading button
    public void Toggle()
    {
        Open = !Open;

        if (Open)
        {
            foreach (GameObject Row in Children)
            {
                if (Row != null && !Row.activeSelf)
                {
                    Row.SetActive(true);
                    Opened.Add(Row);
                }
            }
        }
        else
        {
            foreach (GameObject Row in Opened)
            {
                if (Row != null && (Manager == null || !Manager.Priority.Contains(Row))) // Rows with priority stay
                {
                    Row.SetActive(false);
                }
            }

            Opened.Clear();
        }

        if (Manager != null)
        {
            Manager.Initialise();
        }
    }
}
