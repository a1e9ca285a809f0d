/*
 * Sets a colour property on each of this renderer's materials according to a shared property's
 * value. The property is looked up in Start and retried each frame until found.
 */
using UnityEngine;

public class StateColorResponse : MonoBehaviour,ISharedPropertyUser
{
	[System.Serializable]
	public class StateColorSet
	{
		public string Value;
		public Color Colour;
	}

	private SharedProperty Prop;
	public StateColorSet[] Colours;
	public string PropertyName;
	public string ShaderProperty;

	void Start()
	{
		Prop = InteractionSystem.Depend(this.gameObject, this, PropertyName);
		PropertyUpdated();
	}

	void Update()
	{
		if (Prop==null)
		{
			Prop = InteractionSystem.Depend(this.gameObject, this, PropertyName);
			PropertyUpdated();
		}
	}

	public void PropertyUpdated()
	{
		if (Prop==null)
		{
			return;
		}

		// The first entry whose value equals the property is used. When nothing matches, the
		// materials keep their current colours.
		foreach (StateColorSet State in Colours)
		{
			if (State.Value == Prop.Value)
			{
				for (int i = 0; i < GetComponent<Renderer>().materials.Length; i++)
				{
					// Materials without the named shader property are skipped, so mixed materials
					// on one renderer are allowed.
					if (GetComponent<Renderer>().materials[i].HasProperty(ShaderProperty))
					{
						GetComponent<Renderer>().materials[i].SetColor(ShaderProperty, State.Colour);
					}
				}
				return;
			}
		}

		return;
	}
}
