/*
 * Pairs desktop materials with mobile replacements. SwapMaterials walks a GameObject and its
 * descendants, replacing each renderer material whose name matches a Desktop entry.
 */
using UnityEngine;
using System;

[Serializable]
public class SwapMat {
	public Material Desktop;
	public Material Mobile;
}

public class MobileMaterial : MonoBehaviour {

	public SwapMat[] Swap;

	private void SwapMaterials(GameObject GO) {
		if (GO.GetComponent<Renderer>()!=null) {
			Material[] Mats = GO.GetComponent<Renderer>().materials;
			for (int i=0;i<Mats.Length;i++) {
				// Renderer.materials returns instances named with an " (Instance)" suffix. The
				// suffix is stripped so the name matches the asset name, and the edited array is
				// assigned back at the end.
				string m = Mats[i].name.Replace(" (Instance)", string.Empty);
				foreach (SwapMat S in Swap) {
					if (m == S.Desktop.name) {
						Mats[i] = S.Mobile;
					}
				}
			}
			GO.GetComponent<Renderer>().materials = Mats;
		}
		for (int cc=0;cc<GO.transform.childCount;cc++) {
			GameObject Child = GO.transform.GetChild(cc).gameObject;
			SwapMaterials(Child);
		}
	}

	void Start () {
	}
}
