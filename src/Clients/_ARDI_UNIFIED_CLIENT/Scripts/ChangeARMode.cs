using UnityEngine;

/// <summary>
/// ChangeARMode is intended to be used as a target for a button click to cycle the app mode from info to ident to marker
/// </summary>
public class ChangeARMode : MonoBehaviour {

    /// <summary>
    /// This will change the ARMode to the next mode in the list
    /// </summary>
    public void NextARMode()
    {
        // The mode is held by the ARMode component on the DataCore object, so every button cycles
        // the same shared mode.
        ARMode AM = DataCore.GetCore().GetComponent<ARMode>();
        AM.Next();
    }
	

}
