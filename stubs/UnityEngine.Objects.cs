// Stand-in for the Unity engine's objects and components, which cannot be had here. Plain: there are
// no scenes and no frame loop; the host calls what the engine would. AddComponent runs the
// component's Awake, and Destroy runs OnDestroy and takes the object out of the Find results.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags
    {
        HideAndDontSave
    }

    public class Object
    {
        public virtual string name { get; set; }
        public HideFlags hideFlags { get; set; }

        public static void Destroy(Object obj)
        {
            // Removal takes effect at once here, unlike Unity, which destroys objects only at the
            // end of the current frame.
            if (obj is GameObject go && GameObject.Live.Remove(go))
            {
                foreach (var component in go.Components.ToList())
                    Destroy(component);
            }
            else if (obj is Component component && component.gameObject.Components.Remove(component))
            {
                Component.Run(component, "OnDestroy");
            }
        }

        // Scenes do not exist here, so every object already outlives a scene change.
        public static void DontDestroyOnLoad(Object target)
        {
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // This stub includes inactive objects, unlike Unity, whose default search skips them.
            return GameObject.Live.SelectMany(go => go.Components).OfType<T>().ToArray();
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return FindObjectsOfType<T>().FirstOrDefault();
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            this.transform = this.AddComponent<Transform>();
            Live.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            // This stub only sets the flag: no OnEnable or OnDisable runs, and Find and
            // FindObjectsOfType still return the object, unlike Unity.
            this.activeSelf = value;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            this.Components.Add(component);
            // Only Awake runs here, while Unity also calls OnEnable at once on an active object.
            Component.Run(component, "Awake");
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return this.Components.OfType<T>().FirstOrDefault();
        }

        public static GameObject Find(string name)
        {
            return Live.FirstOrDefault(go => go.name == name);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => this.gameObject.transform;

        public override string name
        {
            get => this.gameObject.name;
            set => this.gameObject.name = value;
        }

        public T GetComponent<T>() where T : Component
        {
            return this.gameObject.GetComponent<T>();
        }

        // The engine calls these messages by name, public or not.
        internal static void Run(Component component, string message)
        {
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
    }

    public class Transform : Component
    {
        public Vector3 position { get; set; }
        public Quaternion rotation { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get; private set; }

        // Positions here are always world positions, so worldPositionStays changes nothing.
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            this.parent = parent;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }
}
