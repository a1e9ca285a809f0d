// Stand-in for Unity's Object.Instantiate: clones a GameObject hierarchy by the serialization copy rule. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public partial class Object
	{
		// Clones the whole hierarchy of a GameObject (or of a component's GameObject, returning the matching component).
		// Copied: public and [SerializeField] fields of serializable kinds; references into the hierarchy point at the clones.
		public static T Instantiate<T>(T original) where T : Object
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source is null)
			{
				var copy = (Object)original.MemberwiseClone();
				copy.m_name = original.name + "(Clone)";
				return (T)copy;
			}
			var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			var made = new List<GameObject>();
			GameObject root = Shell(source, null, map, made);
			root.name = source.name + "(Clone)";
			foreach (var pair in map)
				if (pair.Key is Component) CopyFields(pair.Key, pair.Value, map, 0);
			root.transform.position = source.transform.position; // a clone at the top keeps the original's world pose
			root.transform.rotation = source.transform.rotation;
			foreach (GameObject g in made)
				for (int i = 1; i < g.components.Count; i++) g.components[i].EngineAwake();
			if (root.activeInHierarchy) root.Activated(true);
			return (T)map[original];
		}

		// Makes the clone objects and empty components (constructors and field initialisers run once, as in Unity).
		static GameObject Shell(GameObject src, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
		{
			var g = new GameObject(src.name);
			made.Add(g);
			g.layer = src.layer;
			g.activeSelfField = src.activeSelf;
			if (parent != null) g.transform.Attach(parent);
			map[src] = g;
			map[src.transform] = g.transform;
			for (int i = 1; i < src.components.Count; i++)
			{
				Component c = src.components[i];
				map[c] = g.Attach((Component)Activator.CreateInstance(c.GetType(), true));
			}
			foreach (Transform child in src.transform.children) Shell(child.gameObject, g.transform, map, made);
			return g;
		}

		static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = dst.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
					if (serialized && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType))
						f.SetValue(dst, CopyValue(f.FieldType, f.GetValue(src), map, depth));
				}
		}

		// Kinds Unity serializes: primitives, strings, enums, Unity structs, Objects, [Serializable] classes, and arrays / List<> of these.
		static bool Serializable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Plain(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Plain(t.GetGenericArguments()[0]);
			return Plain(t);
		}

		static bool Plain(Type t)
		{
			if (t.IsPrimitive || t == typeof(string) || t.IsEnum || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !t.IsArray
				&& !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System");
		}

		static object CopyValue(Type t, object v, Dictionary<Object, Object> map, int depth)
		{
			if (v == null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object clone) ? clone : o;
			if (t.IsPrimitive || t.IsEnum || v is string || t.Assembly == typeof(Object).Assembly && t.IsValueType) return v;
			if (v is Array a)
			{
				Type e = t.GetElementType();
				Array r = Array.CreateInstance(e, a.Length);
				for (int i = 0; i < a.Length; i++) r.SetValue(CopyValue(e, a.GetValue(i), map, depth), i);
				return r;
			}
			if (v is IList list)
			{
				Type e = t.GetGenericArguments()[0];
				var r = (IList)Activator.CreateInstance(t);
				foreach (object item in list) r.Add(CopyValue(e, item, map, depth));
				return r;
			}
			if (depth >= 7) return null;   // Unity also stops nesting serialized classes
			object copy = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
			CopyFields(v, copy, map, depth + 1);
			return copy;
		}
	}
}
