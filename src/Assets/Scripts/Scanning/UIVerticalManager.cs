using UnityEngine;
using System.Collections.Generic;

// Lays out a list of rows top-down by their heights, skipping hidden rows.
// Rows with priority go to the top.
public class UIVerticalManager : MonoBehaviour {

    private List<GameObject> Elements = new List<GameObject>(); // In their original order
    internal List<GameObject> Priority = new List<GameObject>(); // Latest first
    private float Top; // Top of the first row, where the caller placed it

    public void AddElement(GameObject Row)
    {
        RectTransform R = Row.GetComponent<RectTransform>();
        if (Elements.Count == 0 && R != null)
        {
            Top = R.anchoredPosition.y + R.rect.height * (1.0f - R.pivot.y);
        }

        if (!Elements.Contains(Row))
        {
            Elements.Add(Row);
        }
    }

    // Place the shown rows one under the other, from the top of the first row
    public void Initialise()
    {
        Elements.RemoveAll(Row => Row == null);
        Priority.RemoveAll(Row => Row == null);

        List<GameObject> Order = new List<GameObject>(Priority);
        foreach (GameObject Row in Elements)
        {
            if (!Order.Contains(Row))
            {
                Order.Add(Row);
            }
        }

        float YPos = Top;

        foreach (GameObject Row in Order)
        {
            if (!Row.activeSelf)
            {
                continue;
            }

            RectTransform T = Row.GetComponent<RectTransform>();
            if (T == null)
            {
                continue;
            }

            float Height = T.rect.height;
            T.anchoredPosition = new Vector2(T.anchoredPosition.x, YPos - Height * (1.0f - T.pivot.y));
            YPos -= Height;
        }
    }

    // Move a row to the top, or back to its own place
    public void SetPriority(GameObject Row, bool IsPriority)
    {
        Priority.Remove(Row);

        if (IsPriority)
        {
            Priority.Insert(0, Row);
        }

        Initialise();
    }

    public void Show(GameObject Row)
    {
        Row.SetActive(true);
        Initialise();
    }
}
