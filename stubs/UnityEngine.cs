// Stand-in for the Unity engine (UnityEngine, UnityEngine.SceneManagement, UnityEngine.InputSystem).
// Not Unity: plain objects, components, frames, scenes and the device's input state, with no
// rendering and no layout. Members marked "stand-in only" are the host's side of the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<Object> Live = new List<Object>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal bool destroyed;

        public Object() { Live.Add(this); }

        public virtual string name { get; set; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (obj != null && !PendingDestroy.Contains(obj)) PendingDestroy.Add(obj);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null) obj.DestroyNow();
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
            Live.Remove(this);
        }

        internal static void DestroyPending()
        {
            var pending = PendingDestroy.ToList();
            PendingDestroy.Clear();
            foreach (var obj in pending) DestroyImmediate(obj);
        }

        /// <summary>
        /// Any GameObject is marked, root or child, with no check; Unity honours DontDestroyOnLoad
        /// only for a root GameObject or a component on one.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            ((target as Component)?.gameObject ?? (GameObject)target).keptOnLoad = true;
        }

        // Copies the whole tree of the original's object, with every component; references inside
        // the tree point at the copies, and each event field is copied so no copy shares listeners.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // The copy keeps the original's name, where Unity appends "(Clone)" to the cloned
            // root's name, and no Awake runs on the copied behaviours, while Unity runs Awake on
            // an active clone.
            var map = new Dictionary<Object, Object>();
            var root = ((original as Component)?.gameObject ?? original as GameObject).CloneTree(map);
            foreach (var copy in map.Values) copy.Remap(map);
            root.transform.SetParent(parent, false);
            return (T)map[original];
        }

        internal Object Clone(Dictionary<Object, Object> map)
        {
            var copy = (Object)MemberwiseClone();
            if (copy is MonoBehaviour behaviour) behaviour.started = false;
            Live.Add(copy);
            map[this] = copy;
            return copy;
        }

        private void Remap(Dictionary<Object, Object> map)
        {
            for (var type = GetType(); type != null; type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(this);
                    if (value is Object obj && map.TryGetValue(obj, out var copy)) field.SetValue(this, copy);
                    else if (value is UnityEventBase unityEvent) field.SetValue(this, unityEvent.Copy());
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool keptOnLoad;
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = (Transform)AddComponent(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components)
                if (type != typeof(RectTransform) && type != typeof(Transform)) AddComponent(type);
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        public int layer { get; set; }
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes: no OnEnable or OnDisable runs, unlike Unity.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Runs Awake at once, as Unity does for an object that is created active.
        public Component AddComponent(Type componentType)
        {
            // Awake runs even when the object is inactive, where Unity waits until the object
            // becomes active.
            var component = (Component)Activator.CreateInstance(componentType);
            component.gameObject = this;
            components.Add(component);
            (component as MonoBehaviour)?.Call("Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(string type) => components.FirstOrDefault(c => c.GetType().Name == type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => SelfAndDescendants(includeInactive).SelectMany(g => g.components.OfType<T>()).ToArray();

        private IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToList())
                foreach (var go in child.gameObject.SelfAndDescendants(includeInactive)) yield return go;
        }

        // Active objects only; a name with '/' is a path from an object of the first name.
        public static GameObject Find(string name)
        {
            var parts = name.Split(new[] { '/' }, 2);
            foreach (var go in Live.OfType<GameObject>().Where(g => g.name == parts[0] && g.activeInHierarchy).ToList())
            {
                var found = parts.Length == 1 ? go.transform : go.transform.Find(parts[1]);
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            return null;
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            var copy = (GameObject)Clone(map);
            copy.components = components.Select(c => (Component)c.Clone(map)).ToList();
            copy.transform = (Transform)map[transform];
            copy.transform.children = new List<Transform>();
            foreach (var child in transform.children.ToList()) child.gameObject.CloneTree(map).transform.SetParent(copy.transform, false);
            return copy;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            transform.SetParent(null);
            foreach (var child in transform.children.ToList()) child.gameObject.DestroyNow();
            foreach (var component in components.ToList()) component.DestroyNow();
            base.DestroyNow();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(string type) => gameObject.GetComponent(type);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            (this as MonoBehaviour)?.Call("OnDestroy");
            gameObject.components.Remove(this);
            base.DestroyNow();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool started;

        // Unity's messages are found by name; an exception is logged, as Unity does.
        internal void Call(string message)
        {
            var key = (GetType(), message);
            if (!Messages.TryGetValue(key, out var method))
                Messages[key] = method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            try
            {
                method?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal List<Transform> children = new List<Transform>();

        public Transform parent { get; private set; }
        /// <summary>
        /// position and localPosition are stored apart and never derived from each other or from
        /// the parent, unlike Unity.
        /// </summary>
        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 position { get; set; }
        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        /// <summary>
        /// worldPositionStays is ignored and no position changes, whereas Unity, when it is true,
        /// adjusts the local values to keep the world position.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            parent?.children.Remove(this);
            parent = p;
            p?.children.Add(this);
        }

        public Transform Find(string n)
        {
            Transform found = this;
            foreach (var part in n.Split('/'))
            {
                found = found.children.FirstOrDefault(c => c.name == part);
                if (found == null) return null;
            }
            return found;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t.parent)
                if (t == p) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        // The offsets are another view of sizeDelta and anchoredPosition, as in Unity.
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            var r = ScreenRect(rect);
            return screenPoint.x >= r.x && screenPoint.x <= r.x + r.w && screenPoint.y >= r.y && screenPoint.y <= r.y + r.h;
        }

        // Screen pixels from the bottom left; a canvas fills the screen, its children are laid out
        // in the canvas' units, which a ScaleWithScreenSize scaler sets by the screen's width.
        private static (float x, float y, float w, float h) ScreenRect(RectTransform rt)
        {
            // localScale plays no part in this rectangle, though in Unity it scales the rectangle
            // on screen.
            var parent = rt.parent as RectTransform;
            if (parent == null || rt.GetComponent<Canvas>() != null) return (0, 0, Screen.width, Screen.height);
            var p = ScreenRect(parent);
            var scaler = FindCanvas(rt)?.GetComponent<CanvasScaler>();
            float scale = scaler != null && scaler.uiScaleMode == CanvasScaler.ScaleMode.ScaleWithScreenSize ? Screen.width / scaler.referenceResolution.x : 1f;
            float x0 = p.x + p.w * rt.anchorMin.x, x1 = p.x + p.w * rt.anchorMax.x;
            float y0 = p.y + p.h * rt.anchorMin.y, y1 = p.y + p.h * rt.anchorMax.y;
            float w = x1 - x0 + rt.sizeDelta.x * scale, h = y1 - y0 + rt.sizeDelta.y * scale;
            float px = x0 + (x1 - x0) * rt.pivot.x + rt.anchoredPosition.x * scale;
            float py = y0 + (y1 - y0) * rt.pivot.y + rt.anchoredPosition.y * scale;
            return (px - w * rt.pivot.x, py - h * rt.pivot.y, w, h);
        }

        private static Transform FindCanvas(Transform t)
        {
            while (t != null && t.GetComponent<Canvas>() == null) t = t.parent;
            return t;
        }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new Vector2(0, 0);
        public static Vector2 one => new Vector2(1, 1);
        public static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
        public static Color green => new Color(0, 1, 0);
        public static Color red => new Color(1, 0, 0);
        public static Color clear => new Color(0, 0, 0, 0);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static bool Approximately(float a, float b) => Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8);
    }

    public class RectOffset
    {
        public int left, right, top, bottom;
        public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
    }

    public enum TextAnchor { MiddleLeft, MiddleRight }
    public enum RenderMode { ScreenSpaceOverlay }
    public enum SystemLanguage { Chinese, ChineseSimplified, ChineseTraditional, English }

    public class Material : Object { }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
        public bool interactable { get; set; } = true;
    }

    public static class Resources
    {
        // Every live object of the type, inactive ones included.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        /// <summary>
        /// Read live from a stopwatch, so it changes within a frame; Unity's value stays fixed for
        /// the whole frame.
        /// </summary>
        public static float unscaledTime => (float)Clock.Elapsed.TotalSeconds;
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here; in Unity both width and height are read-only.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Application
    {
        public static SystemLanguage systemLanguage
        {
            get
            {
                // Derived from the current UI culture, and every culture that is not Chinese gives
                // English, whereas Unity reports many more languages from the operating system.
                var culture = CultureInfo.CurrentUICulture.Name;
                if (culture.StartsWith("zh-Hans") || culture == "zh-CN") return SystemLanguage.ChineseSimplified;
                if (culture.StartsWith("zh-Hant") || culture == "zh-TW") return SystemLanguage.ChineseTraditional;
                return culture.StartsWith("zh") ? SystemLanguage.Chinese : SystemLanguage.English;
            }
        }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Input
    {
        private static readonly HashSet<string> Held = new HashSet<string>(), Down = new HashSet<string>(), Up = new HashSet<string>();

        // Stand-in only: the pointer and the buttons, as the device reports them.
        public static Vector3 mousePosition { get; set; }
        public static void SetMouseButton(int button, bool held) => SetButton("mouse" + button, held);

        public static void SetButton(string buttonName, bool held)
        {
            if (held && Held.Add(buttonName)) Down.Add(buttonName);
            if (!held && Held.Remove(buttonName)) Up.Add(buttonName);
        }

        internal static void EndFrame() { Down.Clear(); Up.Clear(); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetMouseButton(int button) => Held.Contains("mouse" + button);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetMouseButtonDown(int button) => Down.Contains("mouse" + button);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetMouseButtonUp(int button) => Up.Contains("mouse" + button);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetButton(string buttonName) => Held.Contains(buttonName);
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool GetButtonDown(string buttonName) => Down.Contains(buttonName);
    }

    // Stand-in only: the host's call for one frame of the player loop.
    public static class Engine
    {
        public static void RunFrame()
        {
            foreach (var b in Object.Live.OfType<MonoBehaviour>().ToList())
            {
                if (b != null && !b.started && b.enabled && b.gameObject.activeInHierarchy && !Object.PendingDestroy.Contains(b))
                {
                    b.started = true;
                    b.Call("Start");
                }
            }
            foreach (var b in Object.Live.OfType<MonoBehaviour>().ToList())
                if (b != null && b.started && b.enabled && b.gameObject.activeInHierarchy) b.Call("Update");
            Object.DestroyPending();
            Input.EndFrame();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        // Unloads every root object not kept by DontDestroyOnLoad, lets the game build the scene.
        public static void LoadScene(string sceneName)
        {
            // Unloading and building happen at once, inside the call, while Unity finishes a
            // LoadScene in the next frame.
            foreach (var go in Object.Live.OfType<GameObject>().Where(g => g.transform.parent == null && !g.keptOnLoad).ToList())
                Object.DestroyImmediate(go);
            YAPYAP.GameScenes.Build(sceneName);
            sceneLoaded?.Invoke(new Scene { name = sceneName }, LoadSceneMode.Single);
        }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public struct CallbackContext { }

        public event Action<CallbackContext> performed;

        // Stand-in only: the device performs the action.
        public void Perform() => performed?.Invoke(new CallbackContext());
    }
}
