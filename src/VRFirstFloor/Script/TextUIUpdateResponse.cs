/*
 * Mirrors a shared variable into a UI Text with a prefix. A value of "^" instead shows grey "NO
 * DATA", and other values are drawn in black. The variable is looked up in Start and retried each
 * frame until found, and both subscriptions are removed on destroy.
 */
using UnityEngine;
using UnityEngine.UI;
        
public class TextUIUpdateResponse : MonoBehaviour,ISharedPropertyUser {

	public Text ToUpdate;
	private SharedVariable Prop;
	private float Speed;
	public string VarName = string.Empty;
	public string Prefix = string.Empty;
	
	void Start()
	{
		Prop = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, VarName);
		PropertyUpdated();
	}
	
	void Update()
	{
		if (Prop==null)
		{
			Prop = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, VarName);
		}
	}
	
	public void PropertyUpdated()
	{
		if (Prop!=null)
		{
			if (Prop.Value=="^")
			{
				ToUpdate.text = "NO DATA";
				ToUpdate.color = Color.grey;
			}
			else
			{
				// The colour is reset to black each time, so recovering from "^" undoes the grey.
				ToUpdate.text = Prefix+Prop.AsString();
				ToUpdate.color = Color.black;
			}
		}
	}
	
	void OnDestroy()
	{
		if (Prop!=null)
		{
			Prop.Unsubscribe(this.gameObject);
			Prop.Unsubscribe(this);
		}
	}
}
