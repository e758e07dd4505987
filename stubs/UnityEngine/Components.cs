// Stand-in for the Unity engine's built-in components: plain state, no rendering or physics.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class SpriteRenderer : Component
    {
        public bool flipX;
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        private readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => parameters[name] = value;

        public bool GetBool(string name) => parameters.TryGetValue(name, out var value) && value;

        /// <summary>
        /// A trigger set here stays true until ResetTrigger; in Unity a trigger is also cleared
        /// when a transition consumes it.
        /// </summary>
        public void SetTrigger(string name) => SetBool(name, true);

        public void ResetTrigger(string name) => SetBool(name, false);

        /// <summary>There are no clips here: the caller sends the clips' events.</summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
        }
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;

        /// <summary>A force over the engine's default fixed step of 0.02 s, at mass 1.</summary>
        public void AddForce(Vector3 force) => velocity += force * 0.02f;

        /// <summary>
        /// Position moves only by velocity: there is no gravity, drag or collision, unlike a Unity
        /// Rigidbody, which by default falls under gravity.
        /// </summary>
        private void Update() => transform.position += velocity * Time.deltaTime;
    }

    public class Collider2D : Behaviour
    {
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size;

        public Bounds bounds => new Bounds(transform.position, size);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    /// <summary>The console is the renderer.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawLine(Vector3 from, Vector3 to) => Console.WriteLine($"Gizmos line {from} to {to} {color}");
    }

    public class SerializeField : Attribute { }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }

    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
}

namespace UnityEngine.AI
{
    /// <summary>Walks straight to its destination at speed, unless stopped: there is no mesh.</summary>
    public class NavMeshAgent : Behaviour
    {
        private Vector3 target;

        public float speed;
        public float stoppingDistance;
        public bool isStopped;

        public Vector3 destination
        {
            get => target;
            set => SetDestination(value);
        }

        public bool pathPending => false;

        public bool hasPath { get; private set; }

        public float remainingDistance => hasPath ? (target - transform.position).magnitude : 0;

        public Vector3 velocity { get; private set; }

        public bool SetDestination(Vector3 value)
        {
            target = value;
            return hasPath = true;
        }

        private void Update()
        {
            velocity = Vector3.zero;
            if (isStopped || !hasPath)
            {
                return;
            }

            if (remainingDistance <= speed * Time.deltaTime)
            {
                transform.position = target;
                return;
            }

            velocity = (target - transform.position).normalized * speed;
            transform.position += velocity * Time.deltaTime;
        }
    }
}
