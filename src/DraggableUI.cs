/*
 * Lets a UI window be dragged by a strip along its top edge. Pointer enter and exit track
 * hovering, and each LateUpdate decides from the cursor height whether the cursor is in the strip,
 * showing or hiding the drag icon on the parent PlayerUI. A press inside the strip records the
 * cursor's offset, and later LateUpdates move the window to keep that offset until the mouse is
 * released. Setting overButtonInWindow from outside turns the strip off.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class DraggableUI : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    private bool inDragArea, overElement, dragging;
    public bool overButtonInWindow;
    private RectTransform trans;
    private Canvas renderCanvas;
    [SerializeField] private int dragHeight;

    private Vector2 dragPos;


    private PlayerUI parentUIHandler;

    public void OnPointerUp(PointerEventData eventData)
    {
        dragging = false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (!inDragArea) return;

        // Keeping the offset holds the grab point under the cursor instead of snapping the
        // window's anchor to it.
        dragPos = parentUIHandler.cursorPosition - trans.anchoredPosition;
        dragging = true;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        overElement = true;
    }
    public void OnPointerExit(PointerEventData eventData)
    {
        overElement = false;
    }

    void LateUpdate()
    {
        Vector2 cursorPos = parentUIHandler.cursorPosition;

        if (Input.GetMouseButtonUp(0))
        {
            dragging = false;
        }

        Vector2 trueSize = trans.sizeDelta;

        // inDragArea only changes while hovered, so it keeps its last value after the cursor
        // leaves.
        if (overElement)
        {
            if (overButtonInWindow)
            {
                parentUIHandler.HideDragIcon();
                inDragArea = false;
            }
            else if (cursorPos.y > trans.anchoredPosition.y + (trueSize.y / 2) - dragHeight)
            {
                parentUIHandler.ShowDragIcon();
                inDragArea = true;
            }
            else
            {
                parentUIHandler.HideDragIcon();
                inDragArea = false;
            }

        }



        if (dragging)
        {
            trans.anchoredPosition = cursorPos - dragPos;
        }
    }

    void Start()
    {
        trans = GetComponent<RectTransform>();
        renderCanvas = GetComponentInParent<Canvas>();
        parentUIHandler = GetComponentInParent<PlayerUI>();
    }
}
