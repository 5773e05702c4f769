/*
 * Snaps the object's rendered position to a grid of 1/ppu units each frame. It keeps the unrounded
 * position separately, so small movements accumulate instead of being lost to rounding.
 */
using UnityEngine;


public class SnapMovement : MonoBehaviour
{

    Vector2 oldPos;
    [SerializeField] Vector2 realPosition;
    Rigidbody2D rigid;

    [SerializeField] float ppu = 16;

    // Start is called before the first frame update
    void Start()
    {
        rigid = GetComponent<Rigidbody2D>();
    }

    // Update is called once per frame
    void Update()
    {
        // The difference from last frame's snapped position is the movement applied by other code
        // since then.
        Vector2 change = (Vector2)transform.position - oldPos;

        realPosition += change;

        // A gap over 0.2 units, such as after a teleport, resets the tracked position to the
        // actual one.
        if (Vector2.Distance(transform.position, realPosition) > 0.2f)
        {
            realPosition = transform.position;
        }

        // With ppu 16, x = 1.03 gives round(16.48) = 16, so it snaps to 1.0.
        float posX = Mathf.Round(ppu * realPosition.x) / ppu;
        float posY = Mathf.Round(ppu * realPosition.y) / ppu;
        
        transform.position = new Vector3(posX, posY);
        oldPos = transform.position;
    }
}
