/*
 * Asks the AROverlayInstance three parents up to reload, passing the current info type's name as a
 * string, e.g. "relationships".
 */
using UnityEngine;

public class ToggleInfoType : MonoBehaviour {

    public void ToggleRelationships()
    {
        switch(InfoType)
        {
            case InfoTypes.details:
                InfoType = InfoTypes.relationships;
                break;
            case InfoTypes.menu:
                InfoType = InfoTypes.relationships;
                break;
            case InfoTypes.relationships:
                InfoType = InfoTypes.details;
                break;
        }

        // Sets relationships whatever the switch chose, so the reload below always receives
        // "relationships".
        InfoType = InfoTypes.relationships;

        string Tp = InfoType.ToString();
        // The overlay must sit exactly three parents up; in any other hierarchy Aoi is null.
        AROverlayInstance Aoi = transform.parent.parent.parent.gameObject.GetComponent<AROverlayInstance>();
        Aoi.Reload(Tp);
    }

    /// <summary>
    /// Reloads with the current type unchanged.
    /// </summary>
    public void ToggleMenu()
    {
        string Tp = InfoType.ToString();
        AROverlayInstance Aoi = transform.parent.parent.parent.gameObject.GetComponent<AROverlayInstance>();
        Aoi.Reload(Tp);
    }

    public InfoTypes InfoType;
    /// <summary>
    /// The enum names double as the strings passed to Reload.
    /// </summary>
    public enum InfoTypes
    {
        details,
        relationships,
        menu
    }
}
