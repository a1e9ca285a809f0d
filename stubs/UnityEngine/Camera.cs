// Stand-in for Unity's Camera: Camera.main and a plain perspective (60 degrees vertical) over the screen. Not Unity's code.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// The first enabled Camera on an active GameObject, in creation order.
		public static Camera main
		{
			get
			{
				foreach (GameObject go in GameObject.All)
				{
					if (go == null || !go.activeInHierarchy) continue;
					Camera c = go.GetComponent<Camera>();
					if (c != null && c.enabled) return c;
				}
				return null;
			}
		}

		// Pixels per unit of tan(angle) for a vertical field of view of 60 degrees.
		static float Focal { get { return Screen.height * 0.5f / (float)Math.Tan(Math.PI / 6.0); } }

		// x, y in pixels from the bottom left; z = distance along the camera's forward.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Transform t = transform;
			Vector3 d = position - t.position;
			float x = Vector3.Dot(d, t.right), y = Vector3.Dot(d, t.up), z = Vector3.Dot(d, t.forward);
			float f = Focal;
			return new Vector3(Screen.width * 0.5f + x / z * f, Screen.height * 0.5f + y / z * f, z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			Transform t = transform;
			float f = Focal;
			Vector3 dir = t.forward + t.right * ((position.x - Screen.width * 0.5f) / f) + t.up * ((position.y - Screen.height * 0.5f) / f);
			return new Ray(t.position, dir);
		}
	}
}
