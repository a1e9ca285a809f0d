using UnityEngine;

public class OnlyOnMobile : MonoBehaviour {

	void DestroyAllChildren(GameObject GO) {
		for (int i=0;i<GO.transform.childCount;i++) {
			GameObject Child = GO.transform.GetChild(i).gameObject;
			DestroyAllChildren(Child);
		}
		Destroy (GO);
	}

	void Start () {
		#if !UNITY_IPHONE && !UNITY_ANDROID
		DestroyAllChildren(gameObject);
		#endif
	}
}
