/*
 * Sets GUI alpha from a timer's Percentage; returns false, changing nothing, when the timer is
 * null or low.
 */
using UnityEngine;

public class GUIEffects {

    public static bool FadeIn(Timer T) {
        if (T == null) {
            return false; // Bad
        }

        if (!T.HasStarted) {
            return false;
        }

        GUI.color = new Color(1f, 1f, 1f, T.Percentage);
        return true;
    }

}
