/*
 * Holds the app's current AR display mode. Each Next call advances it round the fixed cycle info,
 * ident, marker and back to info, then rebuilds every AR 2D element for the new mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class ARMode : MonoBehaviour
{
    public enum ModeType { info, ident, marker};

    public ModeType CurrentMode;

    public void Next()
    {
        switch (CurrentMode)
        {
            case ModeType.info: CurrentMode = ModeType.ident; break;
            case ModeType.ident: CurrentMode = ModeType.marker; break;
            case ModeType.marker: CurrentMode = ModeType.info; break;
        }
        ReloadAllMarkers();
    }



    /// <summary>
    /// For each element, this scans every Transform in the scene, so the work grows with the number
    /// of elements times the number of objects.
    /// </summary>
    private void ReloadAllMarkers()
    {
        foreach (AR2DElement E in FindObjectsOfType(typeof(AR2DElement)))
        {
            foreach (Transform T in FindObjectsOfType(typeof(Transform))) // Its location pointers (kept on its offsets): the reload makes them again
            {
                GameObject Offset = AR2DCanvas.GetParentFor(T.gameObject);
                // Only objects whose offset is a direct child of this element are destroyed;
                // everything else is left alone.
                if (Offset != null && Offset.transform.parent == E.transform)
                {
                    Destroy(T.gameObject);
                }
            }
            AR2DCanvas.Unregister(E.gameObject);
            AR2DCanvas.Register(E.gameObject, E);
        }
    }
}
