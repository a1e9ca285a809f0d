/*
 * Colours a UI Image from a shared variable using a list of value-to-colour states. The variable
 * is looked up in Start and retried each frame until found. Each change picks the colour for the
 * new value, and OnDestroy removes the subscriptions.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
        
public class SpriteUIColourResponse : MonoBehaviour,ISharedPropertyUser {

	public Image ToUpdate;
	private SharedVariable Prop;
	private float Speed;
	public string VarName = string.Empty;

    [System.Serializable]
    public class State
    {
        public string Value;
        public Color Colour;

        public State(string S, Color C)
        {
            Value = S;
            Colour = C;
        }
    }

    public List<State> States = new List<State>();
	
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
			PropertyUpdated();
		}
	}
	
	public void PropertyUpdated()
	{
		if (Prop!=null)
		{
            // Green is used when no state matches the value.
            Color C = Color.green;
            // The first state with an equal value wins, so duplicate values after it are ignored.
            foreach (State T in States)
            {
                if (Prop.Value == T.Value)
                {
                    C = T.Colour;
                    break;
                }
            }

            ToUpdate.color = C;
		}
	}
	
	void OnDestroy()
	{
		if (Prop!=null)
		{
			// Both the object and the component are unsubscribed, matching the pair passed to
			// Depend.
			Prop.Unsubscribe(this.gameObject);
			Prop.Unsubscribe(this);
		}
	}
}
