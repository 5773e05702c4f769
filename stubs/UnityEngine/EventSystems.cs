// Stand-in for Unity's UnityEngine.EventSystems: the EventSystem keeping the selected object and delivering pointer
// events from the mouse to the UI object the host says the pointer is over, event data and the handler interfaces.
using System;
using System.Collections.Generic;
using UnityEngine.UI;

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

    /// <summary>Keeps the selected object and delivers pointer events in its update; the enabled one in the scene is current.</summary>
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        GameObject m_Selected;
        List<GameObject> m_Hovered = new List<GameObject>();
        readonly GameObject[] m_Pressed = new GameObject[2];
        Button m_PressedButton;

        /// <summary>Host: the UI object under the pointer (Unity finds it by a raycast), or null over the world.</summary>
        public GameObject pointerOver { get; set; }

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

        /// <summary>
        /// Exit to the objects the pointer left and enter to those it entered (the object and its parents); a press
        /// of the left or right button goes down to the nearest handler at or above the object and up to that handler
        /// on release; a left press and release on the same Button clicks it.
        /// </summary>
        void Update()
        {
            GameObject over = pointerOver != null && pointerOver.activeInHierarchy ? pointerOver : null;
            List<GameObject> chain = new List<GameObject>();
            for (Transform t = over != null ? over.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            PointerEventData data = new PointerEventData(this);
            foreach (GameObject go in m_Hovered)
                if (!chain.Contains(go)) Execute<IPointerExitHandler>(go, h => h.OnPointerExit(data));
            foreach (GameObject go in chain)
                if (!m_Hovered.Contains(go)) Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
            m_Hovered = chain;

            Button button = over != null ? over.GetComponentInParent<Button>() : null;
            for (int b = 0; b < m_Pressed.Length; b++)
            {
                PointerEventData press = new PointerEventData(this) { button = (PointerEventData.InputButton)b };
                if (Input.GetMouseButtonDown(b))
                {
                    m_Pressed[b] = chain.Find(go => Execute<IPointerDownHandler>(go, h => h.OnPointerDown(press)));
                    if (b == 0) m_PressedButton = button;
                }
                if (!Input.GetMouseButtonUp(b)) continue;
                Execute<IPointerUpHandler>(m_Pressed[b], h => h.OnPointerUp(press));
                m_Pressed[b] = null;
                if (b == 0 && button != null && button == m_PressedButton && button.isActiveAndEnabled) button.onClick.Invoke();
            }
        }

        /// <summary>Calls the active handlers of type T on go (none for a destroyed object); true if it has one.</summary>
        static bool Execute<T>(GameObject go, Action<T> call)
        {
            if (go == null) return false;
            bool any = false;
            foreach (T h in go.GetComponents<T>())
            {
                if (!(h is Behaviour b) || !b.isActiveAndEnabled) continue;
                any = true;
                try { call(h); }
                catch (Exception e) { PlayerLoop.LogException(e); }
            }
            return any;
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
