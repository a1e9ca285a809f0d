using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Switches the parent's background between a nearly opaque and a half transparent look
/// for better visibility in harsh light.
/// </summary>
public class HighContrastButton : MonoBehaviour {

    /// <summary>
    /// Toggles the alpha of the parent's image between 0.95 and 0.5.
    /// </summary>
    public void Toggle()
    {
        Image ButtonImage = transform.parent.gameObject.GetComponent<Image>();
        // Any alpha below 0.9 counts as see-through, so a starting alpha of 0.7 jumps to 0.95 on
        // the first press. Red, green and blue are kept.
        if (ButtonImage.color.a < 0.9f)
        {
            ButtonImage.color = new Color(ButtonImage.color.r, ButtonImage.color.g, ButtonImage.color.b, 0.95f);
        }
        else
        {
            ButtonImage.color = new Color(ButtonImage.color.r, ButtonImage.color.g, ButtonImage.color.b, 0.5f);

        }
    }
}
