using UnityEngine;

// Sits on a 2D overlay: links it back to the object whose element it shows
public class AROverlayInstance : MonoBehaviour {

    public GameObject Original;

    // Show the element in another view: "details", "relationships" or "menu"
    public void Reload(string Type)
    {
        IAR2D Element = null;

        if (Original != null)
        {
            Element = Original.GetComponent<IAR2D>();
        }

        if (Element == null)
        {
            Debug.LogWarning("No AR element to reload on " + name);
            return;
        }

        Element.Refresh(Type);
    }
}
