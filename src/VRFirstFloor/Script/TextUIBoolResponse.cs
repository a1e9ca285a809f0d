/*
 * Shows a shared variable as one of two texts on a UI Text, with "NO DATA" for the value "^". The
 * variable is looked up in Start and retried each frame until found, and both subscriptions are
 * removed on destroy.
 */
using UnityEngine;
using UnityEngine.UI;
        
public class TextUIBoolResponse : MonoBehaviour,ISharedPropertyUser {

	public Text ToUpdate;
	private SharedVariable Prop;
	private float Speed;
	public string VarName = string.Empty;

	public string ZeroText = "Off";
	public string OneText = "On";
	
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
			// "^" is checked first, so it never reaches the on/off test.
			if (Prop.Value=="^")
			{
				ToUpdate.text = "NO DATA";
				return;
			}

			// Any value other than "0", including an empty string, shows OneText.
			if (Prop.Value!="0")
			{
				ToUpdate.text = OneText;
			}
			else
			{
				ToUpdate.text = ZeroText;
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
