// Stand-in for Unity's Physics.Raycast, RaycastHit, Collider, CharacterController and Rigidbody: rays hit Renderer bounds. Not Unity's code.
namespace UnityEngine
{
	public struct RaycastHit
	{
		internal Vector3 m_Point;
		internal Transform m_Transform;

		public Vector3 point { get { return m_Point; } }
		public Transform transform { get { return m_Transform; } }
	}

	public static class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
		}

		// The nearest active object on a layer in the mask whose Renderer bounds the ray enters within maxDistance
		// (a box around the ray's origin is not hit, as in Unity).
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			Vector3 dir = direction.normalized;
			if (dir == Vector3.zero) return false;
			float best = float.PositiveInfinity;
			foreach (GameObject go in GameObject.All)
			{
				if (go == null || !go.activeInHierarchy || ((layerMask >> go.layer) & 1) == 0) continue;
				Renderer r = go.GetComponent<Renderer>();
				if (r == null) continue;
				float t;
				if (!Enter(origin, dir, r.bounds, out t) || t > maxDistance || t >= best) continue;
				best = t;
				hitInfo.m_Point = origin + dir * t;
				hitInfo.m_Transform = go.transform;
			}
			return best != float.PositiveInfinity;
		}

		// Slab test: the distance at which the ray enters the box, if it does from outside.
		static bool Enter(Vector3 o, Vector3 d, Bounds b, out float tEnter)
		{
			Vector3 min = b.min, max = b.max;
			float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, mins = { min.x, min.y, min.z }, maxs = { max.x, max.y, max.z };
			float t0 = float.NegativeInfinity, t1 = float.PositiveInfinity;
			for (int i = 0; i < 3; i++)
			{
				if (System.Math.Abs(ds[i]) < 1e-9f)
				{
					if (os[i] < mins[i] || os[i] > maxs[i]) { tEnter = 0f; return false; }
					continue;
				}
				float a = (mins[i] - os[i]) / ds[i], c = (maxs[i] - os[i]) / ds[i];
				if (a > c) { float s = a; a = c; c = s; }
				if (a > t0) t0 = a;
				if (c < t1) t1 = c;
			}
			tEnter = t0;
			return t0 <= t1 && t0 >= 0f;
		}
	}

	public class Collider : Component
	{
		[SerializeField] bool m_Enabled = true;
		public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
	}

	public class CharacterController : Collider { }

	public class Rigidbody : Component
	{
		[SerializeField] bool m_FreezeRotation;
		public bool freezeRotation { get { return m_FreezeRotation; } set { m_FreezeRotation = value; } }
	}
}
