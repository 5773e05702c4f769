// Stand-in for Unity's UnityEngine.EventSystems: the EventSystem keeping the selected object, event data and the
// handler interfaces (pointer events are delivered by calling the handlers, as Unity's event system would).
using System;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public InputButton button;
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    /// <summary>Keeps the selected object; the enabled one in the scene is current.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        GameObject m_Selected;

        public GameObject currentSelectedGameObject => m_Selected;

        /// <summary>Deselects the old object and selects go, telling their ISelectHandler/IDeselectHandler.</summary>
        public void SetSelectedGameObject(GameObject go)
        {
            if (m_Selected == go) return;
            GameObject old = m_Selected;
            m_Selected = go;
            if (old != null)
                foreach (IDeselectHandler h in old.GetComponents<IDeselectHandler>()) h.OnDeselect(new BaseEventData(this));
            if (go != null)
                foreach (ISelectHandler h in go.GetComponents<ISelectHandler>()) h.OnSelect(new BaseEventData(this));
        }

        void OnEnable()
        {
            if (current == null) current = this;
        }
        void OnDisable()
        {
            if (current == this) current = null;
        }
    }
}
