// Stand-in for UnityEngine.EventSystems: the drag-end handler interface and its (empty) event data.
namespace UnityEngine.EventSystems
{
    public class PointerEventData { }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}
