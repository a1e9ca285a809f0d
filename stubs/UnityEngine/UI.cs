// Stand-in for Unity's UnityEngine.UI (Graphic, Text, Image, Selectable, Button, InputField, ScrollRect): plain state, nothing drawn. Not Unity's code.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;
		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class Text : Graphic
	{
		[SerializeField] string m_Text = "";
		[SerializeField] TextAnchor m_Alignment = TextAnchor.UpperLeft;
		[SerializeField] int m_FontSize = 14;
		[SerializeField] bool m_BestFit;

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public TextAnchor alignment { get { return m_Alignment; } set { m_Alignment = value; } }
		public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
		public bool resizeTextForBestFit { get { return m_BestFit; } set { m_BestFit = value; } }
	}

	public class Image : Graphic
	{
		[SerializeField] Sprite m_Sprite;
		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		static Transform Root(Transform t) { while (t.parent != null) t = t.parent; return t; }

		// The nearest active, enabled, interactable Selectable under the same root (canvas) whose world y is lower.
		public Selectable FindSelectableOnDown()
		{
			// Unity instead follows a Selectable's explicit navigation setting when it has one.
			// Otherwise it scores each active Selectable, on any canvas, by how closely it lies
			// along the down direction, so its pick can differ from this nearest lower one.
			Vector3 p = transform.position;
			Transform root = Root(transform);
			Selectable best = null;
			float bestD = float.PositiveInfinity;
			foreach (GameObject go in GameObject.All)
			{
				if (go == null || !go.activeInHierarchy) continue;
				Selectable s = go.GetComponent<Selectable>();
				if (s == null || s == this || !s.enabled || !s.m_Interactable) continue;
				Vector3 d = s.transform.position - p;
				if (d.y >= 0f || Root(s.transform) != root) continue;
				float dd = Vector3.Dot(d, d);
				if (dd < bestD) { bestD = dd; best = s; }
			}
			return best;
		}
	}

	public class Button : Selectable { }

	public class InputField : Selectable
	{
		[SerializeField] string m_Text = "";
		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }

		// Focusing a field here just makes it the EventSystem's selected object.
		public void ActivateInputField() { Select(EventSystem.current, null); }
		public virtual void OnPointerClick(PointerEventData eventData) { Select(eventData != null ? eventData.eventSystem : null, eventData); }

		void Select(EventSystem es, BaseEventData data)
		{
			if (es == null) es = EventSystem.current;
			if (es != null) es.SetSelectedGameObject(gameObject, data);
		}
	}

	public class ScrollRect : UIBehaviour
	{
		[SerializeField] float m_Vertical = 1f;
		// 1 is the top, 0 the bottom; kept within that range.
		public float verticalNormalizedPosition { get { return m_Vertical; } set { m_Vertical = Mathf.Clamp01(value); } }
	}
}
