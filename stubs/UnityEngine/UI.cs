// Stand-in for Unity's UnityEngine.UI (and UnityEngine's Canvas and CanvasGroup): UI components that hold their
// values; Button raises onClick (the EventSystem clicks it); CanvasScaler sets the canvas scale factor.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public float scaleFactor = 1f;
        public float referencePixelsPerUnit = 100f;
        public int sortingOrder;
    }

    public sealed class CanvasGroup : Component
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true;
        public bool interactable = true;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Type type;
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : MonoBehaviour
    {
        public virtual void Select() => EventSystem.current?.SetSelectedGameObject(gameObject);
    }

    /// <summary>Clicked by the mouse through the EventSystem, or by the host through onClick.Invoke().</summary>
    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public sealed class GraphicRaycaster : Behaviour { }

    public sealed class GridLayoutGroup : Behaviour
    {
        public Vector2 cellSize = new Vector2(100, 100);
        public Vector2 spacing;
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }

        [SerializeField] protected ScaleMode m_UiScaleMode;
        [SerializeField] protected float m_ReferencePixelsPerUnit = 100f;
        [SerializeField] protected float m_ScaleFactor = 1f;
        [SerializeField] protected Vector2 m_ReferenceResolution = new Vector2(800, 600);
        [SerializeField] protected ScreenMatchMode m_ScreenMatchMode;
        [SerializeField] protected float m_MatchWidthOrHeight;
        Canvas m_Canvas;

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
        public ScreenMatchMode screenMatchMode { get => m_ScreenMatchMode; set => m_ScreenMatchMode = value; }
        public float matchWidthOrHeight { get => m_MatchWidthOrHeight; set => m_MatchWidthOrHeight = value; }

        protected virtual void OnEnable()
        {
            m_Canvas = GetComponent<Canvas>();
            Handle();
        }
        protected virtual void Update() => Handle();
        protected virtual void Handle()
        {
            // Unlike Unity's CanvasScaler, the constant-pixel branch here sets only the scale
            // factor and leaves the canvas's reference pixels per unit unchanged.
            if (m_UiScaleMode == ScaleMode.ScaleWithScreenSize) HandleScaleWithScreenSize();
            else SetScaleFactor(m_ScaleFactor);
        }
        /// <summary>
        /// Empty in this stub, so in ScaleWithScreenSize mode the canvas keeps its current scale
        /// factor unless a subclass overrides this. Unity derives it from the screen size, the
        /// reference resolution and the match mode.
        /// </summary>
        protected virtual void HandleScaleWithScreenSize() { }
        protected void SetScaleFactor(float scaleFactor)
        {
            if (m_Canvas != null) m_Canvas.scaleFactor = scaleFactor;
        }
        protected void SetReferencePixelsPerUnit(float referencePixelsPerUnit)
        {
            if (m_Canvas != null) m_Canvas.referencePixelsPerUnit = referencePixelsPerUnit;
        }
    }
}
