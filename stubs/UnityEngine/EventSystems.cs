// Stand-in for Unity's UnityEngine.EventSystems (UIBehaviour, EventSystem, BaseEventData, PointerEventData): plain selection state. Not Unity's code.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		protected virtual void Awake() { }
	}

	public class BaseEventData
	{
		internal readonly EventSystem eventSystem;
		public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
	}

	public class PointerEventData : BaseEventData
	{
		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
	}

	public class EventSystem : UIBehaviour
	{
		GameObject m_Selected;

		// The last enabled EventSystem on an active GameObject.
		public static EventSystem current
		{
			get
			{
				EventSystem found = null;
				foreach (GameObject go in GameObject.All)
				{
					if (go == null || !go.activeInHierarchy) continue;
					EventSystem es = go.GetComponent<EventSystem>();
					if (es != null && es.enabled) found = es;
				}
				return found;
			}
		}

		public GameObject currentSelectedGameObject { get { return m_Selected; } }
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { m_Selected = selected; }
	}
}
