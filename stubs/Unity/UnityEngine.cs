// Stand-in for Unity's engine (UnityEngine): only the members that the scripts in src/ and the start
// (example/) call. GameObjects, components and transforms are plain objects; there is no renderer,
// no layout and no input system, and Awake, Start and FixedUpdate are called by the start, not here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        // Copies the whole hierarchy; a field that points inside the original points at its copy.
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            var copies = new Dictionary<object, object>();
            var copy = original.Copy(copies);
            foreach (var component in copies.Values.OfType<Component>())
                for (var type = component.GetType(); type != null; type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        if (value != null && copies.TryGetValue(value, out var inner)) field.SetValue(component, inner);
                        else if (value is Events.UnityEventBase unityEvent) field.SetValue(component, unityEvent.Copy());
                    }
            copy.transform.SetParent(parent);
            return copy;
        }

        public static void Destroy(GameObject obj)
        {
            // Removes the object and its children from the scene at once, whereas Unity delays
            // destruction until after the current frame's update.
            obj.transform.SetParent(null);
            obj.Remove();
        }
    }

    public class GameObject : Object
    {
        static readonly List<GameObject> scene = new List<GameObject>();
        readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            scene.Add(this);
            AddComponent<RectTransform>();
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;
        bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new() => Attach(new T());
        public T GetComponent<T>() where T : class => components.OfType<T>().FirstOrDefault();
        /// <summary>
        /// Only the flag changes here, whereas Unity also calls OnEnable or OnDisable on the
        /// object's scripts.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;
        public static GameObject Find(string name) => scene.FirstOrDefault(o => o.name == name && o.activeInHierarchy);

        T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        internal GameObject Copy(Dictionary<object, object> copies)
        {
            var copy = new GameObject(name) { activeSelf = activeSelf };
            copy.components.Clear();
            copies[this] = copy;
            foreach (var component in components) copies[component] = copy.Attach(component.Clone());
            foreach (Transform child in transform) child.gameObject.Copy(copies).transform.SetParent(copy.transform);
            return copy;
        }

        internal void Remove()
        {
            scene.Remove(this);
            foreach (var toggle in components.OfType<UI.Toggle>()) toggle.group = null;
            foreach (Transform child in transform) child.gameObject.Remove();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() where T : class => gameObject.GetComponent<T>();

        /// <summary>
        /// Also searches inactive children, whereas Unity by default returns only components on
        /// active objects.
        /// </summary>
        public T GetComponentInChildren<T>() where T : class
        {
            var found = GetComponent<T>();
            foreach (Transform child in transform) found = found ?? child.GetComponentInChildren<T>();
            return found;
        }

        internal virtual Component Clone() => (Component)MemberwiseClone();
    }

    public class Transform : Component, IEnumerable
    {
        List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }

        public void SetParent(Transform value)
        {
            parent?.children.Remove(this);
            parent = value;
            value?.children.Add(this);
        }

        /// <summary>
        /// Matches only a direct child's name, whereas Unity's Find also accepts a path such as
        /// "a/b".
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(c => c.gameObject.name == name);
        public int GetSiblingIndex() => parent.children.IndexOf(this);

        // A copy of the list, so children can be destroyed while it is enumerated.
        public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();

        internal override Component Clone()
        {
            var copy = (Transform)base.Clone();
            copy.children = new List<Transform>();
            copy.parent = null;
            return copy;
        }
    }

    public class RectTransform : Transform { }

    public class MonoBehaviour : Component { }

    public class CanvasGroup : Component
    {
        public bool interactable = true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
    }

    public class Texture2D : Object
    {
        readonly int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public byte[] EncodeToPNG()
        {
            using (var bitmap = new Bitmap(width, height))
            using (var png = new MemoryStream())
            {
                bitmap.Save(png, ImageFormat.Png);
                return png.ToArray();
            }
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Application
    {
        // As Unity on Linux: <config folder>/unity3d/<company>/<product>, made when missing.
        public static string persistentDataPath =>
            Directory.CreateDirectory(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "unity3d", "DefaultCompany", "ScheduleWall")).FullName;
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft writes public properties and public fields and ignores SerializeField on
        /// private fields. Unity's JsonUtility writes fields only: public ones and private ones
        /// marked SerializeField.
        /// </summary>
        public static string ToJson(object obj) => JsonConvert.SerializeObject(obj);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}
