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



    private void ReloadAllMarkers()
    {
        foreach (AR2DElement E in FindObjectsOfType(typeof(AR2DElement)))
        {
            AR2DCanvas.Unregister(E.gameObject);
            AR2DCanvas.Register(E.gameObject, E);
        }
    }
}
