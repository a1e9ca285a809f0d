/*
 * In GPS mode, opens a signed web map page for this asset in the browser; otherwise opens the
 * MapLoader panel and loads this asset's maps.
 */
using UnityEngine;

public class MapSceneButton : MonoBehaviour {

	public MapLoader ML;
	public int ARDIID = 8;
	public string Mode = "POSITION";

	public void ShowMap()
	{
		if (Mode=="GPS") 
		{	
			// Launch Browser to Web Page Here.
			ARDIServer S = DataCore.GetCore().GetComponent<ARDIServer>();
			Application.OpenURL(S.Sign("http://" + S.WebURL + "/views/map?asset=" +  ARDIID));
			return;
		}

		ML.gameObject.SetActive(true);
		ML.AssetID = ARDIID;
		ML.Load();
	}
}
