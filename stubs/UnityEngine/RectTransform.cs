// Stand-in for Unity's RectTransform and RectTransformUtility: a 2D rectangle with point anchors at the parent's pivot. Not Unity's code.
using System;

namespace UnityEngine
{
	// Plain model: the anchors are one point, the parent's pivot, so sizeDelta is the size and
	// anchoredPosition is localPosition's x and y.
	public class RectTransform : Transform
	{
		[SerializeField] Vector2 m_SizeDelta;
		[SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

		public Vector2 sizeDelta { get { return m_SizeDelta; } set { m_SizeDelta = value; } }
		public Vector2 pivot { get { return m_Pivot; } set { m_Pivot = value; } }   // the rectangle moves, the position stays

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		// The lower left corner relative to the anchor; setting it keeps the upper right corner.
		public Vector2 offsetMin
		{
			get { return anchoredPosition - new Vector2(m_SizeDelta.x * m_Pivot.x, m_SizeDelta.y * m_Pivot.y); }
			set
			{
				Vector2 d = value - offsetMin;
				m_SizeDelta = m_SizeDelta - d;
				anchoredPosition = anchoredPosition + new Vector2(d.x * (1f - m_Pivot.x), d.y * (1f - m_Pivot.y));
			}
		}

		// In local space, around the pivot.
		public Rect rect
		{
			get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
		}
	}

	public static class RectTransformUtility
	{
		// Plain version for an overlay canvas (screen pixels are world units; the camera is not used): the screen point,
		// taken along +z onto the rectangle's plane, in the rectangle's local space. False if the plane is edge-on.
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = Vector2.zero;
			Vector3 n = rect.rotation * Vector3.forward, o = rect.position;
			if (Math.Abs(n.z) < 1e-6f) return false;
			float z = o.z + ((o.x - screenPoint.x) * n.x + (o.y - screenPoint.y) * n.y) / n.z;
			Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, z));
			localPoint = new Vector2(local.x, local.y);
			return true;
		}
	}
}
