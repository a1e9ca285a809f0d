// Stand-in for Unity's Renderer, MeshRenderer and Material: materials with colours and a texture offset; bounds from the transform. Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		// Colour properties by name; "_Color" (white) is there from the start, others once set.
		readonly Dictionary<string, Color> colors = new Dictionary<string, Color> { { "_Color", Color.white } };
		internal Renderer owner; // the renderer this instance was made for

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Vector2 mainTextureOffset { get; set; }

		public bool HasProperty(string name) { return name != null && colors.ContainsKey(name); }
		public void SetColor(string name, Color value) { colors[name] = value; }
		public Color GetColor(string name) { Color c; return name != null && colors.TryGetValue(name, out c) ? c : default(Color); }

		internal Material Instance(Renderer forRenderer)
		{
			Material m = new Material { name = name + " (Instance)", mainTextureOffset = mainTextureOffset, owner = forRenderer };
			foreach (KeyValuePair<string, Color> p in colors) m.colors[p.Key] = p.Value;
			return m;
		}
	}

	public class Renderer : Component
	{
		[SerializeField] bool m_Enabled = true;
		[SerializeField] Material[] m_Materials = new Material[0];

		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

		// Unity's rule: reading material(s) gives this renderer its own copies of shared materials (named "... (Instance)").
		Material[] Owned()
		{
			Material[] a = (Material[])m_Materials.Clone();
			for (int i = 0; i < a.Length; i++)
				if (a[i] != null && a[i].owner != this) a[i] = a[i].Instance(this);
			return m_Materials = a;
		}

		public Material material { get { Material[] a = Owned(); return a.Length > 0 ? a[0] : null; } }
		public Material[] materials { get { return (Material[])Owned().Clone(); } set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; } }

		// Centred on the transform, as big as its world scale (a unit mesh).
		public Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				return new Bounds(transform.position, new Vector3(System.Math.Abs(s.x), System.Math.Abs(s.y), System.Math.Abs(s.z)));
			}
		}
	}

	public class MeshRenderer : Renderer { }
}
