// Stand-in for Unity's Object: base of engine-owned objects; a destroyed one compares equal to null. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Object
	{
		string m_name = "";
		internal bool dead;
		internal static readonly List<Object> pending = new List<Object>();   // Destroy waits here until the end of the frame

		public string name
		{
			get { return this is Component c && c.gameObject is GameObject g ? g.name : m_name; }
			set { if (this is Component c && c.gameObject is GameObject g) g.name = value; else m_name = value; }
		}

		static bool Alive(Object o) { return !(o is null) && !o.dead; }
		public static bool operator ==(Object a, Object b) { return Alive(a) ? ReferenceEquals(a, b) : !Alive(b); }
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj)
		{
			if (!Alive(obj)) return;
			if (obj is Transform)
			{
				Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the game object instead.");
				return;
			}
			if (!pending.Contains(obj)) pending.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target) { }

		// Live objects of the type (or components of it) on active GameObjects; the array's own type is `type`[].
		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject g in GameObject.All)
			{
				if (!g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) found.Add(g);
				foreach (Component c in g.components) if (type.IsInstanceOfType(c)) found.Add(c);
			}
			var result = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(result);
			return result;
		}

		internal static void DestroyPending()
		{
			while (pending.Count > 0)
			{
				Object o = pending[0];
				pending.RemoveAt(0);
				o.DestroyNow();
			}
		}

		internal virtual void DestroyNow() { dead = true; }
	}
}
