// Stand-in for Unity's Component: something attached to a GameObject; engine hooks for the built-in components. Not Unity's code.
namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject gameObjectField;
		internal bool awoken;   // Awake sent (or due no more): set on the first activation of its GameObject

		public GameObject gameObject { get { return gameObjectField; } }
		public Transform transform { get { return gameObjectField.transform; } }
		public T GetComponent<T>() { return gameObjectField.GetComponent<T>(); }

		// Called once when the component is added (before Awake), so built-ins can initialise.
		internal virtual void EngineAwake() { }
		// Called by Host.Frame after Update and coroutines, before LateUpdate, while Running.
		internal virtual void EngineFrame() { }
		// A Unity message by name (only MonoBehaviours have them).
		internal virtual void Message(string message) { }

		internal bool Enabled { get { return !(this is Behaviour b) || b.enabled; } }
		internal bool Running { get { return !dead && gameObjectField.activeInHierarchy && Enabled; } }

		internal void Activate()
		{
			if (!awoken) { awoken = true; Message("Awake"); }
			if (Enabled && !dead) Message("OnEnable");
		}

		internal void Deactivate()
		{
			if (awoken && Enabled) Message("OnDisable");
			Coroutine.StopAll(this);
		}

		internal void Destroyed()
		{
			if (awoken) Message("OnDestroy");
			Coroutine.StopAll(this);
		}

		internal override void DestroyNow()
		{
			if (dead) return;
			if (gameObjectField.activeInHierarchy) Deactivate();
			Destroyed();
			gameObjectField.components.Remove(this);
			dead = true;
		}
	}

	public class Behaviour : Component
	{
		[SerializeField] bool m_Enabled = true;

		// Disabled: no Start/Update/LateUpdate/OnGUI; OnEnable / OnDisable on changes while the object is active.
		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value) return;
				m_Enabled = value;
				if (awoken && gameObjectField.activeInHierarchy) Message(value ? "OnEnable" : "OnDisable");
			}
		}
	}
}
