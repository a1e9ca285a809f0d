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
    }
}
