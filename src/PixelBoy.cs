/*
 * Camera image effect that copies each rendered frame into a temporary texture w pixels wide. It
 * then stretches that texture back to the screen with point filtering for a blocky look.
 */
using UnityEngine;

[ExecuteInEditMode()]
[AddComponentMenu("Image Effects/PixelBoy")]
public class PixelBoy : MonoBehaviour
{
    public int w = 720;
    int h;
    public Camera cam;

    protected void Start()
    {
        cam = GetComponent<Camera>();

    }

    void Update()
    {
        float y = (float)cam.pixelHeight / cam.pixelWidth;
        // Keeps the camera's aspect ratio: a 1920x1080 camera gives y = 0.5625, so w = 720 yields
        // h = 405.
        h = Mathf.RoundToInt(w * y);
    }

    // Called by camera to apply image effect
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        source.filterMode = FilterMode.Point;
        RenderTexture buffer = RenderTexture.GetTemporary(w, h, -1);
        buffer.filterMode = FilterMode.Point;
        Graphics.Blit(source, buffer);
        Graphics.Blit(buffer, destination);
        RenderTexture.ReleaseTemporary(buffer);
    }
}
