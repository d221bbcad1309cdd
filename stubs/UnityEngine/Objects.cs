// Stand-in for the Unity engine: objects, game objects, components and transforms.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string objectName;

        public virtual string name { get => objectName; set => objectName = value; }

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Unity's Instantiate also takes a component, clones its game object and returns the
        /// matching component. Here the argument is cast to GameObject, so anything else throws
        /// InvalidCastException.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var source = (GameObject)(Object)original;
            return (T)(Object)Clone(source, source.transform.position);
        }

        /// <summary>
        /// The rotation is ignored here, unlike Unity, which applies it to the clone.
        /// </summary>
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => (T)(Object)Clone((GameObject)(Object)original, position);

        static GameObject Clone(GameObject original, Vector3 position)
        {
            Host.cloning++;
            var copy = original.Copy();
            Host.cloning--;
            copy.transform.position = position;
            Host.Activated(copy);
            return copy;
        }

        /// <summary>
        /// Destruction takes effect at once here. Unity defers Destroy until after the current
        /// frame's update loop, so in Unity the object still compares non-null for the rest of that
        /// frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go == null) return;
            if (go.activeInHierarchy) Host.Deactivated(go);
            foreach (var t in go.transform.Hierarchy())
            {
                t.gameObject.destroyed = true;
                foreach (var c in t.gameObject.components) c.destroyed = true;
            }
            // Marked first, so leaving its parent cannot wake it again.
            go.transform.SetParent(null);
        }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        internal readonly List<Component> components = new List<Component>();
        bool active = true;

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.gameObject = this;
            components.Add(transform);
            foreach (var t in types.Where(t => !typeof(Transform).IsAssignableFrom(t))) AddComponent(t);
        }

        public Transform transform { get; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            if (active == value) return;
            bool was = activeInHierarchy;
            active = value;
            if (was && !activeInHierarchy) Host.Deactivated(this);
            else if (!was && activeInHierarchy) Host.Activated(this);
        }

        public bool CompareTag(string other) => tag == other;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Host.components.Add(c);
            if (c is MonoBehaviour m)
            {
                // Unity's serializer gives every serialized list an empty value.
                foreach (var f in Host.SerializedFields(type))
                    if (f.GetValue(c) == null && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(c, Activator.CreateInstance(f.FieldType));
                if (Host.loaded && Host.cloning == 0 && activeInHierarchy) Host.Awake(m);
            }
            return c;
        }

        // A copy with its children: engine components whole, scripts' serialized fields only.
        internal GameObject Copy()
        {
            var copy = new GameObject(name, transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes) { tag = tag, active = active };
            foreach (var c in components)
            {
                var target = c is Transform ? copy.transform : copy.AddComponent(c.GetType());
                var fields = c is MonoBehaviour ? Host.SerializedFields(c.GetType()) : Host.EngineFields(c.GetType());
                foreach (var f in fields) f.SetValue(target, f.GetValue(c));
            }
            foreach (var child in transform.children.ToList())
            {
                var childCopy = child.gameObject.Copy();
                childCopy.transform.SetParent(copy.transform);
                childCopy.transform.localPosition = child.localPosition;
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting this only stores the flag here. In Unity, disabling a MonoBehaviour also calls
        /// its OnDisable and enabling it calls OnEnable.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var co = new Coroutine(this, routine);
            Host.coroutines.Add(co);
            co.Advance();
            return co;
        }

        public void StopAllCoroutines()
        {
            foreach (var co in Host.coroutines.Where(c => c.owner == this)) co.done = true;
        }
    }

    public class Transform : Component
    {
        Vector3 local;
        Vector3 scale = Vector3.one;
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get => local; set => local = value; }
        public Vector3 localScale { get => scale; set => scale = value; }
        /// <summary>
        /// Nothing in this stub reads eulerAngles, unlike Unity, where setting them rotates the
        /// transform and carries its children along.
        /// </summary>
        public Vector3 eulerAngles { get; set; }

        // Children move with their parent by translation only.
        public Vector3 position
        {
            get => parentTransform == null ? local : parentTransform.position + local;
            set => local = parentTransform == null ? value : value - parentTransform.position;
        }

        internal Vector3 lossyScale => parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale);
        internal Transform root => parentTransform == null ? this : parentTransform.root;

        public Transform parent => parentTransform;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            bool was = gameObject.activeInHierarchy;
            var world = position;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            position = world;
            if (was && !gameObject.activeInHierarchy) Host.Deactivated(gameObject);
            else if (!was && gameObject.activeInHierarchy) Host.Activated(gameObject);
        }

        public void Translate(Vector3 translation) => position += translation;

        internal IEnumerable<Transform> Hierarchy() => new[] { this }.Concat(children.ToList().SelectMany(c => c.Hierarchy()));
    }

    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition { get; set; }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly IEnumerator routine;
        internal bool done;
        object wait;
        int frame;
        float until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready => wait switch
        {
            WaitForSeconds _ => Time.time >= until,
            Coroutine c => c.done,
            WWW w => w.isDone,
            _ => Time.frameCount > frame,
        };

        internal void Advance()
        {
            try
            {
                if (!routine.MoveNext()) { done = true; return; }
            }
            catch (Exception e)
            {
                Host.Report(e);
                done = true;
                return;
            }
            wait = routine.Current;
            frame = Time.frameCount;
            if (wait is WaitForSeconds w) until = Time.time + w.seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}
