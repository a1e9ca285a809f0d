/*
 * Treats a set of panels like tabs, with ToggleTo leaving at most one of them open. Each entry's
 * image is tinted half-transparent white when its panel opens and half-transparent black when it
 * closes.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleSet : MonoBehaviour {

    /// <summary>
    /// Serializable so the array can be filled in the Inspector.
    /// </summary>
    [System.Serializable]
    public class ToggleButton
    {
        public UITransition UIElement;
        public string Name;
        public Image Img;
    }

    public ToggleButton[] Toggles;

    /// <summary>
    /// Closes the first open panel in array order and returns true; returns false when none is
    /// open, so the caller can tell whether the press was used.
    /// </summary>
    public bool Escape()
    {
        foreach(var It in Toggles)
        {
            if(It.UIElement.IsOpen)
            {
                It.UIElement.ToggleUI();
                It.Img.color = new Color(0, 0, 0, 0.5f);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// The named entry flips between open and closed, and every other open entry is closed; a name
    /// that matches nothing closes them all.
    /// </summary>
    public void ToggleTo(string S)
    {
        foreach (var It in Toggles)
        {
            if (S == It.Name)
            {
                if (!It.UIElement.IsOpen)
                {
                    It.UIElement.OpenUI();
                    It.Img.color = new Color(1, 1, 1, 0.5f);
                }
                else
                {
                    It.UIElement.ToggleUI();
                    It.Img.color = new Color(0, 0, 0, 0.5f);
                }
            }
            else
            if (It.UIElement.IsOpen)
            {
                It.UIElement.ToggleUI();
                It.Img.color = new Color(0, 0, 0, 0.5f);
            }
        }
    }
}
