/*
 * Button handler that steps back by calling MultiTagger.Back.
 */
using UnityEngine;

public class HistoryGoBack : MonoBehaviour {

	public void GoBack() {
        MultiTagger.Back();
    }

}
