// Stand-in for the Unity engine (UnityEngine), which does not run here: a plain version of the types the
// scripts use, with a player loop, box contacts and a few stand-in-only members for the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) => (this.x, this.y) = (x, y);
        public float sqrMagnitude => x * x + y * y;
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);
        public float sqrMagnitude => Dot(this, this);
        public float magnitude => MathF.Sqrt(sqrMagnitude);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => a + -b;
        public static Vector3 operator -(Vector3 a) => a * -1;
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator *(float d, Vector3 a) => a * d;
        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0, 1);

        public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
        {
            Vector3 toTarget = target - current;
            float distance = toTarget.magnitude;
            return distance <= maxDistanceDelta ? target : current + toTarget * (maxDistanceDelta / distance);
        }

        public override string ToString() => FormattableString.Invariant($"({x:F2}, {y:F2}, {z:F2})");
    }

    /// <summary>
    /// Rotations here only ever turn about the up axis, so only y and w are used.
    /// </summary>
    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
        internal float yaw => 2 * MathF.Atan2(y, w) * Mathf.Rad2Deg;
        internal static Quaternion Yaw(float degrees) => new Quaternion { y = MathF.Sin(degrees * Mathf.Deg2Rad / 2), w = MathF.Cos(degrees * Mathf.Deg2Rad / 2) };

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            float sign = a.y * b.y + a.w * b.w < 0 ? -1 : 1;
            // t is not clamped in this stub, unlike Unity's Quaternion.Lerp, which clamps it to
            // the range 0 to 1.
            float y = a.y + (sign * b.y - a.y) * t, w = a.w + (sign * b.w - a.w) * t, length = MathF.Sqrt(y * y + w * w);
            return new Quaternion { y = y / length, w = w / length };
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
    }

    public struct Bounds
    {
        public Vector3 size;
    }

    public struct LayerMask
    {
        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum ForceMode { Force, Acceleration, Impulse, VelocityChange }
    public enum CursorLockMode { None, Locked, Confined }

    public static class Mathf
    {
        public const float Rad2Deg = 180 / MathF.PI, Deg2Rad = MathF.PI / 180;
        /// <summary>
        /// Math.Clamp throws an ArgumentException when min is greater than max, unlike Unity's
        /// Mathf.Clamp, which does not throw.
        /// </summary>
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
        public static int Max(int a, int b) => Math.Max(a, b);
        public static float Atan2(float y, float x) => MathF.Atan2(y, x);
        public static int FloorToInt(float f) => (int)MathF.Floor(f);
        // MathF.Round takes halves to the even neighbour, as Unity's does.
        public static int RoundToInt(float f) => (int)MathF.Round(f);

        /// <summary>
        /// A critically damped spring from current toward the nearest turn of target, over Time.deltaTime.
        /// </summary>
        public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime)
        {
            target = current + ((target - current) % 360 + 540) % 360 - 180;
            float omega = 2 / Math.Max(0.0001f, smoothTime), x = omega * Time.deltaTime;
            float decay = 1 / (1 + x + 0.48f * x * x + 0.235f * x * x * x);
            float change = current - target, step = (currentVelocity + omega * change) * Time.deltaTime;
            currentVelocity = (currentVelocity - omega * step) * decay;
            // Unity's SmoothDampAngle also takes a maximum speed and keeps the result from
            // overshooting the target; this stub does neither.
            return target + (change + step) * decay;
        }
    }

    public static class Random
    {
        static readonly System.Random s_Random = new System.Random();
        public static float Range(float min, float max) => min + (float)s_Random.NextDouble() * (max - min);
    }

    public static class Time
    {
        public static float deltaTime, fixedDeltaTime;
    }

    public static class Application
    {
        /// <summary>
        /// This is the working directory, not Unity's per-application data folder.
        /// </summary>
        public static string persistentDataPath = Environment.CurrentDirectory;
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
        public static bool visible = true;
    }

    public static class JsonUtility
    {
        // Unity's serializer writes an object's public fields; System.Text.Json does the work here.
        static readonly JsonSerializerOptions s_Fields = new JsonSerializerOptions { IncludeFields = true };
        public static string ToJson(object obj, bool prettyPrint) => JsonSerializer.Serialize(obj, obj.GetType(), new JsonSerializerOptions(s_Fields) { WriteIndented = prettyPrint });
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, s_Fields);
    }

    public class HeaderAttribute(string header) : Attribute
    {
        public readonly string header = header;
    }

    public class ContextMenuAttribute(string itemName) : Attribute
    {
        public readonly string menuItem = itemName;
    }

    public class RequireComponent(Type requiredComponent, Type requiredComponent2) : Attribute
    {
        public readonly Type m_Type0 = requiredComponent, m_Type1 = requiredComponent2;
    }

    public class Object
    {
        public string name;

        public static GameObject Instantiate(GameObject original, Transform parent, bool worldPositionStays)
        {
            GameObject copy = new GameObject(original.name);
            copy.layer = original.layer;
            copy.transform.localPosition = original.transform.position;
            copy.transform.rotation = original.transform.rotation;
            copy.transform.parent = parent;
            if (!worldPositionStays)
                copy.transform.localPosition = original.transform.localPosition;
            // Only the original's own components are copied, shallowly, and neither its children
            // nor its active state are copied; Unity's Instantiate copies the whole hierarchy and
            // keeps the active state.
            foreach (Component component in original.components.Skip(1))
                copy.Add((Component)component.MemberwiseClone());
            return copy;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Texture2D : Object
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public readonly Transform transform;
        public int layer;
        public bool activeSelf { get; private set; } = true;

        public GameObject(string name = null)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            Engine.objects.Add(this);
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        internal Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Engine.Wake(component);
            return component;
        }

        public void SetActive(bool value)
        {
            if (value == activeSelf)
                return;
            activeSelf = value;
            // Only this object's own behaviours get OnEnable or OnDisable, and its children stay
            // active and keep getting updates, unlike Unity, where deactivating an object
            // deactivates everything below it.
            foreach (MonoBehaviour behaviour in components.OfType<MonoBehaviour>().ToArray())
                Engine.Send(behaviour, value ? "OnEnable" : "OnDisable");
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public void GetComponentsInChildren<T>(List<T> results)
        {
            // Components on inactive children are included, unlike Unity's
            // GetComponentsInChildren, which skips them unless asked to include them.
            results.AddRange(gameObject.components.OfType<T>());
            foreach (Transform child in transform.children)
                child.GetComponentsInChildren(results);
        }
    }

    /// <summary>
    /// A child's position is its parent's plus its localPosition; its rotation is its own.
    /// </summary>
    public class Transform : Component
    {
        Transform m_Parent;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get => m_Parent;
            set
            {
                Vector3 stays = position;
                m_Parent?.children.Remove(this);
                m_Parent = value;
                value?.children.Add(this);
                position = stays;
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.position + localPosition;
            set => localPosition = parent == null ? value : value - parent.position;
        }

        public Quaternion rotation { get => localRotation; set => localRotation = value; }
        /// <summary>
        /// The setter reads only value.y, and the getter returns only a y angle in [0, 360);
        /// Unity's eulerAngles uses all three axes.
        /// </summary>
        public Vector3 eulerAngles { get => Vector3.up * ((localRotation.yaw % 360 + 360) % 360); set => localRotation = Quaternion.Yaw(value.y); }
        public Vector3 forward => Heading(0);
        public Vector3 right => Heading(90);
        Vector3 Heading(float turn) => new Vector3(MathF.Sin((localRotation.yaw + turn) * Mathf.Deg2Rad), 0, MathF.Cos((localRotation.yaw + turn) * Mathf.Deg2Rad));
    }

    public class MonoBehaviour : Component
    {
        internal bool started;
        public void Invoke(string methodName, float time) => Engine.invokes.Add((this, methodName, Engine.time + time));
    }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public bool isKinematic;
        public float mass = 1;
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector3 position) => this.position = position;

        // Forces only change the velocity; nothing here integrates it.
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (isKinematic)
                return;
            bool overTime = mode == ForceMode.Force || mode == ForceMode.Acceleration;
            bool byMass = mode == ForceMode.Force || mode == ForceMode.Impulse;
            velocity += force * ((overTime ? Time.fixedDeltaTime : 1) / (byMass ? mass : 1));
        }

        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = position - explosionPosition;
            float distance = away.magnitude;
            if (distance > 0 && distance < explosionRadius)
                AddForce(away * (explosionForce * (1 - distance / explosionRadius) / distance));
        }
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
        /// <summary>Stand-in only: the size of the box this collider fills, centred on its object.</summary>
        public Vector3 size = Vector3.one;

        // How far point lies outside this box grown by extra, on each axis (negative inside).
        internal Vector3 Gap(Vector3 point, Vector3 extra)
        {
            Vector3 offset = point - transform.position, half = (size + extra) * 0.5f;
            return new Vector3(Math.Abs(offset.x) - half.x, Math.Abs(offset.y) - half.y, Math.Abs(offset.z) - half.z);
        }

        internal float Distance(Vector3 point)
        {
            Vector3 gap = Gap(point, Vector3.zero);
            return new Vector3(Math.Max(gap.x, 0), Math.Max(gap.y, 0), Math.Max(gap.z, 0)).magnitude;
        }
    }

    public class MeshCollider : Collider
    {
        public bool convex;
    }

    public class Collision
    {
        public Collider collider;
    }

    public class MeshRenderer : Component
    {
        public bool enabled = true;
        public Bounds bounds;
    }

    public class Animator : Component
    {
        /// <summary>Stand-in only: each parameter as last set, for the host to show.</summary>
        public readonly Dictionary<string, object> values = new Dictionary<string, object>();
        /// <summary>
        /// The value is stored at once and dampTime is ignored, unlike Unity, which moves the
        /// parameter toward the value over time.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => values[name] = value;
        public void SetBool(string name, bool value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;
    }

    public static class Physics
    {
        static readonly HashSet<(int, int)> s_Ignored = new HashSet<(int, int)>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (ignore)
                s_Ignored.Add(Pair(layer1, layer2));
            else
                s_Ignored.Remove(Pair(layer1, layer2));
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => s_Ignored.Contains(Pair(layer1, layer2));
        static (int, int) Pair(int layer1, int layer2) => (Math.Min(layer1, layer2), Math.Max(layer1, layer2));

        public static bool CheckSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            return Engine.Colliders().Any(c => (layerMask & 1 << c.gameObject.layer) != 0 && c.Distance(position) <= radius
                && !(c.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore));
        }

        internal static void Reset() => s_Ignored.Clear();
    }

    /// <summary>
    /// Stand-in only: the player loop, which the host drives a frame at a time.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Func<float, bool>> tweens = new List<Func<float, bool>>();
        internal static readonly List<(MonoBehaviour behaviour, string method, float due)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static float time;
        static List<Component> s_Loading;
        static HashSet<(Collider, Collider)> s_Contacts = new HashSet<(Collider, Collider)>();

        /// <summary>Empties the world: objects, scenes, input actions, timers and layer settings.</summary>
        public static void Reset()
        {
            objects.Clear();
            tweens.Clear();
            invokes.Clear();
            s_Contacts.Clear();
            SceneManager.scenes.Clear();
            SceneManager.pending.Clear();
            InputAction.all.Clear();
            Physics.Reset();
        }

        /// <summary>Runs one frame of dt seconds.</summary>
        public static void Frame(float dt)
        {
            // FixedUpdate runs exactly once a frame, with fixedDeltaTime equal to the frame's dt,
            // unlike Unity, which runs it zero or more times a frame on its own fixed step.
            Time.deltaTime = Time.fixedDeltaTime = dt;
            time += dt;
            var loads = SceneManager.pending.ToArray();
            SceneManager.pending.Clear();
            foreach (var (scene, mode) in loads)
                Load(scene, mode);
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                Send(behaviour, "Start");
            }
            Send("FixedUpdate");
            Contacts();
            Send("Update");
            foreach (var invoke in invokes.Where(i => i.due <= time + 0.0001f).ToArray())
            {
                invokes.Remove(invoke);
                Send(invoke.behaviour, invoke.method);
            }
            foreach (Func<float, bool> tween in tweens.ToArray())
                if (!tween(dt))
                    tweens.Remove(tween);
            Send("LateUpdate");
        }

        /// <summary>Calls apply each frame with the part of duration that has passed, up to 1.</summary>
        internal static void Tween(float duration, Action<float> apply)
        {
            float elapsed = 0;
            tweens.Add(dt =>
            {
                elapsed += dt;
                apply(elapsed >= duration ? 1 : elapsed / duration);
                return elapsed < duration;
            });
        }

        static void Load(string scene, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                objects.Clear();
            s_Loading = new List<Component>();
            SceneManager.scenes[scene]();
            List<Component> loaded = s_Loading;
            s_Loading = null;
            loaded.ForEach(Wake);
        }

        internal static void Wake(Component component)
        {
            if (s_Loading != null)
                s_Loading.Add(component);
            else if (component is MonoBehaviour)
            {
                Send(component, "Awake");
                if (component.gameObject.activeSelf)
                    Send(component, "OnEnable");
            }
        }

        internal static IEnumerable<Collider> Colliders() => objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<Collider>()).Where(c => c.enabled);
        static MonoBehaviour[] Behaviours() => objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToArray();

        static void Send(string message)
        {
            foreach (MonoBehaviour behaviour in Behaviours())
                Send(behaviour, message);
        }

        internal static void Send(Component target, string message, params object[] args)
        {
            target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, args);
        }

        static void Contacts()
        {
            Collider[] all = Colliders().ToArray();
            var touching = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < all.Length; i++)
                for (int j = i + 1; j < all.Length; j++)
                {
                    Vector3 gap = all[i].Gap(all[j].transform.position, all[j].size);
                    if (all[i].gameObject != all[j].gameObject && gap.x < 0 && gap.y < 0 && gap.z < 0
                        && !Physics.GetIgnoreLayerCollision(all[i].gameObject.layer, all[j].gameObject.layer))
                        touching.Add((all[i], all[j]));
                }
            // Only Enter and Exit messages are sent, and neither object needs a Rigidbody; Unity
            // also sends Stay messages while a pair keeps touching, and it reports contacts only
            // when at least one of the pair has a Rigidbody.
            foreach (var pair in touching.Except(s_Contacts).ToArray())
                Touch(pair, "Enter");
            foreach (var pair in s_Contacts.Except(touching).ToArray())
                Touch(pair, "Exit");
            s_Contacts = touching;
        }

        static void Touch((Collider a, Collider b) pair, string phase)
        {
            bool trigger = pair.a.isTrigger || pair.b.isTrigger;
            foreach (var (self, other) in new[] { (pair.a, pair.b), (pair.b, pair.a) })
                foreach (MonoBehaviour behaviour in self.gameObject.components.OfType<MonoBehaviour>().ToArray())
                    Send(behaviour, (trigger ? "OnTrigger" : "OnCollision") + phase, trigger ? other : new Collision { collider = other });
        }
    }
}
