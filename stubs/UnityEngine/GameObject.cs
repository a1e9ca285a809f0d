// Stand-in for Unity's GameObject: active state, components and (through its transform) the hierarchy. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> All = new List<GameObject>();   // every live GameObject, in creation order
		internal readonly List<Component> components = new List<Component>();     // [0] is always the transform
		internal bool activeSelfField = true;
		bool dying;   // being destroyed: counts as inactive
		readonly Transform m_transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			All.Add(this);
			m_transform = (Transform)Attach(new RectTransform());
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public bool activeSelf { get { return activeSelfField; } }
		public bool activeInHierarchy
		{
			get { return activeSelfField && !dying && !dead && (m_transform.parent is null || m_transform.parent.gameObject.activeInHierarchy); }
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

		public void SetActive(bool value)
		{
			if (activeSelfField == value) return;
			bool was = activeInHierarchy;
			activeSelfField = value;
			if (activeInHierarchy != was) Activated(!was);
		}

		// This object's activeInHierarchy just became `on`: Awake / OnEnable or OnDisable down the hierarchy.
		internal void Activated(bool on)
		{
			foreach (Component c in components.ToArray())
			{
				if (activeInHierarchy != on) return;   // a message changed it again
				if (on) c.Activate(); else c.Deactivate();
			}
			foreach (Transform child in m_transform.children.ToArray())
				if (child.gameObject.activeSelfField) child.gameObject.Activated(on);
		}

		public T AddComponent<T>() where T : Component
		{
			var c = (T)Attach((Component)Activator.CreateInstance(typeof(T), true));
			c.EngineAwake();
			if (activeInHierarchy) c.Activate();   // otherwise Awake waits for the first activation
			return c;
		}

		internal Component Attach(Component c)
		{
			c.gameObjectField = this;
			components.Add(c);
			return c;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject g in All) if (g.activeInHierarchy && g.name == name) return g;
			return null;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T t) return t;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components) if (c is T t) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] found = GetComponentsInChildren<T>(includeInactive);
			return found.Length > 0 ? found[0] : default(T);
		}

		// Depth first, this object first; only active objects unless includeInactive.
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components) if (c is T t) list.Add(t);
			foreach (Transform child in m_transform.children) child.gameObject.Collect(list, includeInactive);
		}

		// With its children: OnDisable (if it was active), OnDestroy (if awoken), then gone.
		internal override void DestroyNow()
		{
			if (dead) return;
			bool was = activeInHierarchy;
			dying = true;
			if (was) Activated(false);
			Teardown();
			m_transform.Detach();
		}

		void Teardown()
		{
			foreach (Component c in components.ToArray()) c.Destroyed();
			foreach (Transform child in m_transform.children.ToArray()) child.gameObject.Teardown();
			foreach (Component c in components) c.dead = true;
			dead = true;
			All.Remove(this);
		}
	}
}
