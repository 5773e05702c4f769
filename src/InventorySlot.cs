/*
 * One slot of an inventory window, which shows an item and starts drags. A press on an item
 * records the cursor, and once it moves more than 5 units, Update hands a DraggingItem to the
 * parent PlayerUI and hides the slot's own image. Pointer up, which Unity sends to the slot that
 * was pressed, asks PlayerUI to complete the drop, restores the image if that fails and clears all
 * drag state. Enter and exit report the hovered window type and slot index to PlayerUI and toggle
 * the item tooltip.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class InventorySlot : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private Image itemImage = null;
    [SerializeField] private TextMeshProUGUI itemAmount = null;

    public Item currentItem;

    PlayerUI parentUI;

    bool tryingDrag;

    public DraggingItem.WindowType windowType; //Where is this window?
    public int slotNumber; //What number is this slot?

    bool hide;

    Vector2 cursorPosAtDragAttempt;

    // Start is called before the first frame update
    void Start()
    {
        parentUI = GetComponentInParent<PlayerUI>();
    }

    // Update is called once per frame
    void Update()
    {
        // This repeats every frame past the threshold until pointer up, writing the same
        // DraggingItem each time.
        if (tryingDrag && Vector2.Distance(parentUI.cursorPosition, cursorPosAtDragAttempt) > 5f)
        {

            if (currentItem.isItem == false) return;

            Sprite s = SpriteHandler.GetSprite(currentItem);

            parentUI.currentDraggingItem = new DraggingItem
            {
                draggedFrom = windowType,
                slot = slotNumber,
                sprite = s,
            };

            HideItem();
            parentUI.doingDrag = true;
        }
    }

    public void UpdateDisplay(Item item)
    {
        currentItem = item;

        if (item.isItem)
        {
            itemImage.enabled = true;

            // Some slots have no amount label, so it is checked before use, and the count shows
            // only for stackable items.
            if (item.stackable == false)
            {
                if (itemAmount)
                {
                    itemAmount.enabled = false;
                    itemAmount.text = "";
                }
            }
            else
            {
                if (itemAmount)
                {
                    itemAmount.enabled = true;
                    itemAmount.text = item.amount.ToString();
                }
            }
            itemImage.sprite = SpriteHandler.GetSprite(item);
        }
        else
        {
            itemImage.enabled = false;
            if (itemAmount)
            {
                itemAmount.enabled = false;
            }
        }
    }

    void HideItem()
    {
        itemImage.enabled = false;
        if (itemAmount)
        {
            itemAmount.enabled = false;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (currentItem.isItem)
        {
            cursorPosAtDragAttempt = parentUI.cursorPosition;
            tryingDrag = true;
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (parentUI.AttemptDragAndDrop() == false)
        {
            // The drop was refused, so redraw the item that HideItem blanked.
            UpdateDisplay(currentItem);
        }
        parentUI.currentDraggingItem = new DraggingItem();
        tryingDrag = false;
        parentUI.doingDrag = false;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        parentUI.overType = windowType;
        parentUI.slotOverIndex = slotNumber;
        parentUI.overSlot = true;

        if (currentItem.isItem)
        {
            parentUI.DisplayItem(currentItem, windowType);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        parentUI.overSlot = false;
        parentUI.HideItemDisplay(windowType);
    }
}
