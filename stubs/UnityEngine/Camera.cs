// Stand-in for Unity's UnityEngine: Camera (orthographic screen/world/viewport maths, rendering hook) and
// UnityEngine.U2D's PixelPerfectCamera.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        /// <summary>Normalized viewport rect on the screen.</summary>
        public Rect rect = new Rect(0, 0, 1, 1);

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                    if (go.GetComponent<Camera>() is Camera c && c.enabled) return c;
                return null;
            }
        }

        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);
        public int pixelWidth => (int)pixelRect.width;
        public int pixelHeight => (int)pixelRect.height;
        public float aspect => (float)pixelWidth / pixelHeight;

        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3((p.x - r.x) / r.width, (p.y - r.y) / r.height, p.z);
        }
        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }
        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            // The mapping is always orthographic and ignores the orthographic flag; Unity uses a
            // perspective projection when that flag is false.
            Vector3 local = new Vector3((v.x - 0.5f) * 2f * orthographicSize * aspect, (v.y - 0.5f) * 2f * orthographicSize, v.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToViewportPoint(Vector3 w)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3(local.x / (2f * orthographicSize * aspect) + 0.5f, local.y / (2f * orthographicSize) + 0.5f, local.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(ScreenToViewportPoint(p));
        public Vector3 WorldToScreenPoint(Vector3 w) => ViewportToScreenPoint(WorldToViewportPoint(w));

        /// <summary>Each enabled camera "renders": its scripts' OnRenderImage get a screen-sized source.</summary>
        internal static void RenderAll()
        {
            foreach (Camera c in Object.FindObjectsOfType<Camera>())
            {
                if (!c.isActiveAndEnabled) continue;
                RenderTexture source = new RenderTexture(c.pixelWidth, c.pixelHeight, 24);
                foreach (Component b in c.gameObject.m_Components.ToArray())
                    if (b is Behaviour mb && mb.isActiveAndEnabled) PlayerLoop.Call(mb, "OnRenderImage", source, null);
            }
        }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>
    /// This component only holds its settings; unlike Unity's, it never changes the camera's size
    /// or viewport.
    /// </summary>
    public sealed class PixelPerfectCamera : Behaviour
    {
        public int assetsPPU = 16;
        public int refResolutionX = 320;
        public int refResolutionY = 180;
    }
}
