using UnityEngine;

public class DataCore : MonoBehaviour {

	public bool KeepAlive;

	public static bool LoadedBaseScene=false;

	public static GameObject Core=null;

    public static GameObject LoadDefaultPrefab(string Pth) {
        return Resources.Load< GameObject>("Ixvolix/Default/" + Pth);
    }

    public static Material LoadDefaultMaterial(string Pth) {
        return Resources.Load<Material>("Ixvolix/Default/" + Pth); 
    }

    /// <summary>
    /// Resolves once and caches the object named DataCore, otherwise the main camera's object.
    /// Returns null when neither exists, because Camera.main is then null.
    /// </summary>
    public static GameObject GetCore() {
        if (Core!=null)
			return Core;
		GameObject c = GameObject.Find("DataCore");
		if (c!=null) {
			Core = c;
			return Core;
		}

        // If we get this far then we need to attempt to set the data core as the camera core. 
		try {
            Core = Camera.main.gameObject;
		}
		
		catch {
			return null;
		}
		return Core;
	}

	void Start () {
		if (KeepAlive)
			DontDestroyOnLoad (this);

	}
}
