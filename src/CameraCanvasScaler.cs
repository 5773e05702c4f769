using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// CanvasScaler that measures screen size through the canvas camera's viewport rect, so a camera
/// drawing to part of the screen scales the UI to that part only.
/// </summary>
public class CameraCanvasScaler : CanvasScaler
{
    public const float kLogBase = 2;
    private Canvas canvas;

    protected override void OnEnable()
    {
        canvas = GetComponent<Canvas>();
        base.OnEnable();
    }

    protected override void HandleScaleWithScreenSize()
    {
        Vector2 screenSize = new Vector2(Screen.width, Screen.height);

        // Handle the editor being incorrectly sized in camera space
        if (canvas.renderMode == RenderMode.ScreenSpaceCamera && canvas.worldCamera != null)
        {
            // Viewport rect is normalized, so a camera covering half the width halves the width
            // used for matching.
            screenSize.x *= canvas.worldCamera.rect.width;
            screenSize.y *= canvas.worldCamera.rect.height;
        }

        // Stays 0 if the match mode is none of the three handled cases.
        float scaleFactor = 0;
        switch (m_ScreenMatchMode)
        {
            case ScreenMatchMode.MatchWidthOrHeight:
            {
                // We take the log of the relative width and height before taking the average.
                // Then we transform it back in the original space.
                // the reason to transform in and out of logarithmic space is to have better behavior.
                // If one axis has twice resolution and the other has half, it should even out if widthOrHeight value is at 0.5.
                // In normal space the average would be (0.5 + 2) / 2 = 1.25
                // In logarithmic space the average is (-1 + 1) / 2 = 0
                float logWidth = Mathf.Log(screenSize.x / m_ReferenceResolution.x, kLogBase);
                float logHeight = Mathf.Log(screenSize.y / m_ReferenceResolution.y, kLogBase);
                // 0 matches width only, 1 height only; for example logWidth 1 and logHeight -1 at
                // 0.5 give 0, a scale of 1.
                float logWeightedAverage = Mathf.Lerp(logWidth, logHeight, m_MatchWidthOrHeight);
                scaleFactor = Mathf.Pow(kLogBase, logWeightedAverage);
                break;
            }
            case ScreenMatchMode.Expand:
                // Expand takes the smaller ratio so the whole reference area fits on screen.
                scaleFactor = Mathf.Min(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                break;
            case ScreenMatchMode.Shrink:
                // Shrink takes the larger ratio so the reference area covers the screen.
                scaleFactor = Mathf.Max(screenSize.x / m_ReferenceResolution.x, screenSize.y / m_ReferenceResolution.y);
                break;
        }

        SetScaleFactor(scaleFactor);
        SetReferencePixelsPerUnit(m_ReferencePixelsPerUnit);
    }
}
