using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// InvisButton is an extended text element that can serve as an invisible hit target for a button.
/// </summary>
public class InvisButton : Text {

    /// <summary>
    /// Adds nothing to Text's own setup. The subclass only provides a separate component type.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
    }

}
