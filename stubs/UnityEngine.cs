// Stand-in for the Unity engine (UnityEngine): the objects and components, the frame loop with
// coroutines, the camera and screen, the mouse, the 2D raycast, PlayerPrefs and logging that the
// game's scripts use. Engine, at the end, is not Unity's: it is the host's side of the stand-in,
// with which player/ and tests/ register scenes, run frames and click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Rect
    {
        public float width;
        public float height;

        public Rect(float width, float height)
        {
            this.width = width;
            this.height = height;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }

    /// <summary>
    /// A destroyed object compares equal to null and converts to false, as in Unity.
    /// </summary>
    public class Object
    {
        internal bool destroyed;
        private string objectName;

        public virtual string name
        {
            get => objectName;
            set => objectName = value;
        }

        private static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => base.Equals(o);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Copies a GameObject's whole hierarchy, components and their values, into the scene.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            // Unlike Unity, the copy keeps the original's name with no "(Clone)" added, and Awake
            // is not sent to the copied components. Components are cloned field by field, so their
            // reference fields still point at the original's objects.
            GameObject copy = ((GameObject)(Object)original).Copy();
            copy.transform.position = position;
            return (T)(Object)copy;
        }

        /// <summary>
        /// Destruction takes effect at once here, while Unity defers it to the end of the frame.
        /// Only a GameObject can be passed, since the cast throws for a component, which Unity
        /// would remove from its object alone.
        /// </summary>
        public static void Destroy(Object obj)
        {
            ((GameObject)obj).Kill();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            ((GameObject)target).kept = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool kept;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Engine.objects.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes: OnEnable and OnDisable, which Unity sends here, are never called,
        /// and coroutines keep running on an inactive object.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        /// <summary>
        /// Calls the new component's Awake at once.
        /// </summary>
        public T AddComponent<T>() where T : Component
        {
            // Awake is sent even when the object is inactive, whereas Unity waits until the object
            // is first active.
            T component = Activator.CreateInstance<T>();
            component.gameObject = this;
            components.Add(component);
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Inactive children are searched too; Unity's overload with no argument skips components
        /// on inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.children.Count; i++)
            {
                found = transform.children[i].gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        internal GameObject Copy()
        {
            GameObject copy = new GameObject(name) { activeSelf = activeSelf };
            copy.transform.position = transform.position;
            copy.transform.localScale = transform.localScale;
            foreach (Component c in components)
            {
                copy.components.Add(c.CopyTo(copy));
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Copy().transform.SetParent(copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Destroys this object, its components and its children; their coroutines and tweens end
        /// on the next frame.
        /// </summary>
        internal void Kill()
        {
            destroyed = transform.destroyed = true;
            foreach (Component c in components)
            {
                c.destroyed = true;
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Kill();
            }
            Engine.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        internal Component CopyTo(GameObject owner)
        {
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    /// <summary>
    /// Position and scale are kept per object; a parent's do not carry over to its children.
    /// </summary>
    public sealed class Transform : Component
    {
        internal Transform parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 position;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            // A null parent throws here, while Unity's SetParent(null) moves the object to the
            // scene root.
            newParent.children.Add(this);
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        /// <summary>
        /// Runs the routine up to its first yield now, then a step a frame.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }
    }

    public sealed class Coroutine
    {
        private readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal void Step()
        {
            if (!owner)
            {
                Engine.coroutines.Remove(this);
            }
            else if (Engine.time >= resumeAt)
            {
                if (routine.MoveNext())
                {
                    resumeAt = routine.Current is WaitForSeconds wait ? Engine.time + wait.seconds : 0;
                }
                else
                {
                    Engine.coroutines.Remove(this);
                }
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class Sprite : Object
    {
        public Sprite(float width, float height)
        {
            rect = new Rect(width, height);
        }

        public Rect rect { get; }
    }

    public sealed class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color32 color = new Color32(255, 255, 255, 255);
        public int sortingOrder;
    }

    public sealed class BoxCollider2D : Component
    {
    }

    public sealed class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; }
    }

    public sealed class AudioClip : Object
    {
        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    /// <summary>
    /// There is no sound device: a clip played is a line on standard output.
    /// </summary>
    public sealed class AudioSource : Component
    {
        public void PlayOneShot(AudioClip clip)
        {
            Console.WriteLine("sound: " + clip.name);
        }
    }

    /// <summary>
    /// An orthographic camera; pixels are square, so one world unit is as many pixels across as up.
    /// </summary>
    public sealed class Camera : Component
    {
        public float orthographicSize = 5;

        /// <summary>
        /// Unity's Camera.main takes the first enabled camera tagged MainCamera; here it is the
        /// first camera on any active object, with no tag check.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();

        private float UnitsPerPixel => 2 * orthographicSize / Screen.height;

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return new Vector3(transform.position.x + (p.x - Screen.width / 2f) * UnitsPerPixel,
                               transform.position.y + (p.y - Screen.height / 2f) * UnitsPerPixel, 0);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            return new Vector3((p.x - transform.position.x) / UnitsPerPixel + Screen.width / 2f,
                               (p.y - transform.position.y) / UnitsPerPixel + Screen.height / 2f, 0);
        }
    }

    /// <summary>
    /// A portrait phone screen.
    /// </summary>
    public static class Screen
    {
        public static int width => 720;
        public static int height => 1280;
    }

    public static class Input
    {
        internal static bool clicked;

        public static Vector3 mousePosition { get; internal set; }

        public static bool GetMouseButtonDown(int button) => button == 0 && clicked;
    }

    public struct RaycastHit2D
    {
        public Transform transform;

        public static implicit operator bool(RaycastHit2D hit) => hit.transform != null;
    }

    public static class Physics2D
    {
        /// <summary>
        /// Hits the topmost collider whose sprite, at 100 pixels a unit times its scale, covers the
        /// point.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            RaycastHit2D hit = new RaycastHit2D();
            int top = int.MinValue;
            // Unlike Unity, the direction is ignored and the ray order is not used. The area comes
            // from the sprite's size, not from the collider, and among the colliders that cover
            // the point the highest sortingOrder wins.
            foreach (BoxCollider2D box in Object.FindObjectsOfType<BoxCollider2D>())
            {
                SpriteRenderer sr = box.GetComponent<SpriteRenderer>();
                Transform t = box.transform;
                bool covers = Math.Abs(origin.x - t.position.x) <= sr.sprite.rect.width / 200f * Math.Abs(t.localScale.x)
                    && Math.Abs(origin.y - t.position.y) <= sr.sprite.rect.height / 200f * Math.Abs(t.localScale.y);
                if (covers && sr.sortingOrder > top)
                {
                    hit.transform = t;
                    top = sr.sortingOrder;
                }
            }
            return hit;
        }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int min, int max) => random.Next(min, max);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogWarning(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; }

        /// <summary>
        /// There is no browser: the address is printed.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("open: " + url);
        }
    }

    /// <summary>
    /// Keeps the keys in playerprefs.txt in the working folder, one "key=value" a line.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string path = "playerprefs.txt";
        /// <summary>
        /// Unlike Unity's PlayerPrefs, only integer values are kept, with no floats or strings; the
        /// file is read once, when the class is first used.
        /// </summary>
        private static readonly Dictionary<string, int> ints = File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static bool HasKey(string key) => ints.ContainsKey(key);
        public static int GetInt(string key) => ints.TryGetValue(key, out int value) ? value : 0;
        public static void SetInt(string key, int value) => ints[key] = value;
        public static void DeleteAll() => ints.Clear();

        public static void Save()
        {
            File.WriteAllLines(path, ints.Select(p => p.Key + "=" + p.Value));
        }
    }

    /// <summary>
    /// Not Unity's: the host's side. The scenes are registered by name, as their scene files would
    /// hold them, and frames are run by the host with the length it gives.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<DG.Tweening.Tween> tweens = new List<DG.Tweening.Tween>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static bool click;
        internal static float time;

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        /// <summary>
        /// Takes an object and its children out of the scene, to be copied by Instantiate.
        /// </summary>
        public static GameObject Prefab(GameObject go)
        {
            objects.Remove(go);
            foreach (Transform child in go.transform.children)
            {
                Prefab(child.gameObject);
            }
            return go;
        }

        /// <summary>
        /// GetMouseButtonDown(0) is true for the one frame that follows, at that pixel.
        /// </summary>
        public static void Click(Vector2 pixel)
        {
            Input.mousePosition = pixel;
            click = true;
        }

        /// <summary>
        /// One frame: Start where it has not run, Update, coroutines, tweens; then the click is spent.
        /// </summary>
        public static void Step(float seconds)
        {
            time += seconds;
            Input.clicked = click;
            click = false;

            List<MonoBehaviour> live = objects.Where(o => o.activeInHierarchy)
                .SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            foreach (MonoBehaviour b in live.Where(m => m && !m.started))
            {
                b.started = true;
                Send(b, "Start");
            }
            foreach (MonoBehaviour b in live.Where(m => m))
            {
                Send(b, "Update");
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.Step();
            }
            foreach (DG.Tweening.Tween t in tweens.ToArray())
            {
                t.Step(seconds);
            }
            Input.clicked = false;
        }

        /// <summary>
        /// Empties the engine, kept objects too, as a fresh launch finds it.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject o in objects.ToArray())
            {
                o.Kill();
            }
            coroutines.Clear();
            tweens.Clear();
            time = 0;
            click = false;
        }

        internal static void Load(string name)
        {
            foreach (GameObject o in objects.ToArray())
            {
                if (o.transform.parent == null && !o.kept)
                {
                    o.Kill();
                }
            }
            scenes[name]();
        }

        internal static void Send(Component c, string message)
        {
            c.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                ?.Invoke(c, null);
        }
    }
}
