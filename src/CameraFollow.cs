/*
 * Drives a third-person camera rig for the local player only. OnStartLocalPlayer finds the rig by
 * tag. Update turns it by middle-mouse drag and the horizontal axis and moves the camera along a
 * zoom path. LateUpdate eases the rig's pivot onto the player's position. Every per-frame step is
 * gated by isLocalPlayer, which also keeps the rig fields from being read on objects where they
 * were never assigned.
 */
using UnityEngine;
using Mirror;

public class CameraFollow : NetworkBehaviour
{
    Transform cameraRotator, cameraLock, camera;

    public AnimationCurve zoomCurve;

    public float zoomLevel;
    private float smoothedZoom;

    public float startAngle, endAngle;

    float vel;
    float dragVel;
    public float dragSensitivityX;

    Vector3 lastMouse;
    
    Vector3 velocity;

    public override void OnStartLocalPlayer()
    {
        cameraRotator = GameObject.FindGameObjectWithTag("CameraRotator").transform;
        cameraLock = cameraRotator.GetChild(0);
        camera = cameraLock.GetChild(0);
    }

    public void Update()
    {
        if (isLocalPlayer) {
            if (Input.GetMouseButton(2)) {
                Vector2 change = (lastMouse - Input.mousePosition);
                // dragVel moves at most 0.5 per frame toward its target; dragging 20 pixels right
                // with sensitivity 10 aims for 2 degrees per frame, reached after four frames.
                dragVel = Mathf.MoveTowards(dragVel, -change.x / dragSensitivityX, 0.5f);
            } else {
                dragVel = Mathf.MoveTowards(dragVel, 0, 0.5f);
            }

            cameraRotator.transform.Rotate(new Vector3(0, dragVel, 0), Space.World);

            // Recorded every frame, even without the button held, so the first drag frame measures
            // from the previous frame's position rather than from where an earlier drag ended.
            lastMouse = Input.mousePosition;



            // A scroll delta of 1 moves zoom by 0.1; the clamp keeps it in 0–1 for the lerps
            // below.
            zoomLevel += Input.mouseScrollDelta.y / 10;
            zoomLevel = Mathf.Clamp01(zoomLevel);

            smoothedZoom = Mathf.SmoothDamp(smoothedZoom, zoomLevel, ref vel, 0.3f);

            // At smoothed zoom 0 the camera sits 8.7 high and at 1 it sits 1.72 high, while depth
            // runs from -6.47 to -7 shaped by zoomCurve.
            cameraLock.transform.localPosition = new Vector3(0, Mathf.Lerp(8.7f, 1.72f, smoothedZoom), Mathf.Lerp(-6.47f, -7, zoomCurve.Evaluate(smoothedZoom)));
            camera.transform.localRotation = Quaternion.Euler(Mathf.Lerp(startAngle, endAngle, smoothedZoom), 0, 0);

            cameraRotator.transform.Rotate(new Vector3(0, Input.GetAxisRaw("Horizontal"), 0), Space.World);
        }
    }

    private void LateUpdate() {
        if (isLocalPlayer) {
            cameraRotator.transform.position = Vector3.SmoothDamp(cameraRotator.transform.position, transform.position, ref velocity, 0.05f);
        }
    }
}
