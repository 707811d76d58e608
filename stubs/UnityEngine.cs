// Stand-in for the Unity engine (namespace UnityEngine), which can't be had here: only the
// members the demo scripts call, drawing nothing. Engine at the bottom is the host's side: it
// runs the scripts' lifecycle as Unity's player loop would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;
        public string name;

        // As in Unity, a destroyed object compares equal to null and converts to false.
        static bool IsNull(Object obj) { return ReferenceEquals(obj, null) || obj.m_Destroyed; }
        public static implicit operator bool(Object obj) { return !IsNull(obj); }
        public static bool operator ==(Object a, Object b) { return (IsNull(a) || IsNull(b)) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object obj) { return base.Equals(obj); }
        public override int GetHashCode() { return base.GetHashCode(); }

        /// <summary>Carried out at the end of the frame.</summary>
        public static void Destroy(Object obj) { Engine.s_ToDestroy.Add(obj); }
        /// <summary>
        /// Given a component, Unity keeps that component's GameObject; here UnloadScene looks up
        /// root GameObjects only, so a component passed in keeps nothing.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { Engine.s_Kept.Add(target); }

        /// <summary>
        /// Unity copies the whole object with its field values and children; this copies only the
        /// component types after the Transform, so the clone's components start at their defaults
        /// and its transform starts at the origin.
        /// </summary>
        public static GameObject Instantiate(GameObject original)
        {
            return new GameObject(original.name + "(Clone)", original.m_Components.Skip(1).Select(c => c.GetType()).ToArray());
        }
    }

    public class GameObject : Object
    {
        internal List<Component> m_Components = new List<Component>();
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.s_Objects.Add(this);
            foreach (var type in components)
                AddComponent(type);
        }

        /// <summary>Awake, then OnEnable, run at once, as Unity does.</summary>
        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            m_Components.Add(component);
            if (component is MonoBehaviour)
            {
                Engine.Call(component, "Awake");
                Engine.Call(component, "OnEnable");
            }
            return component;
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public T GetComponent<T>() { return m_Components.OfType<T>().FirstOrDefault(); }
        /// <summary>
        /// Only the flag changes: unlike Unity, no OnDisable or OnEnable runs, and Engine.Frame
        /// checks this flag alone, not the parents' flags.
        /// </summary>
        public void SetActive(bool value) { activeSelf = value; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class MonoBehaviour : Component
    {
        internal bool m_Started;
    }

    public class Transform : Component
    {
        public Transform parent;
        /// <summary>
        /// A plain field: in Unity position is in world space and follows the parent, but here
        /// setting parent moves nothing and each object keeps its own value.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform root { get { return (parent == null) ? this : parent.root; } }
        public void Rotate(Vector3 eulers) { rotation = rotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z); }
    }

    public class CanvasGroup : Component
    {
        public bool interactable = true;
        public float alpha = 1f;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 operator *(Vector3 v, float f) { return new Vector3(v.x * f, v.y * f, v.z * f); }
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return new Vector3(Mathf.Lerp(a.x, b.x, t), Mathf.Lerp(a.y, b.y, t), Mathf.Lerp(a.z, b.z, t)); }
        public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
    }

    /// <summary>The maths is System.Numerics'.</summary>
    public struct Quaternion
    {
        public float x, y, z, w;

        Quaternion(System.Numerics.Quaternion q) { x = q.X; y = q.Y; z = q.Z; w = q.W; }
        System.Numerics.Quaternion numerics { get { return new System.Numerics.Quaternion(x, y, z, w); } }

        public static Quaternion identity { get { return new Quaternion(System.Numerics.Quaternion.Identity); } }

        /// <summary>Degrees, turned about Z, then X, then Y, as in Unity.</summary>
        public static Quaternion Euler(float x, float y, float z)
        {
            const float toRadians = MathF.PI / 180f;
            return new Quaternion(System.Numerics.Quaternion.CreateFromYawPitchRoll(y * toRadians, x * toRadians, z * toRadians));
        }

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) { return new Quaternion(System.Numerics.Quaternion.Lerp(a.numerics, b.numerics, Math.Clamp(t, 0f, 1f))); }
        public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.numerics * b.numerics); }
        public override string ToString() { return string.Format("({0:F3}, {1:F3}, {2:F3}, {3:F3})", x, y, z, w); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public override string ToString() { return string.Format("RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys { get; private set; }
        public GradientAlphaKey[] alphaKeys { get; private set; }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }
    }

    public static class Random
    {
        static System.Random s_Random = new System.Random();
        /// <summary>
        /// Seeds System.Random, so a seed gives different numbers from Unity's generator, though
        /// the same seed repeats the same sequence here.
        /// </summary>
        public static void InitState(int seed) { s_Random = new System.Random(seed); }
        public static float value { get { return (float)s_Random.NextDouble(); } }
        /// <summary>max is left out, as in Unity's integer Range.</summary>
        public static int Range(int min, int max) { return s_Random.Next(min, max); }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Math.Clamp(t, 0f, 1f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        internal static HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
        public static bool GetKeyDown(KeyCode key) { return s_Pressed.Contains(key); }
    }

    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, OSXPlayer, Android, IPhonePlayer, WebGLPlayer }

    public static class Application
    {
        /// <summary>Set by the host; a desktop player by default.</summary>
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static bool quitRequested { get; internal set; }
        public static void Quit() { quitRequested = true; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; } = 1f / 60f;
        /// <summary>
        /// Unlike Unity, deltaTime is not scaled by timeScale here; the host sets it for each
        /// frame.
        /// </summary>
        public static float timeScale = 1f;
    }

    public static class Screen
    {
        public static int width = 1920, height = 1080;
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Fixed in this stub, while Unity reports the device's level.
        /// </summary>
        public static int graphicsShaderLevel { get { return 50; } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public enum TextAnchor { UpperLeft, UpperRight, MiddleLeft }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    public static class GUI
    {
        /// <summary>The text the last Label call drew, for the host to show.</summary>
        public static string lastLabel { get; private set; }
        public static void Label(Rect position, string text, GUIStyle style) { lastLabel = text; }
    }

    public class SerializeField : Attribute { }
    public class ExecuteInEditMode : Attribute { }
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class RequireComponent : Attribute { public RequireComponent(Type type) { } }

    /// <summary>
    /// Not part of Unity: the host's side of the engine. A frame calls Start once on each component
    /// not yet started, then Update, then OnGUI, then releases the keys pressed for it and carries
    /// out its Destroy calls.
    /// </summary>
    public static class Engine
    {
        internal static List<GameObject> s_Objects = new List<GameObject>();
        internal static List<Object> s_ToDestroy = new List<Object>();
        internal static HashSet<Object> s_Kept = new HashSet<Object>();
        static Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Lifecycle methods are found at any access level, on base classes too.</summary>
        internal static void Call(Component component, string method)
        {
            var key = (component.GetType(), method);
            MethodInfo info;
            if (!s_Methods.TryGetValue(key, out info))
            {
                for (var type = key.Item1; info == null && type != typeof(MonoBehaviour); type = type.BaseType)
                    info = type.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                s_Methods[key] = info;
            }
            info?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            var live = s_Objects.Where(o => o.activeSelf).SelectMany(o => o.m_Components).OfType<MonoBehaviour>().ToList();
            foreach (var component in live.Where(c => !c.m_Started))
            {
                component.m_Started = true;
                Call(component, "Start");
            }
            foreach (var component in live)
                Call(component, "Update");
            foreach (var component in live)
                Call(component, "OnGUI");

            Input.s_Pressed.Clear();
            DestroyNow(s_ToDestroy);
            s_ToDestroy.Clear();
        }

        public static void PressKey(KeyCode key) { Input.s_Pressed.Add(key); }

        /// <summary>Destroys every object whose root DontDestroyOnLoad did not mark.</summary>
        public static void UnloadScene()
        {
            DestroyNow(s_Objects.Where(o => !s_Kept.Contains(o.transform.root.gameObject)));
        }

        /// <summary>Destroys everything and resets the host's settings.</summary>
        public static void Clear()
        {
            DestroyNow(s_Objects);
            s_ToDestroy.Clear();
            s_Kept.Clear();
            Input.s_Pressed.Clear();
            Application.platform = RuntimePlatform.LinuxPlayer;
            Application.quitRequested = false;
        }

        /// <summary>One pass over the objects for the whole batch; children go with their parent.</summary>
        static void DestroyNow(IEnumerable<Object> targets)
        {
            var batch = new HashSet<Object>(targets);
            // Only GameObjects in the batch match, so Destroy on a component does nothing here,
            // where Unity removes that component; no OnDisable or OnDestroy runs either.
            foreach (var obj in s_Objects.Where(o => HasAncestorIn(o.transform, batch)).ToList())
            {
                obj.m_Destroyed = true;
                obj.m_Components.ForEach(c => c.m_Destroyed = true);
            }
            s_Objects.RemoveAll(o => o.m_Destroyed);
        }

        static bool HasAncestorIn(Transform transform, HashSet<Object> batch)
        {
            for (; transform != null; transform = transform.parent)
                if (batch.Contains(transform.gameObject))
                    return true;
            return false;
        }
    }
}
