/*
 * Attaches a name, description and ID to an object and lets one Identity forward to another. Get
 * and Follow walk the Redirect chain to its last Identity, yielding null if a redirect target has
 * none.
 */
using UnityEngine;


public class Identity : MonoBehaviour {

    public string Name;
    public string Description;

	public GameObject Redirect;
	public int ARDIID=0;

	public Vector3 ViewOffset = new Vector3(0, 0, 0);

	public bool Searchable=true;


	public static Identity Get(GameObject G) {
		Identity ident = G.GetComponent<Identity>();
		if (ident==null)
			return null;
		while (ident!=null && ident.Redirect!=null) {
			ident = ident.Redirect.GetComponent<Identity>();
		}
		return ident;
	}

	public Identity Follow() {
		if (Redirect==null)
			return this;
		Identity R = Redirect.GetComponent<Identity>();
		while (R!=null && R.Redirect!=null) {
			R = R.Redirect.GetComponent<Identity>();
		}
		return R;
	}


}
