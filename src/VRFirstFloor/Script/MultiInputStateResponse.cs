/*
 * Combines several shared properties into one state string written to WriteProperty. Each entry
 * whose property equals its TargetValue supplies its State, and DefaultPropertyValue is used when
 * none match. Nothing is written until every listed property has been found. Update keeps retrying
 * the lookups after a failed Start.
 */
using UnityEngine;

public class MultiInputStateResponse : MonoBehaviour,ISharedPropertyUser
{
	[System.Serializable]
	public class MultiInputProperty
	{
		[HideInInspector]
		public SharedProperty Prop;
		public string Property = string.Empty;
		public string TargetValue = string.Empty;
		public string State = string.Empty;
	}

	public MultiInputProperty[] Properties;
	private bool AllDone = false;

	public string DefaultPropertyValue = "Offline";
	public string WriteProperty = string.Empty;

	void Start()
	{
		// AllDone ends true only if every lookup succeeds. An empty Properties array counts as
		// done.
		AllDone = true;

		for (int i = 0; i < Properties.Length; i++)
		{
			Properties[i].Prop = InteractionSystem.Depend(this.gameObject, this, Properties[i].Property);
			if (Properties[i].Prop==null)
			{
				AllDone = false;
			}
		}

		PropertyUpdated();
	}

	void Update()
	{
		// Redoes every lookup each frame until all succeed, then publishes the combined value
		// once.
		if (!AllDone)
		{
			AllDone = true;

			for (int i = 0; i < Properties.Length; i++)
			{
				Properties[i].Prop = InteractionSystem.Depend(this.gameObject, this, Properties[i].Property);
				if (Properties[i].Prop==null)
				{
					AllDone = false;
				}
			}

			if (AllDone)
			{
				PropertyUpdated();
			}
		}
	}
	
	public void PropertyUpdated()
	{
		if (!AllDone) return;

		string Final = DefaultPropertyValue;

		// All entries are checked and later matches overwrite earlier ones, so the last matching
		// entry in the array wins.
		for (int i = 0; i < Properties.Length; i++)
		{
			if (Properties[i].Prop.Value==Properties[i].TargetValue)
			{
				Final = Properties[i].State;
			}
		}

		InteractionSystem.SetValue(WriteProperty,Final);
	}
}
