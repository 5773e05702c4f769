/*
 * Gives a UI button a pressed look by moving its first child down a sixteenth of a unit on pointer
 * down and back up on pointer up. It also sets a flag on any enclosing DraggableUI while the
 * pointer is over the button. Start caches the child, so pointer events before Start would have no
 * child to move.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DepressButtonOnClick : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    Transform child;

    DraggableUI parentDraggable;

    public void OnPointerDown(PointerEventData eventData)
    {
        // Vector3.down / 16f is (0, -0.0625, 0), and OnPointerUp reverses it by the same amount.
        child.Translate(Vector3.down / 16f);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(parentDraggable)
            parentDraggable.overButtonInWindow = true;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if(parentDraggable)
            parentDraggable.overButtonInWindow = false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        child.Translate(Vector3.up / 16f);
    }

    // Start is called before the first frame update
    void Start()
    {
        child = transform.GetChild(0);

        parentDraggable = GetComponentInParent<DraggableUI>();
    }
}
