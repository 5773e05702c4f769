/*
 * A UI window that can be shown or hidden and that asks the parent PlayerUI to bring it to the
 * front when clicked.
 */
using static DraggingItem;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class UIWindow : MonoBehaviour, IPointerDownHandler    
{
    private WindowType windowType;
    DraggableUI draggable;
    bool hasDrag;

    public bool showWindow;


	// Use this for initialization
	void Start () {
        hasDrag = TryGetComponent<DraggableUI>(out draggable);
        showWindow = gameObject.activeSelf;
    }

    public void ShowWindow()
    {
        showWindow = true;
        gameObject.SetActive(true);
    }

    public void HideWindow()
    {
        showWindow = false;
        gameObject.SetActive(false);
        // Clears the drag helper's hover flag, since a hidden window can't get a pointer-exit.
        if (hasDrag)
        {
            draggable.overButtonInWindow = false;
        }
    }
	public void OnPointerDown(PointerEventData eventData)
	{
        // Needs a PlayerUI on an ancestor; otherwise this line throws.
        GetComponentInParent<PlayerUI>().BringToFront(this);
	}
}
