using UnityEngine;

/// <summary>
/// Keeps the 2D camera over its target, at the camera's own depth.
/// </summary>
public class CameraFollow2D : MonoBehaviour
{
    Transform target;

    public void Setup(Transform target)
    {
        this.target = target;
    }

    void LateUpdate()
    {
        if (target)
        {
            transform.position = new Vector3(target.position.x, target.position.y, transform.position.z);
        }
    }
}
