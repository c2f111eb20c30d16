// Stands in for UnityEngine.EventSystems: the pointer and drag handler interfaces and their event data; the start calls the handlers directly.
namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour
	{
	}

	public class EventSystem : UIBehaviour
	{
		public static EventSystem current { get; }
	}

	public class PointerEventData
	{
		public PointerEventData(EventSystem _eventSystem)
		{
		}

		public Vector2 position { get; set; }
	}

	public interface IPointerDownHandler
	{
		void OnPointerDown(PointerEventData _eventData);
	}

	public interface IPointerUpHandler
	{
		void OnPointerUp(PointerEventData _eventData);
	}

	public interface IBeginDragHandler
	{
		void OnBeginDrag(PointerEventData _eventData);
	}

	public interface IDragHandler
	{
		void OnDrag(PointerEventData _eventData);
	}

	public interface IEndDragHandler
	{
		void OnEndDrag(PointerEventData _eventData);
	}
}
