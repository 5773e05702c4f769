using UnityEngine;

public class NewSnap : MonoBehaviour
{
    private Transform parent;
    [SerializeField]
    private int pixelsPerUnit = 16;

    // Start is called before the first frame update
    void Start()
    {
        parent = this.transform.parent;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        Vector3 updatedPosition = Vector3.zero;
        // Offsets the child onto the pixel grid, e.g. parent x 1.03 at 16 ppu gives 1.0 - 1.03 =
        // -0.03.
        updatedPosition.x = Mathf.Round(parent.position.x * pixelsPerUnit) / pixelsPerUnit - parent.position.x;
        updatedPosition.y = Mathf.Round(parent.position.y * pixelsPerUnit) / pixelsPerUnit - parent.position.y;
        transform.localPosition = updatedPosition;
    }
}
