// Stand-in for Unity's UnityEngine: Debug, Screen, Application, Random, LayerMask, exceptions and attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine(message ?? "Null");
        /// <summary>
        /// Warnings and errors are written to standard output exactly like Log, with no level
        /// attached; Unity's console records them as warnings and errors.
        /// </summary>
        public static void LogWarning(object message) => Console.Out.WriteLine(message);
        public static void LogError(object message) => Console.Out.WriteLine(message);
        public static void LogException(Exception exception) => PlayerLoop.LogException(exception);
    }

    public static class Screen
    {
        /// <summary>
        /// The screen size is a settable value that starts at 1280 by 720; in Unity, Screen.width
        /// and Screen.height are read-only and follow the real window or display.
        /// </summary>
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public static class SystemInfo
    {
        /// <summary>No graphics device here.</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }

    public static class Application
    {
        /// <summary>Host: set by Quit; OnApplicationQuit runs at the end of that frame.</summary>
        public static bool quitRequested { get; set; }
        public static void Quit() => quitRequested = true;
    }

    public static class Random
    {
        static System.Random s_Random = new System.Random();

        /// <summary>
        /// Seeding replaces a System.Random, so a given seed gives a different sequence of values
        /// than the same seed does in Unity.
        /// </summary>
        public static void InitState(int seed) => s_Random = new System.Random(seed);
        /// <summary>0 to 1, both inclusive.</summary>
        public static float value => (float)(s_Random.Next(0, 16777217) / 16777216.0);
        /// <summary>min inclusive, max exclusive (max itself when they are equal).</summary>
        public static int Range(int min, int max) => min < max ? s_Random.Next(min, max) : min;
        /// <summary>min and max both inclusive.</summary>
        public static float Range(float min, float max) => min + (max - min) * value;
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, Mathf.PI * 2f), r = Mathf.Sqrt(value);
                return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
            }
        }
    }

    [Serializable]
    public struct LayerMask
    {
        static readonly string[] s_Names = new string[32];
        static LayerMask()
        {
            string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null,
                               "Players", "Enemy", "Projectiles", "Items", "Obstacles" };
            Array.Copy(names, s_Names, names.Length);
        }

        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        public static int NameToLayer(string name) => Array.IndexOf(s_Names, name);
        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (string n in names)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
    }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    /// <summary>AddComponent adds the required components first, as Unity does.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type0, m_Type1, m_Type2;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3; }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null = 4 }
}
