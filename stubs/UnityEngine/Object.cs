// Stand-in for the Unity engine, not a rebuild: objects, components, coroutines and a frame loop.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        /// <summary>Immediate: the object and a GameObject's components stop and equal null.</summary>
        public static void Destroy(Object obj)
        {
            // Destruction takes effect at once here, while Unity delays it until after the current
            // Update loop; child GameObjects are also left alive here, while Unity destroys the
            // whole hierarchy.
            obj.destroyed = true;
            (obj as GameObject)?.components.ForEach(component => component.destroyed = true);
        }

        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => this == other as Object;

        public override int GetHashCode() => base.GetHashCode();

        private static bool Alive(Object obj) => !ReferenceEquals(obj, null) && !obj.destroyed;
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public string tag = "Untagged";

        public GameObject(string name)
        {
            transform = AddComponent<Transform>();
            All.Add(this);
        }

        public Transform transform { get; }

        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public bool CompareTag(string value) => tag == value;

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>Calls the method, whatever its access, on each component of an active object.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // A message that no component can receive does nothing here, whereas Unity's default
            // SendMessage logs an error when no component has that method.
            if (activeSelf && !destroyed)
            {
                foreach (var component in components.ToArray())
                {
                    Engine.Call(component, methodName, value);
                }
            }
        }
    }

    public class Component : Object
    {
        /// <summary>1 once Awake has run, 2 once Start has.</summary>
        internal int stage;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { routine = routine, owner = this };
            Engine.Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine) => coroutine.done = true;
    }

    public sealed class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
        internal float resumeTime;
        internal bool done;

        internal void Step()
        {
            done = done || !routine.MoveNext();
            resumeTime = Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0);
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class Transform : Component
    {
        public Transform parent;
        public Vector3 localPosition;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }
    }

    public static class Engine
    {
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();

        /// <summary>Awake then Start once before a component's first Update, then coroutines.</summary>
        public static void Frame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            var components = GameObject.All.SelectMany(gameObject => gameObject.components).ToArray();
            // Awake runs only here, on the first frame after AddComponent; Unity calls Awake
            // inside AddComponent itself, so a field that Awake fills is ready earlier in Unity.
            foreach (var (stage, method) in new[] { (1, "Awake"), (2, "Start") })
            {
                foreach (var component in components.Where(c => Live(c) && c.stage < stage))
                {
                    component.stage = stage;
                    Call(component, method);
                }
            }

            foreach (var component in components.Where(Live))
            {
                Call(component, "Update");
            }

            Coroutines.RemoveAll(coroutine => coroutine.done || coroutine.owner.destroyed);
            foreach (var coroutine in Coroutines.Where(c => c.owner.gameObject.activeSelf && Time.time >= c.resumeTime).ToArray())
            {
                coroutine.Step();
            }

            GameObject.All.RemoveAll(gameObject => gameObject.destroyed);
        }

        internal static void Call(Component component, string methodName, object value = null)
        {
            var method = component.GetType().GetMethod(methodName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null,
                method.GetParameters().Length == 0 ? null : new[] { value }, null);
        }

        private static bool Live(Component component) =>
            !component.destroyed && component.gameObject.activeSelf && (component as Behaviour)?.enabled != false;
    }
}
