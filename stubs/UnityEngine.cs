// Stand-in for the Unity engine (UnityEngine, UnityEngine.UI, UnityEngine.SceneManagement): no
// renderer, no device. It runs the game's scripts as the engine would, frame by frame: game objects
// with components and children, the script messages at their moments, prefab cloning and a flat
// x-z physics of circles. The host drives it through Host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// A destroyed object does not compare equal to null in this stub, unlike Unity, whose Object
    /// overloads == so that a destroyed object equals null.
    /// </summary>
    public class Object
    {
        public string name;

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => Clone(original, parent, position, rotation);

        static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion rotation = default) where T : Object
        {
            var source = original as GameObject ?? (original as Component).gameObject;
            var map = new Dictionary<object, object>();
            var copy = source.Copy(map);
            foreach (var pair in map.Where(p => p.Key is Component).ToList())
                CopyFields((Component)pair.Key, (Component)pair.Value, map);
            copy.transform.Attach(parent);
            if (position.HasValue)
            {
                copy.transform.position = position.Value;
                copy.transform.eulerAngles = rotation.eulerAngles;
            }
            copy.Refresh();
            return (T)map[original];
        }

        // Scripts keep their public and [SerializeField] fields; the engine's own parts keep all
        // but their bookkeeping. References inside the cloned hierarchy point at the clone.
        static void CopyFields(Component from, Component to, Dictionary<object, object> map)
        {
            for (var type = from.GetType(); type != typeof(Component); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsDefined(typeof(NonSerializedAttribute)) || !(field.IsPublic || field.IsDefined(typeof(SerializeField)) || type.Assembly == typeof(Object).Assembly))
                        continue;
                    var value = field.GetValue(from);
                    field.SetValue(to, value != null && map.TryGetValue(value, out var mapped) ? mapped : value);
                }
        }

        /// <summary>
        /// Destruction happens at once in this stub, unlike Unity, which destroys the object at the
        /// end of the current frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
                go.Remove();
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
                (component as MonoBehaviour)?.Sync(false);
            }
        }

        // There is one scene and it is never unloaded.
        public static void DontDestroyOnLoad(Object target) { }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool destroyed;
        bool active = true;
        public string tag = "Untagged";

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            // Of the component types passed, only RectTransform is honoured in this stub, while
            // Unity adds every listed component.
            Add(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            all.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            Refresh();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T();
            Add(component);
            (component as MonoBehaviour)?.Sync(activeInHierarchy);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// Inactive children are searched too in this stub, unlike Unity, whose
        /// GetComponentInChildren skips inactive objects by default.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            var found = GetComponent<T>();
            foreach (var child in transform.children)
                if (found == null)
                    found = child.gameObject.GetComponentInChildren<T>();
            return found;
        }

        void Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
        }

        internal GameObject Copy(Dictionary<object, object> map)
        {
            var copy = new GameObject(name) { tag = tag, active = active };
            copy.components.Clear();
            map[this] = copy;
            foreach (var component in components)
            {
                var clone = (Component)Activator.CreateInstance(component.GetType());
                copy.Add(clone);
                map[component] = clone;
            }
            foreach (var child in transform.children)
                child.gameObject.Copy(map).transform.Attach(copy.transform);
            return copy;
        }

        // Wakes or puts to sleep the scripts of this object and its children after a change.
        internal void Refresh()
        {
            bool on = activeInHierarchy;
            foreach (var script in components.OfType<MonoBehaviour>().ToList())
                script.Sync(on);
            foreach (var child in transform.children.ToList())
                child.gameObject.Refresh();
        }

        internal void Remove()
        {
            destroyed = true;
            Refresh();
            all.Remove(this);
            transform.parentTransform?.children.Remove(transform);
            foreach (var child in transform.children.ToList())
                child.gameObject.Remove();
        }

        internal void SendAll(string message, object argument)
        {
            foreach (var script in components.OfType<MonoBehaviour>().ToList())
                script.Send(message, argument);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        [NonSerialized] bool awoken;
        [NonSerialized] internal bool running, started;

        internal void Sync(bool on)
        {
            if (on && !awoken)
            {
                awoken = true;
                Send("Awake");
            }
            on = on && gameObject.activeInHierarchy && gameObject.components.Contains(this);
            if (on != running)
            {
                running = on;
                Send(on ? "OnEnable" : "OnDisable");
            }
        }

        // An exception in a script's message is logged and the frame goes on.
        internal void Send(string message, object argument = null)
        {
            var key = (GetType(), message);
            if (!messages.TryGetValue(key, out var method))
                messages[key] = method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
                return;
            try
            {
                method.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }

    public class Transform : Component
    {
        [NonSerialized] internal Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        /// <summary>
        /// Angles are stored as set in this stub, without being brought into 0 to 360 as Unity's
        /// eulerAngles are on reading.
        /// </summary>
        public Vector3 eulerAngles;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            // The parent's rotation and scale play no part in this stub, unlike Unity, where the
            // world position goes through the parent's full transform.
            get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform == null ? value : value - parentTransform.position;
        }

        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform parent)
        {
            var world = position;
            Attach(parent);
            position = world;
            gameObject.Refresh();
        }

        internal void Attach(Transform parent)
        {
            parentTransform?.children.Remove(this);
            parentTransform = parent;
            parent?.children.Add(this);
        }

        /// <summary>
        /// Translate ignores rotation in this stub, while Unity's Translate moves in the object's
        /// own rotated space by default.
        /// </summary>
        public void Translate(Vector3 translation) => localPosition += translation;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition, offsetMin, offsetMax;
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        // The collider is a circle on the ground (x-z) of this radius.
        public float radius = 0.5f;
    }

    public enum RigidbodyConstraints { FreezePosition = 14 }

    /// <summary>
    /// There is no velocity or gravity in this stub, so a body moves only when code or a tween sets
    /// its position, unlike Unity, where physics moves it.
    /// </summary>
    public class Rigidbody : Component
    {
        public RigidbodyConstraints constraints;
    }

    public struct ContactPoint
    {
        public Vector3 point, normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
    }

    public class Animator : Component
    {
        // No animation is played without a renderer; the trigger is taken and dropped.
        public void SetTrigger(string name) { }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class MeshRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text;
        public Color color;
    }

    public class Sprite : Object { }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    // The host's side of the engine: frames, the touch screen and the end of the application.
    public static class Host
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        static Dictionary<Collider, Vector3> lastPositions = new Dictionary<Collider, Vector3>();

        static List<MonoBehaviour> Scripts() =>
            GameObject.all.ToList().SelectMany(go => go.components.OfType<MonoBehaviour>()).Where(s => s.running).ToList();

        // One frame of 0.02 s: Start, FixedUpdate, a physics step, Update, then the tweens.
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            Input.down = Input.tapped;
            Input.tapped = false;
            foreach (var script in Scripts())
                if (!script.started && script.running)
                {
                    script.started = true;
                    script.Send("Start");
                }
            foreach (var script in Scripts())
                if (script.running)
                    script.Send("FixedUpdate");
            Physics();
            foreach (var script in Scripts())
                if (script.running && script.started)
                    script.Send("Update");
            DG.Tweening.DOTween.Step(Time.deltaTime);
        }

        public static void Frames(float seconds)
        {
            for (float t = 0; t < seconds - 0.001f; t += Time.deltaTime)
                Frame();
        }

        // A tap on the screen, seen by GetMouseButtonDown(0) in the next frame.
        public static void Tap() => Input.tapped = true;

        public static void Quit()
        {
            foreach (var script in Scripts())
                script.Send("OnApplicationQuit");
        }

        // Forgets the scene, the tweens, the clock and the preferences, as a new launch would.
        public static void Reset()
        {
            GameObject.all.Clear();
            DG.Tweening.DOTween.tweens.Clear();
            Time.time = 0;
            PlayerPrefs.prefs.Clear();
            touching.Clear();
            lastPositions.Clear();
        }

        // A body that starts to overlap another collider gets OnTriggerEnter or OnCollisionEnter.
        static void Physics()
        {
            var colliders = GameObject.all.Where(go => go.activeInHierarchy)
                .SelectMany(go => go.components.OfType<Collider>()).Where(c => c.enabled).ToList();
            var now = new HashSet<(Collider, Collider)>();
            foreach (var body in colliders.Where(c => c.GetComponent<Rigidbody>() != null))
                foreach (var other in colliders.Where(c => c.gameObject != body.gameObject))
                {
                    var away = body.transform.position - other.transform.position;
                    away.y = 0;
                    if (away.magnitude >= body.radius + other.radius || !now.Add((body, other)) || touching.Contains((body, other)))
                        continue;
                    // Only the moving body gets the message in this stub, while Unity also sends
                    // OnTriggerEnter or OnCollisionEnter to the other object.
                    if (other.isTrigger)
                        body.gameObject.SendAll("OnTriggerEnter", other);
                    else
                    {
                        // Pointing back at where the body was before this step, the side it came from.
                        var before = lastPositions.TryGetValue(body, out var last) ? last - other.transform.position : away;
                        before.y = 0;
                        var normal = before.normalized;
                        var contact = new ContactPoint { point = other.transform.position + normal * other.radius, normal = normal };
                        body.gameObject.SendAll("OnCollisionEnter", new Collision { collider = other, contacts = new[] { contact } });
                    }
                }
            touching = now;
            lastPositions = colliders.ToDictionary(c => c, c => c.transform.position);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// The step is fixed at 0.02 s in this stub, while in Unity deltaTime is the measured
        /// length of each frame.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    public static class Input
    {
        internal static bool tapped, down;
        public static bool GetMouseButtonDown(int button) => button == 0 && down;
    }

    public static class Application
    {
        // Set by the host: the folder the game keeps its files in.
        public static string persistentDataPath { get; set; }
    }

    // Kept in memory for the length of the run.
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static int GetInt(string key) => prefs.TryGetValue(key, out var value) ? (int)value : 0;
        public static string GetString(string key) => prefs.TryGetValue(key, out var value) ? (string)value : string.Empty;
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void SetString(string key, string value) => prefs[key] = value;
        public static void DeleteAll() => prefs.Clear();
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => random.Next(min, max);
        public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 left => new Vector3(-1, 0, 0);
        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 0 ? this * (1 / magnitude) : this;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
        /// <summary>
        /// Components are compared exactly in this stub, while Unity's == treats vectors as equal
        /// when they are within a tiny distance of each other.
        /// </summary>
        public static bool operator ==(Vector3 a, Vector3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
        public override bool Equals(object other) => other is Vector3 v && this == v;
        public override int GetHashCode() => (x, y, z).GetHashCode();
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity => new Quaternion(0, 0, 0, 1);

        // Normalised first, then read in the engine's Z-X-Y order, in degrees from 0 to 360.
        public Vector3 eulerAngles
        {
            get
            {
                double n = Math.Sqrt(x * x + y * y + z * z + w * w), qx = x / n, qy = y / n, qz = z / n, qw = w / n;
                if (n == 0)
                    return new Vector3();
                double ex = Math.Asin(Math.Clamp(2 * (qw * qx - qy * qz), -1, 1));
                double ey = Math.Atan2(2 * (qw * qy + qx * qz), 1 - 2 * (qx * qx + qy * qy));
                double ez = Math.Atan2(2 * (qw * qz + qx * qy), 1 - 2 * (qx * qx + qz * qz));
                float Degrees(double radians) => (float)((radians * 180 / Math.PI + 360) % 360);
                return new Vector3(Degrees(ex), Degrees(ey), Degrees(ez));
            }
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1);
    }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public float fillAmount = 1;
        public Color color = Color.white;
    }
}

namespace UnityEngine.SceneManagement
{
    // GameManager names this namespace; there is one scene, loaded by the host, so nothing here is called.
    public static class SceneManager { }
}
