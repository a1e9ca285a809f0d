/*
 * Provides a helper that destroys a GameObject along with its descendants, recursing into the
 * children first.
 */
using UnityEngine;

public class NotOnMobile : MonoBehaviour {

	void DestroyAllChildren(GameObject GO) {
		for (int i=0;i<GO.transform.childCount;i++) {
			GameObject Child = GO.transform.GetChild(i).gameObject;
			DestroyAllChildren(Child);
		}
		Destroy (GO);
	}

	void Start () {
		
	}
}
