// Part of a stand-in for the Unity engine: objects, game objects, components and transforms.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        private string _name = "";
        internal bool destroyed;

        public Object() { }

        public virtual string name { get { return _name; } set { _name = value; } }

        /// <summary>True when o is non-null and not destroyed.</summary>
        public static implicit operator bool(Object o) { return (object)o != null && !o.destroyed; }

        /// <summary>As in Unity, a destroyed object compares equal to null.</summary>
        public static bool operator ==(Object a, Object b) { return a ? (object)a == (object)b : !b; }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return ReferenceEquals(this, o); }
        public override int GetHashCode() { return base.GetHashCode(); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        internal Object CloneMembers() { Object c = (Object)MemberwiseClone(); c.destroyed = false; c.OnCloned(); return c; }

        /// <summary>Fixes up a memberwise copy so it shares no mutable state with its original.</summary>
        internal virtual void OnCloned() { }

        public static Object Instantiate(Object original)
        {
            if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            Component comp = original as Component;
            GameObject go = comp != null ? comp.gameObject : original as GameObject;
            if (go == null)
            {
                Object copy = original.CloneMembers();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var created = new List<Component>();
            GameObject clone = go.CloneTree(created);
            clone.name = go.name + "(Clone)";
            // Only Awake is sent to the copies here; Unity also sends OnEnable to each enabled
            // behaviour it creates.
            foreach (Component c in created) Player.Invoke(c, "Awake");
            return comp != null ? clone.components[go.components.IndexOf(comp)] : clone;
        }

        /// <summary>
        /// Destruction happens at once here and no OnDestroy is sent, while Unity delays it until
        /// after the current Update loop and calls OnDestroy on the object's behaviours.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if ((object)obj == null || obj.destroyed) return;
            GameObject go = obj as GameObject;
            Component comp = obj as Component;
            if (go != null)
            {
                go.transform.parent = null;
                go.DestroyTree();
            }
            else if (comp != null)
            {
                // Unity logs an error when asked to destroy a Transform; this stub returns without
                // a word.
                if (comp is Transform) return; // a Transform can't be removed from its object
                if (comp.gameObject != null) comp.gameObject.components.Remove(comp);
                comp.MarkDestroyed();
            }
            else obj.destroyed = true;
        }

        /// <summary>No-op: the stand-in has no scenes to load.</summary>
        public static void DontDestroyOnLoad(Object target) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private Transform _transform;

        public GameObject(string name) : this(name, true) { }

        private GameObject(string name, bool withTransform)
        {
            this.name = name;
            Player.objects.Add(this);
            if (withTransform) Attach(new Transform());
        }

        public Transform transform { get { return _transform; } }

        /// <summary>
        /// Matches the whole name only, unlike Unity, which also treats a name containing '/' as a
        /// path through the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            foreach (GameObject go in Player.objects)
                if (!go.destroyed && go.name == name) return go;
            return null;
        }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Activator.CreateInstance(typeof(T), true);
            Attach(c);
            Player.Invoke(c, "Awake");
            return c;
        }

        internal void Attach(Component c)
        {
            c.owner = this;
            components.Add(c);
            if (_transform == null && c is Transform) _transform = (Transform)c;
            if (c is MonoBehaviour) Player.behaviours.Add((MonoBehaviour)c);
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (c is T && !c.destroyed) return (T)(object)c;
            return default(T);
        }

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            if (found != null) return found;
            foreach (Transform child in _transform.children)
            {
                found = child.gameObject.GetComponentInChildren<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        /// <summary>The stand-in has no inactive objects, so includeInactive changes nothing.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            Collect(list);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list)
        {
            foreach (Component c in components)
                if (c is T && !c.destroyed) list.Add((T)(object)c);
            foreach (Transform child in _transform.children) child.gameObject.Collect(list);
        }

        public void SendMessage(string methodName) { Send(methodName, null, false); }

        public void SendMessage(string methodName, object value) { Send(methodName, value, true); }

        /// <summary>
        /// Components without a matching method are passed over silently, whereas Unity's
        /// SendMessage by default logs an error when no component receives the message.
        /// </summary>
        private void Send(string methodName, object value, bool hasValue)
        {
            foreach (Component c in components.ToArray())
            {
                if (c.destroyed) continue;
                Type t = c.GetType();
                var m = hasValue
                    ? Player.FindMethod(t, methodName, 1) ?? Player.FindMethod(t, methodName, 0)
                    : Player.FindMethod(t, methodName, 0) ?? Player.FindMethod(t, methodName, 1);
                if (m != null) Player.Call(c, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            }
        }

        internal GameObject CloneTree(List<Component> created)
        {
            var copy = new GameObject(name, false);
            foreach (Component c in components)
            {
                var cc = (Component)c.CloneMembers();
                copy.Attach(cc);
                created.Add(cc);
            }
            foreach (Transform child in _transform.children.ToArray())
                child.gameObject.CloneTree(created).transform.parent = copy.transform;
            return copy;
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            destroyed = true;
            Player.objects.Remove(this);
            foreach (Transform child in _transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in components) c.MarkDestroyed();
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner != null ? owner.transform : null; } }

        public override string name
        {
            get { return owner != null ? owner.name : base.name; }
            set { if (owner != null) owner.name = value; else base.name = value; }
        }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public T GetComponentInChildren<T>() { return owner.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return owner.GetComponentsInChildren<T>(includeInactive); }

        internal void MarkDestroyed()
        {
            destroyed = true;
            if (this is MonoBehaviour) Player.behaviours.Remove((MonoBehaviour)this);
        }
    }

    public class Transform : Component
    {
        private Transform _parent;
        internal List<Transform> children = new List<Transform>();

        internal Transform() { }

        public Transform parent
        {
            get { return _parent; }
            set
            {
                if (_parent != null) _parent.children.Remove(this);
                _parent = value;
                if (value != null) value.children.Add(this);
            }
        }

        public Vector3 position { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        /// <summary>Rotation is not modelled: always world up.</summary>
        public Vector3 up { get { return Vector3.up; } }

        internal override void OnCloned() { children = new List<Transform>(); _parent = null; }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }
}
