// Stand-in for the Unity engine: one scene of plain objects, with only the members that the
// project's scripts and the example call. No gravity, joints or collisions: a force changes a
// non-kinematic body's velocity, and nothing moves a body by its velocity.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class SerializeFieldAttribute : Attribute { }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
        public Vector3 normalized => magnitude > 1e-5f ? this / magnitude : new Vector3(0, 0, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);

        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    // A turn; System.Numerics does the maths, in Unity's order (about Z, then X, then Y)
    public struct Quaternion
    {
        private System.Numerics.Quaternion q;

        public static Quaternion identity => new Quaternion { q = System.Numerics.Quaternion.Identity };

        public static Quaternion Euler(float x, float y, float z)
        {
            float rad = MathF.PI / 180;
            return new Quaternion { q = System.Numerics.Quaternion.CreateFromYawPitchRoll(y * rad, x * rad, z * rad) };
        }

        // a * b turns by b, then by a
        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { q = a.q * b.q };

        public static Vector3 operator *(Quaternion r, Vector3 v)
        {
            var t = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(v.x, v.y, v.z), r.q);
            return new Vector3(t.X, t.Y, t.Z);
        }

        public Vector3 eulerAngles
        {
            get
            {
                // Forward gives the pitch and yaw, right and up give the roll
                Vector3 f = this * new Vector3(0, 0, 1), r = this * new Vector3(1, 0, 0), u = this * new Vector3(0, 1, 0);
                return new Vector3(Degrees(MathF.Asin(Math.Clamp(-f.y, -1, 1))), Degrees(MathF.Atan2(f.x, f.z)), Degrees(MathF.Atan2(r.y, u.y)));
            }
        }

        internal static float Degrees(float radians) => (radians * 180 / MathF.PI + 360) % 360;
    }

    /// <summary>
    /// Empty here; Unity's Ray carries an origin and a direction.
    /// </summary>
    public struct Ray { }

    public struct RaycastHit
    {
        public Vector3 point;
        public Collider collider;
    }

    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        // A destroyed object counts as null, as in the engine
        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(a ? a : null, b ? b : null);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        // Clones a GameObject with copies of its components
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var copy = new GameObject(original.name + "(Clone)");
            copy.tag = original.tag;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            copy.transform.localScale = original.transform.localScale;
            foreach (var component in original.components)
            {
                // The copy is shallow: a copied component's fields still refer to whatever the
                // original's did, while Unity repoints references into the copied object and its
                // children at the copies.
                var clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            return copy;
        }

        public static GameObject Instantiate(GameObject original)
        {
            return Instantiate(original, original.transform.position, original.transform.rotation);
        }

        // A GameObject leaves the scene, a component leaves its GameObject; both are destroyed
        public static void Destroy(Object obj)
        {
            // Removal happens at once here; Unity carries out a Destroy after the current Update
            // loop, so the object stays usable until then.
            if (obj is GameObject gameObject)
            {
                Scene.objects.Remove(gameObject);
                gameObject.components.ForEach(each => each.destroyed = true);
            }
            else if (obj is Component component)
            {
                component.gameObject.components.Remove(component);
            }
            obj?.destroyed = true;
        }
    }

    // The one scene: every GameObject joins it when made
    public static class Scene
    {
        public static List<GameObject> objects = new List<GameObject>();

        // Starts the scene afresh, with no keys held
        public static void Clear()
        {
            objects.Clear();
            Input.held.Clear();
            Input.before.Clear();
        }
    }

    public class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            Scene.objects.Add(this);
        }

        /// <summary>
        /// Matches any object in the scene by exact name; Unity's Find skips inactive objects and
        /// reads a name with a slash as a path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name) => Scene.objects.Find(o => o.name == name);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            foreach (var component in components)
            {
                if (component is T found)
                {
                    return found;
                }
            }
            return null;
        }
    }

    public class Component : Object
    {
        private GameObject owner;

        // Read from a destroyed component, it throws, as in the engine
        public GameObject gameObject { get => destroyed ? throw new NullReferenceException("The object has been destroyed") : owner; internal set => owner = value; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        /// <summary>
        /// There is no parent here, so position is in world space and localScale is the whole size;
        /// Unity transforms can nest, making both relative to a parent.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Vector3 right => rotation * new Vector3(1, 0, 0);
        public Vector3 forward => rotation * new Vector3(0, 0, 1);

        // Turns the forward axis towards the point, with no roll
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = (worldPosition - position).normalized;
            rotation = Quaternion.Euler(Quaternion.Degrees(MathF.Asin(-d.y)), Quaternion.Degrees(MathF.Atan2(d.x, d.z)), 0);
        }

        // Turns about the object's own axes
        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            rotation = rotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }
    }

    public class Behaviour : Component { }
    public class MonoBehaviour : Behaviour { }
    public class Camera : Behaviour { }
    public class Collider : Component { }
    public class BoxCollider : Collider { }

    public class FixedJoint : Component
    {
        public Rigidbody connectedBody;
    }

    [Flags]
    public enum RigidbodyConstraints
    {
        FreezeRotationX = 16,
        FreezeRotationZ = 64
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public RigidbodyConstraints constraints;
        public Vector3 linearVelocity;

        // Mass 1, over one frame
        public void AddForce(Vector3 force)
        {
            if (!isKinematic)
            {
                // The velocity changes as soon as the force is added here, whereas Unity applies a
                // force during its next physics step.
                linearVelocity = linearVelocity + force * Time.deltaTime;
            }
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed here; Unity measures the time each frame takes.
        /// </summary>
        public static float deltaTime => 0.02f;
    }

    public static class Debug
    {
        /// <summary>
        /// Both print a plain line to standard output here; Unity writes to its own console and
        /// log, marking warnings as such.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine(message);
    }

    public static class Physics
    {
        // The nearest box that the ray enters within maxDistance; a box stands axis-aligned at its
        // transform's position, as large as its scale
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            Vector3 d = direction.normalized;
            foreach (var gameObject in Scene.objects)
            {
                var box = gameObject.GetComponent<BoxCollider>();
                if (box == null)
                {
                    continue;
                }
                // The box ignores the object's rotation here, whereas a Unity BoxCollider turns
                // with its transform.
                Vector3 centre = gameObject.transform.position, half = gameObject.transform.localScale / 2;
                float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
                void Slab(float o, float dir, float c, float h)
                {
                    float t1 = (c - h - o) / dir, t2 = (c + h - o) / dir;
                    enter = Math.Max(enter, Math.Min(t1, t2));
                    exit = Math.Min(exit, Math.Max(t1, t2));
                }
                Slab(origin.x, d.x, centre.x, half.x);
                Slab(origin.y, d.y, centre.y, half.y);
                Slab(origin.z, d.z, centre.z, half.z);
                if (enter > 0 && enter <= exit && enter <= maxDistance)
                {
                    maxDistance = enter;
                    hitInfo = new RaycastHit { point = origin + d * enter, collider = box };
                }
            }
            return hitInfo.collider != null;
        }
    }

    public static class Input
    {
        internal static HashSet<string> held = new HashSet<string>(), before = new HashSet<string>();

        public static bool GetKey(string name) => held.Contains(name);
        public static bool GetKeyDown(string name) => held.Contains(name) && !before.Contains(name);
        public static bool GetKeyUp(string name) => !held.Contains(name) && before.Contains(name);

        // Runs one frame with these keys held (one letter a key): Update on every MonoBehaviour in the scene
        public static void RunFrame(string keys)
        {
            before = held;
            held = new HashSet<string>();
            foreach (char key in keys)
            {
                held.Add(key.ToString());
            }
            foreach (var gameObject in Scene.objects.ToArray())
            {
                foreach (var component in gameObject.components.ToArray())
                {
                    if (component is MonoBehaviour)
                    {
                        component.GetType().GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
                    }
                }
            }
        }
    }
}
