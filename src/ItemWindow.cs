/*
 * Item tooltip: ShowItem fills in the name, description and sprite and then resizes through
 * TextScaling, while visibility is switched through the CanvasGroup's alpha.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ItemWindow : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI itemWindowName;
    [SerializeField] private TextMeshProUGUI itemWindowDesc;
    [SerializeField] private Image itemWindowSprite;
    TextScaling scaling;

    CanvasGroup group;

    public bool showWindow;
    PlayerUI ui;

    public float timeAtHide;

    void Awake()
    {
        scaling = GetComponent<TextScaling>();
        group = GetComponent<CanvasGroup>();
        // Not blocking raycasts keeps the tooltip from catching pointer events meant for the slots
        // under it.
        group.blocksRaycasts = false;
        ui = GetComponentInParent<PlayerUI>();
    }

    public void ShowWindow()
    {
        // Calls Awake if it has not run yet, so the window can be toggled before its first
        // activation.
        if (!group) Awake();
        group.alpha = 1;
    }
    public void HideWindow()
    {
        if (!group) Awake();
        group.alpha = 0;
    }

    public void ShowItem(Item i)
    {
        itemWindowName.text = i.GetName();
        itemWindowDesc.text = i.GetDescription(ui.PlayerStats).mainDesc;
        itemWindowSprite.sprite = SpriteHandler.GetSprite(i);
        scaling.ResizeWindow();
    }
}
