using UnityEngine;

/// <summary>
/// The item being dragged in the UI: the window and slot it came from and the sprite shown at the cursor.
/// </summary>
public struct DraggingItem
{
    public enum WindowType
    {
        Inventory,
        Player,
    }

    public WindowType draggedFrom;
    public int slot;
    public Sprite sprite;
}
