/*
 * An AR element receives its canvas overlay through SetOverlay and redraws it through Refresh.
 */
using UnityEngine;

public interface IAR2D {

    void SetOverlay(GameObject Ovr);
    /// <summary>
    /// AROverlayInstance.Reload passes "details", "relationships" or "menu" as X.
    /// </summary>
    void Refresh(string X);
}
