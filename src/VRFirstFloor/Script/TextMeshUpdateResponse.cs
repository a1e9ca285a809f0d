/*
 * Writes a prefix plus a shared variable's string form into a TextMesh on each change. The
 * variable is looked up in Start and retried each frame until found, and both subscriptions are
 * removed on destroy.
 */
using UnityEngine;
        
public class TextMeshUpdateResponse : MonoBehaviour,ISharedPropertyUser {

	public TextMesh ToUpdate;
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
		// A late connection here does not call PropertyUpdated, so the text changes on the next
		// notification.
		if (Prop==null)
		{
			Prop = (SharedVariable)InteractionSystem.Depend(this.gameObject, this, VarName);
		}
	}
	
	public void PropertyUpdated()
	{
		if (Prop!=null)
		{
			ToUpdate.text = Prefix+Prop.AsString();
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
