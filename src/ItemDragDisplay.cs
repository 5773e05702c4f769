/*
 * Shows the sprite of the item being dragged and moves it to the cursor position.
 */
using UnityEngine;
using UnityEngine.UI;

internal class ItemDragDisplay : MonoBehaviour
{
    [SerializeField] private Image sprite;
    private RectTransform thisTransform;

    // Start is called before the first frame update
    void Start()
    {
        thisTransform = GetComponent<RectTransform>();
    }

    public void SetSprite(Sprite s)
    {
        sprite.sprite = s;
        // A null sprite is made fully transparent, since an Image without a sprite draws a plain
        // rectangle.
        if (s == null)
        {
            sprite.color = new Color(1, 1, 1, 0);
        }
        else
        {
            sprite.color = new Color(1, 1, 1, 1);
        }
    }

    internal void UpdatePosition(Vector2 cursorPosition)
    {
        thisTransform.anchoredPosition = cursorPosition;
    }
}
