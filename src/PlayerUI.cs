/*
 * Runs the local player's HUD on a pixel-perfect canvas: bars and stats, inventory and equipment
 * slots, item tooltip windows, chat and a drawn cursor. Start builds the window lookup tables and
 * hides the container. Setup binds the player's components and sets active, which gates every
 * Update. Update reads stats each frame, handles window hotkeys, Return for chat, clicks on slots
 * and cursor placement, and copies drag state to PlayerUIHandler. Redraw methods are called from
 * PlayerUIHandler when inventory, coins or equipment change.
 */
using Mirror;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.U2D;
using System.Linq;
using UnityEngine.EventSystems;
using System;

public class PlayerUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    private GameObject container, player;
    [Header("Cursor")]
    [SerializeField]
    private GameObject cursor;
    [SerializeField]
    private Sprite reticleSprite, overUISprite, dragSprite;
    private Canvas canvas;
    /// <summary>
    /// False until Setup runs; Update returns at once while it is false, because the player
    /// components it reads are still unassigned.
    /// </summary>
    private bool active;

    private PlayerStats playerStats;
    private PlayerName playerName;
    private PlayerInventory playerInv;
    private PlayerUIHandler uiHandler;

    public bool chatEnabled = true;

    private bool showInventoryItemWindow, showPlayerItemWindow;

    public PlayerStats PlayerStats { get => playerStats; }

    public DraggingItem currentDraggingItem;

    void Start() {
        canvas = GetComponent<Canvas>();
        // chat must be assigned before Start, as this subscription is what makes each received
        // message redraw the chat list.
        chat.OnMessageReceived += OnMessageReceived;
        // ppCam may be null when the canvas camera has no PixelPerfectCamera; Update then stops
        // before cursor and click handling.
        ppCam = canvas.worldCamera.GetComponent<PixelPerfectCamera>();
        container = transform.GetChild(0).gameObject;
        container.SetActive(false);

        // Both window tables use the same window type that hover and drag state use, so overType
        // and DraggingItem.draggedFrom select the matching window.
        itemWindows = new Dictionary<DraggingItem.WindowType, ItemWindow> {
            {  DraggingItem.WindowType.Inventory, inventoryItemWindow },
            {  DraggingItem.WindowType.Player, playerItemWindow }
        };

        uiWindows = new Dictionary<DraggingItem.WindowType, UIWindow> {
            {  DraggingItem.WindowType.Inventory, inventoryUIWindow },
            {  DraggingItem.WindowType.Player, playerUIWindow }
        };

        windowKeys = new Dictionary<KeyCode, DraggingItem.WindowType> {
            {  KeyCode.I, DraggingItem.WindowType.Inventory },
            {  KeyCode.P, DraggingItem.WindowType.Player }
        };
    }

    public void Setup(GameObject player) {
        // Hides the system cursor; the cursor GameObject positioned in Update takes its place.
        Cursor.visible = false;

        this.player = player;
        container.SetActive(true);

        playerStats = player.GetComponent<PlayerStats>();
        playerName = player.GetComponent<PlayerName>();
        playerInv = player.GetComponent<PlayerInventory>();
        uiHandler = player.GetComponent<PlayerUIHandler>();

        active = true;
    }

    [Header("PlayerPortrait")]
    [SerializeField]
    private Image mpBar;
    [SerializeField]
    private Image hpBar, xpBar;
    [SerializeField]
    private TextMeshProUGUI mpBarText, hpBarText, xpBarText;

    [SerializeField]
    private Image playerPortrait, classIcon;

    [SerializeField]
    private TextMeshProUGUI levelText, playerNameText;

    [Header("Inventory")]
    [SerializeField]
    private UIWindow inventoryUIWindow;

    [SerializeField]
    private TextMeshProUGUI goldCoinsText, silverCoinsText, copperCoinsText;

    [SerializeField]
    private GameObject inventorySlot;

    [SerializeField]
    private GridLayoutGroup inventorySlots;

    [SerializeField]
    private ItemWindow inventoryItemWindow;

    /// <summary>
    /// Rebuilt by RedrawInventory and keyed by slot number, so RedrawSlot only works for indices
    /// created by the last full inventory redraw.
    /// </summary>
    private Dictionary<int, InventorySlot> spawnedInventorySlots = new Dictionary<int, InventorySlot>();

    [SerializeField]
    private InventoryScaling inventoryScaling;

    [Header("Chat")]
    [SerializeField]
    private Chat chat;
    [SerializeField]
    private GameObject chatMessagesParent;

    [SerializeField]
    private GameObject chatMessagePrefab;

    [SerializeField]
    private TMP_InputField chatInput;

    /// <summary>
    /// Index into chat.messages of the first of four visible messages; since messages are
    /// newest-first, 0 shows the newest four and larger values scroll back through history.
    /// </summary>
    public int chatBaseLine;

    [SerializeField]
    private CanvasGroup chatWindowGroup;

    [Header("PlayerWindow")]
    [SerializeField]
    private UIWindow playerUIWindow;

    [SerializeField]
    private TextMeshProUGUI atkText,
        strText,
        dexText,
        defText,
        agiText,
        conText,
        wisText,
        intText,
        hpText,
        mpText,
        xpText;

    [SerializeField]
    private Image hpFill, mpFill, xpFill;

    [SerializeField]
    private InventorySlot headSlot, neckSlot, bodySlot, weaponSlot, offhandSlot, legSlot, feetSlot;

    [SerializeField]
    private ItemWindow playerItemWindow;

    [Header("Misc")]
    [SerializeField]
    private ItemDragDisplay draggingItemDisplay;

    private Dictionary<DraggingItem.WindowType, ItemWindow> itemWindows;
    private Dictionary<DraggingItem.WindowType, UIWindow> uiWindows;
    private Dictionary<KeyCode, DraggingItem.WindowType> windowKeys;

    /// <summary>
    /// Describe the slot under the pointer: whether there is one, its index and which window it
    /// belongs to; read by the click and drop handling.
    /// </summary>
    public bool overSlot;
    public int slotOverIndex;
    public DraggingItem.WindowType overType;

    public bool doingDrag;

    private float timeAtItemWindowHide;

    /// <summary>
    /// Both Return checks compare against this value, which only updates at the end of Update, so a
    /// single press either opens chat or sends, never both.
    /// </summary>
    private bool lastChatFocus;

    void Update() {
        if (!active)
            return;

        // The cast gives a fractional fill: 30 of 120 mana fills 0.25, where integer division
        // would give 0.
        float mpPercent = (float)playerStats.currentMp / playerStats.maxMp;
        float hpPercent = (float)playerStats.currentHp / playerStats.maxHp;
        // The XP bar fills against LevelXP, the same value shown after the slash in xpText.
        float xpPercent = (float)playerStats.currentXp / playerStats.LevelXP;

        mpBar.fillAmount = mpPercent;
        hpBar.fillAmount = hpPercent;
        xpBar.fillAmount = xpPercent;

        levelText.SetText(playerStats.currentLevel.ToString());
        playerNameText.SetText(playerName.playerName);

        mpBarText.SetText(playerStats.currentMp.ToString());
        hpBarText.SetText(playerStats.currentHp.ToString());
        xpBarText.SetText(playerStats.currentXp.ToString());


        atkText.SetText("ATK: ");
        defText.SetText("DEF: ");
        strText.SetText("STR: " + playerStats.strength.ToString());
        dexText.SetText("DEX: " + playerStats.dexterity.ToString());
        agiText.SetText("AGI: " + playerStats.agility.ToString());
        conText.SetText("CON: " + playerStats.constitution.ToString());
        wisText.SetText("WIS: " + playerStats.wisdom.ToString());
        intText.SetText("INT: " + playerStats.intelligence.ToString());

        hpText.SetText(playerStats.currentHp.ToString() + "/" + playerStats.maxHp.ToString());
        mpText.SetText(playerStats.currentMp.ToString() + "/" + playerStats.maxMp.ToString());
        xpText.SetText(playerStats.currentXp.ToString() + "/" + playerStats.LevelXP.ToString());
        hpFill.fillAmount = hpPercent;
        mpFill.fillAmount = mpPercent;
        xpFill.fillAmount = xpPercent;

        foreach (KeyValuePair<KeyCode, DraggingItem.WindowType> keyPair in windowKeys) {
            if (Input.GetKeyDown(keyPair.Key))
                ToggleWindow(keyPair.Value);
        }

        if (Input.GetKeyDown(KeyCode.Return))
            if (lastChatFocus == false) {
                SlideAwayChat sac = GetComponentInChildren<SlideAwayChat>();

                if(sac.open == false)
                    sac.Slide();

                // Selecting the input field gives it keyboard focus so typing goes to chat.
                EventSystem.current.SetSelectedGameObject(chatInput.gameObject);
            }

        if(Input.GetKeyDown(KeyCode.Return))
            if (lastChatFocus) {
                // Deselecting before sending drops focus, so the next Return opens chat again
                // rather than sending.
                EventSystem.current.SetSelectedGameObject(null);
                SendChatMessage();
            }

        foreach (KeyValuePair<DraggingItem.WindowType, ItemWindow> window in itemWindows) {
            if (window.Value.showWindow) {
                window.Value.ShowWindow();
            } else {
                // A hidden item window stays up for 0.5 s after HideItemDisplay stamped
                // timeAtHide, and a DisplayItem call within that time keeps it shown by setting
                // showWindow again.
                if(Time.time - window.Value.timeAtHide > 0.5f)
                    window.Value.HideWindow();
            }
        }

        // Uses the cursor position from the previous frame, since cursorPosition is recomputed
        // further down.
        if(currentDraggingItem.sprite != null) {
            draggingItemDisplay.SetSprite(currentDraggingItem.sprite);
            draggingItemDisplay.UpdatePosition(cursorPosition);
        } else {
            draggingItemDisplay.SetSprite(null);
        }

        // Without a PixelPerfectCamera everything after this point is skipped, including slot
        // clicks, the drag flag and the lastChatFocus update.
        if (ppCam == false)
            return;

        Camera cam = canvas.worldCamera;
        cursorPosition = cam.ScreenToViewportPoint(Input.mousePosition);

        // Viewport coordinates 0–1 are scaled to the reference resolution and rounded to whole
        // pixels: viewport (0.5, 0.25) at 320×180 gives (160, 45).
        cursorPosition *= new Vector2(ppCam.refResolutionX, ppCam.refResolutionY);

        float x = Mathf.Round(cursorPosition.x);
        float y = Mathf.Round(cursorPosition.y);
        cursorPosition = new Vector2(x, y);
        cursor.GetComponent<RectTransform>().anchoredPosition = cursorPosition;

        if (chatInput.isFocused)
            chatWindowGroup.alpha = 1;
        else
            chatWindowGroup.alpha = 0.7f;

        // A right-click, or two left-clicks on the same slot within doubleClickInterval (0.2 s),
        // sends the equip or unequip command for the hovered slot.
        if (overSlot) {
            if (Input.GetMouseButtonDown(1))
                playerInv.CmdEquipDeEquipItem(slotOverIndex, overType);

            if (Input.GetMouseButtonDown(0)) {
                if (Time.time - doubleClickTime <= doubleClickInterval && doubleClickSlot == slotOverIndex) {
                    playerInv.CmdEquipDeEquipItem(slotOverIndex, overType);
                } else {
                    // A first click, or one that is too slow or on another slot, only starts a new
                    // double-click window.
                    doubleClickTime = Time.time;
                    doubleClickSlot = slotOverIndex;
                }
            }
        }

        uiHandler.draggingItem = doingDrag;

        lastChatFocus = chatInput.isFocused;
    }

    /// <summary>
    /// Hover over this UI is recorded on PlayerUIHandler.overUI and shown by switching the cursor
    /// sprite; OnPointerExit restores the reticle.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData) {
        uiHandler.overUI = true;
        ChangeCursor(overUISprite);
    }

    public void OnPointerExit(PointerEventData eventData) {
        uiHandler.overUI = false;
        ChangeCursor(reticleSprite);
    }

    void OnGUI() {
        if (GUI.Button(new Rect(new Vector2(0, 100), new Vector2(100, 100)), "Hide Cursor")) {
            Cursor.visible = false;
        }
    }

    public float doubleClickTime;
    private float doubleClickInterval = 0.2f;
    public int doubleClickSlot;

    public void ChangeCursor(Sprite newCursorSprite) {
        cursor.GetComponentInChildren<Image>().sprite = newCursorSprite;

        cursor.transform.GetChild(0).localPosition = newCursorSprite.bounds.center * 16;
    }

    public void ShowDragIcon() {
        ChangeCursor(dragSprite);
    }

    public void HideDragIcon() {
        ChangeCursor(overUISprite);
    }

    Vector2 lastMouse;

    public Vector2 cursorPosition;

    private PixelPerfectCamera ppCam;

    internal void RedrawCoins(int coins) {
        // Splits a copper total into base-100 denominations: 12345 gives 45 copper, 23 silver and
        // 1 gold; gold takes everything above that and is not capped.
        int cCoin = coins % 100;
        coins = (coins - cCoin) / 100;
        int sCoin = coins % 100;
        coins = (coins - sCoin) / 100;
        int gCoin = coins;

        copperCoinsText.SetText(cCoin.ToString());
        silverCoinsText.SetText(sCoin.ToString());
        goldCoinsText.SetText(gCoin.ToString());
    }

    internal void RedrawInventory(int slots, List<KeyValuePair<int, Item>> newInv) {
        // Old slot objects are destroyed and a fresh set created; newInv is read by position, so
        // it needs at least slots entries.
        foreach (Transform child in inventorySlots.transform) {
            Destroy(child.gameObject);
        }

        for (int i = 0; i < slots; i++) {
            InventorySlot slot = Instantiate(inventorySlot, inventorySlots.transform).GetComponent<InventorySlot>();
            slot.slotNumber = i;
            slot.UpdateDisplay(newInv[i].Value);

            spawnedInventorySlots[i] = slot;
        }

        inventoryScaling.ResizeWindow(slots);
    }

    /// <summary>
    /// Setting showWindow makes Update show this window each frame until HideItemDisplay clears it.
    /// </summary>
    public void DisplayItem(Item item, DraggingItem.WindowType type) {
        itemWindows[type].ShowItem(item);
        itemWindows[type].showWindow = true;
    }

    public void HideItemDisplay(DraggingItem.WindowType type) {
        itemWindows[type].showWindow = false;
        itemWindows[type].timeAtHide = Time.time;
    }

    internal void RedrawSlot(int index, Item newItem) {
        spawnedInventorySlots[index].UpdateDisplay(newItem);
    }

    internal void RedrawEquipped(int index, Item newItem) {
        // Equipment indices map as the case labels list them, not in field order; any other index
        // is ignored.
        switch (index) {
            default:
                break;
            case 0: //Head
                headSlot.UpdateDisplay(newItem);
                break;
            case 1: //Neck
                neckSlot.UpdateDisplay(newItem);
                break;
            case 2: //OffHand
                offhandSlot.UpdateDisplay(newItem);
                break;
            case 3: //Body
                bodySlot.UpdateDisplay(newItem);
                break;
            case 4: //Weapon
                weaponSlot.UpdateDisplay(newItem);
                break;
            case 5: //Feet
                feetSlot.UpdateDisplay(newItem);
                break;
            case 6: //Leg
                legSlot.UpdateDisplay(newItem);
                break;
        }
    }

    public void BringToFront(UIWindow window) {
        // The cursor is moved last after the window so it keeps drawing above it.
        window.transform.SetAsLastSibling();
        cursor.transform.SetAsLastSibling();
    }

    public void RedrawAllEquipped(List<KeyValuePair<int, Item>> newInv) {
        for (int i = 0; i < newInv.Count; i++) {
            // Each pair's Key is the equipment index handed to RedrawEquipped, so the list's order
            // does not matter.
            RedrawEquipped(newInv[i].Key, newInv[i].Value);
        }
    }

    internal bool AttemptDragAndDrop() {
        // A drop only counts while a drag is active and the pointer is over a slot; it asks the
        // server to swap source and target, which may lie in different windows, and returns
        // whether that command was sent.
        if (overSlot && doingDrag) {
            playerInv.CmdSwapInventorySlot(currentDraggingItem.slot, slotOverIndex, currentDraggingItem.draggedFrom, overType);
            return true;
        } else
            return false;
    }

    public void ToggleWindow(DraggingItem.WindowType type) {
        UIWindow window = uiWindows[type];

        if (window.showWindow) {
            window.HideWindow();
            // Clearing overSlot when the hovered window closes keeps clicks from acting on a slot
            // that is no longer visible.
            if (type == overType)
                overSlot = false;
        } else {
            window.ShowWindow();
        }
    }

    /// <summary>
    /// The string overloads take a window by enum member name, such as "Inventory"; names that fail
    /// to parse are ignored.
    /// </summary>
    public void HideWindow(string windowType) {
        DraggingItem.WindowType type;

        if(Enum.TryParse(windowType, out type)) {
            HideWindow(type);
        }
    }

    public void ToggleWindow(string windowType) {
        DraggingItem.WindowType type;

        if (Enum.TryParse(windowType, out type)) {
            ToggleWindow(type);
        }
    }

    public void HideWindow(DraggingItem.WindowType type) {
        UIWindow window = uiWindows[type];
        window.HideWindow();
    }

    private void OnMessageReceived(Chat.ChatMessage m) {
        RedrawChat();
    }

    public void ScrollChatUp() {
        chatBaseLine++;
        RedrawChat();
    }

    public void ScrollChatDown() {
        chatBaseLine--;
        RedrawChat();
    }

    private void RedrawChat() {
        // Bounds scrolling by the message count; indices still out of range are skipped in the
        // loop below.
        chatBaseLine = Mathf.Clamp(chatBaseLine, 0, chat.messages.Count - 4);

        // Shown lines are destroyed and re-instantiated on every redraw, whether from a new
        // message or a scroll.
        foreach (Transform child in chatMessagesParent.transform) {
            Destroy(child.gameObject);
        }

        for (int i = chatBaseLine; i < chatBaseLine + 4; i++) {
            if (chat.messages.Count <= i || i < 0)
                continue;

            Chat.ChatMessage m = chat.messages[i];

            ChatMessageHandler handler = Instantiate(chatMessagePrefab, chatMessagesParent.transform).GetComponent<ChatMessageHandler>();
            handler.SetMessage(m);
        }
    }

    public void SendChatMessage() {
        chat.SendMessage(chatInput.text);
        // The field is cleared even when the text was empty and Chat.SendMessage sent nothing.
        chatInput.text = "";
    }

    public void BeginEditText() {
        // BeginEditText and EndEditText set PlayerUIHandler.editingText, so other code can tell
        // when chat text is being edited.
        uiHandler.editingText = true;
    }

    public void EndEditText() {
        uiHandler.editingText = false;
    }
}
