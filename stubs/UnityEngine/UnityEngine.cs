// Stand-in for the Unity engine, which does not run here: only the members that the scripts in src/
// and the example call. One current scene of GameObjects, frames run by the host with Time.Frame, and
// no physics world and no renderer: nothing moves unless a script or the host moves it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        /// <summary>
        /// The copy is active, as one made from a prefab asset: the host keeps its prefabs inactive.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            // The rotation argument is ignored, and only the object's own components are
            // shallow-copied, with no children, unlike Unity, which copies the whole hierarchy and
            // applies the rotation.
            var copy = new GameObject(original.name + "(Clone)") { tag = original.tag, layer = original.layer };
            copy.transform.position = position;
            foreach (var component in original.components.Where(c => c != original.transform))
            {
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }

        /// <summary>
        /// Takes effect at once, and a component passed in is ignored. Unity delays destruction
        /// until after the current Update loop and removes a given component.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                gameObject.destroyed = true;
                SceneManager.objects.Remove(gameObject);
            }
        }

        public static T FindFirstObjectByType<T>() where T : Object =>
            SceneManager.objects.Where(go => go.activeInHierarchy).SelectMany(go => go.components).OfType<T>().FirstOrDefault();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool destroyed;
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy =>
            !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            SceneManager.objects.Add(this);
        }

        /// <summary>
        /// A RectTransform takes the place of the plain Transform, as in the engine.
        /// </summary>
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            if (component is Transform added)
            {
                components.Remove(transform);
                transform = added;
            }
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value) => activeSelf = value;

        public bool CompareTag(string tag) => this.tag == tag;

        /// <summary>
        /// Calls the method of that name, private ones too, on each behaviour of the object.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            // A message that no behaviour answers is dropped silently here, while Unity by default
            // logs an error when there is no receiver.
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
            {
                behaviour.Call(methodName, value);
            }
        }

        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            SceneManager.objects.Where(go => go.activeInHierarchy && go.tag == tag).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Transform parent;
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 size; // Stand-in only: the size that rect reports, set by the host.
        public Rect rect => new Rect(0, 0, size.x, size.y);
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void Invoke(string methodName, float time) => Time.invokes.Add((this, methodName, Time.time + time));

        /// <summary>
        /// As in the engine, an exception thrown by the call is written as an error and play goes on.
        /// </summary>
        internal void Call(string methodName, params object[] args)
        {
            var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null || method.GetParameters().Length != args.Length)
            {
                return;
            }
            try
            {
                method.Invoke(this, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message);
            }
        }
    }

    public static class Time
    {
        public static float timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        internal static readonly List<(MonoBehaviour behaviour, string method, float due)> invokes = new();

        /// <summary>
        /// Stand-in only: one frame of the given length with exactly these keys held. Start runs once
        /// before an active behaviour's first Update, then every Update, then the Invokes now due.
        /// </summary>
        public static void Frame(float length, params KeyCode[] held)
        {
            Input.Hold(held);
            deltaTime = length * timeScale;
            time += deltaTime;
            var behaviours = SceneManager.objects.SelectMany(go => go.components).OfType<MonoBehaviour>().ToList();
            // Awake, OnEnable, FixedUpdate and LateUpdate are never called here, unlike Unity;
            // only Start, Update and due Invokes run.
            foreach (var behaviour in behaviours.Where(b => !b.started && b.gameObject.activeInHierarchy))
            {
                behaviour.started = true;
                behaviour.Call("Start");
            }
            foreach (var behaviour in behaviours.Where(b => b.started && b.gameObject.activeInHierarchy))
            {
                behaviour.Call("Update");
            }
            foreach (var due in invokes.Where(i => i.due <= time).ToList())
            {
                invokes.Remove(due);
                if (!due.behaviour.gameObject.destroyed)
                {
                    due.behaviour.Call(due.method);
                }
            }
        }
    }

    public enum KeyCode { A, D, E, F, S, Space, Escape, LeftArrow, RightArrow, DownArrow }

    public static class Input
    {
        static HashSet<KeyCode> held = new(), heldBefore = new();

        internal static void Hold(KeyCode[] keys)
        {
            heldBefore = held;
            held = new HashSet<KeyCode>(keys);
        }

        public static bool GetKey(KeyCode key) => held.Contains(key);

        public static bool GetKeyDown(KeyCode key) => held.Contains(key) && !heldBefore.Contains(key);

        /// <summary>
        /// The axis jumps straight to -1, 0 or 1, while Unity's default Horizontal axis eases
        /// toward the held direction.
        /// </summary>
        public static float GetAxis(string axisName) => axisName != "Horizontal" ? 0f :
            (GetKey(KeyCode.D) || GetKey(KeyCode.RightArrow) ? 1f : 0f) - (GetKey(KeyCode.A) || GetKey(KeyCode.LeftArrow) ? 1f : 0f);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogError(object message) => Console.WriteLine("Error: " + message);
    }

    public static class Application
    {
        public static void Quit() => Console.WriteLine("Application.Quit: the game closes");
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    /// <summary>
    /// The stand-in's loudspeaker: each sound played is a line naming its clip.
    /// </summary>
    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            PlayOneShot(clip);
        }

        public void PlayOneShot(AudioClip clip) => Console.WriteLine("♪ " + clip.name);
    }

    public class SpriteRenderer : Component
    {
        public bool flipX;
        public Sprite sprite;
    }

    public class Camera : Component { }

    public enum ForceMode2D { Impulse }

    public class Rigidbody2D : Component
    {
        public Vector2 linearVelocity;

        public void AddForce(Vector2 force, ForceMode2D mode) => linearVelocity += force; // Impulse: force / mass, mass 1
    }

    public class Collider2D : Component
    {
        public Vector2 size = new Vector2(1, 1); // Stand-in only: the box, centred on the object's position.
    }

    public struct ContactPoint2D
    {
        public Vector2 normal;
    }

    public class Collision2D
    {
        public GameObject gameObject;
        public ContactPoint2D[] contacts;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);

        /// <summary>
        /// The nearest active collider on a layer of the mask whose box the segment crosses; the
        /// direction is taken as a unit vector.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            RaycastHit2D hit = default;
            float nearest = float.MaxValue;
            foreach (var go in SceneManager.objects.Where(go => go.activeInHierarchy && (layerMask & (1 << go.layer)) != 0))
            {
                var collider = go.GetComponent<Collider2D>();
                if (collider == null)
                {
                    continue;
                }
                Vector2 centre = go.transform.position;
                float[] start = { origin.x, origin.y }, step = { direction.x, direction.y };
                float[] low = { centre.x - collider.size.x / 2, centre.y - collider.size.y / 2 };
                float[] high = { centre.x + collider.size.x / 2, centre.y + collider.size.y / 2 };
                float enter = 0, exit = distance;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (step[axis] == 0)
                    {
                        if (start[axis] < low[axis] || start[axis] > high[axis]) exit = -1;
                        continue;
                    }
                    float a = (low[axis] - start[axis]) / step[axis], b = (high[axis] - start[axis]) / step[axis];
                    enter = Math.Max(enter, Math.Min(a, b));
                    exit = Math.Min(exit, Math.Max(a, b));
                }
                if (enter <= exit && enter < nearest)
                {
                    nearest = enter;
                    hit.collider = collider;
                }
            }
            return hit;
        }
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    /// <summary>
    /// Equality here is exact, field by field, while Unity's == on vectors tolerates tiny
    /// differences.
    /// </summary>
    public record struct Vector2(float x, float y)
    {
        public static readonly Vector2 up = new(0, 1), down = new(0, -1), zero = new(0, 0);

        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static readonly Vector3 left = new(-1, 0, 0), right = new(1, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Max(0, Mathf.Min(t, 1));
            return new(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = default;
    }

    public record struct Rect(float x, float y, float width, float height);

    public record struct Color(float r, float g, float b, float a)
    {
        public static readonly Color green = new(0, 1, 0, 1), yellow = new(1, 0.92f, 0.016f, 1), red = new(1, 0, 0, 1);
    }

    public static class Mathf
    {
        public static float Min(float a, float b) => Math.Min(a, b);
        public static float Max(float a, float b) => Math.Max(a, b);
    }
}
