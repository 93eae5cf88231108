// Stand-in for the engine's object model: Object (with the engine's null rule), GameObject,
// Component, Behaviour, MonoBehaviour and Transform. Plain, but working: the game's scripts run on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    public class Object
    {
        internal bool destroyed;
        string objectName = string.Empty;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && destroyed); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name; }

        public static Object Instantiate(Object original) { return Cloner.Clone(original); }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original); }

        public static void Destroy(Object o)
        {
            // Destruction happens at once here, so the object compares equal to null straight
            // away, and no OnDestroy is sent; Unity delays destruction to the end of the frame and
            // sends OnDestroy.
            if (IsNull(o)) return;
            if (o is GameObject) ((GameObject)o).DestroyHierarchy();
            else if (o is Component) ((Component)o).DestroyComponent();
            else o.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o is Component ? ((Component)o).gameObject : o as GameObject;
            if (go != null) go.transform.root.gameObject.keptOnLoad = true;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelf = true;
        internal bool inScene;
        internal bool keptOnLoad;
        /// <summary>
        /// Any string is taken as a tag here, unlike Unity, which throws for a tag that is not
        /// defined.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public Transform transform { get; private set; }

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            inScene = !EngineLoop.buildingPrefab;
            transform = new Transform();
            transform.gameObject = this;
            components.Add(transform);
            if (inScene) EngineLoop.objects.Add(this);
        }

        public GameObject gameObject { get { return this; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (activeSelf == value) return;
            activeSelf = value;
            // No OnEnable or OnDisable is sent when activity changes here, unlike Unity, which
            // sends them to the behaviours under the object.
            if (value && inScene && activeInHierarchy) EngineLoop.AwakeHierarchy(this);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type t)
        {
            Component c = (Component)Activator.CreateInstance(t);
            c.gameObject = this;
            components.Add(c);
            if (inScene) EngineLoop.Register(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in components) if (!c.destroyed && c is T) return c as T;
            return null;
        }

        public T[] GetComponentsInChildren<T>() where T : class
        {
            List<T> found = new List<T>();
            CollectInChildren(found);
            return found.ToArray();
        }

        void CollectInChildren<T>(List<T> found) where T : class
        {
            if (!activeInHierarchy && inScene) return;
            foreach (Component c in components) if (!c.destroyed && c is T) found.Add(c as T);
            foreach (Transform child in transform.children) child.gameObject.CollectInChildren(found);
        }

        /// <summary>
        /// A message that no component has is silently dropped here; Unity's default SendMessage
        /// logs an error when it finds no receiver.
        /// </summary>
        public void SendMessage(string methodName, object value = null)
        {
            foreach (Component c in components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.destroyed) continue;
                MethodInfo m = EngineLoop.FindMethod(mb.GetType(), methodName);
                if (m == null) continue;
                EngineLoop.Call(mb, m, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.objects.ToArray())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        internal void DestroyHierarchy()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyHierarchy();
            foreach (Component c in components) { c.destroyed = true; EngineLoop.Unregister(c); }
            if (transform.parent != null) transform.parent.children.Remove(transform);
            destroyed = true;
            EngineLoop.objects.Remove(this);
        }
    }

    public class Component : Object
    {
        internal bool awoken, started;
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
        public T GetComponent<T>() where T : class { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>() where T : class { return gameObject.GetComponentsInChildren<T>(); }
        public void SendMessage(string methodName, object value = null) { gameObject.SendMessage(methodName, value); }

        internal void DestroyComponent()
        {
            // A Transform is removed like any other component here; Unity refuses to destroy a
            // Transform and logs an error.
            destroyed = true;
            gameObject.components.Remove(this);
            EngineLoop.Unregister(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine); }

        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = EngineLoop.FindMethod(GetType(), methodName);
            return StartCoroutine((IEnumerator)m.Invoke(this, null));
        }

        public void Invoke(string methodName, float time) { EngineLoop.Invoke(this, methodName, time); }
    }

    public class Coroutine
    {
        internal IEnumerator routine;
        internal MonoBehaviour owner;
    }

    public class Transform : Component
    {
        Vector3 localPos;
        float localAngle;
        Vector3 localScl = Vector3.one;
        Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                Vector3 world = position;
                float worldAngle = WorldAngle();
                if (parentTransform != null) parentTransform.children.Remove(this);
                parentTransform = value;
                if (value != null) value.children.Add(this);
                position = world;
                // World position and angle are kept, but the local scale is left as it was, unlike
                // Unity, which also keeps the world scale when the parent changes.
                localAngle = worldAngle - (value == null ? 0 : value.WorldAngle());
            }
        }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int i) { return children[i]; }

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 position
        {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { Quaternion q = new Quaternion(); q.angle = WorldAngle(); return q; }
            set { localAngle = value.angle - (parentTransform == null ? 0 : parentTransform.WorldAngle()); }
        }

        public Vector3 lossyScale
        {
            get
            {
                Vector3 p = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                return new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z);
            }
        }

        internal float WorldAngle() { return localAngle + (parentTransform == null ? 0 : parentTransform.WorldAngle()); }

        public Vector3 TransformPoint(Vector3 p)
        {
            Quaternion q = new Quaternion(); q.angle = localAngle;
            Vector3 r = q * new Vector3(p.x * localScl.x, p.y * localScl.y, p.z * localScl.z);
            Vector3 local = localPos + r;
            return parentTransform == null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 w)
        {
            Vector3 q = (parentTransform == null ? w : parentTransform.InverseTransformPoint(w)) - localPos;
            Quaternion back = new Quaternion(); back.angle = -localAngle;
            Vector3 r = back * q;
            return new Vector3(Div(r.x, localScl.x), Div(r.y, localScl.y), Div(r.z, localScl.z));
        }

        static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

        /// <summary>Moves along the object's own axes.</summary>
        public void Translate(Vector3 v) { position = position + rotation * v; }
        public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
        /// <summary>
        /// Only euler.z is applied here; Unity also turns the object about x and y.
        /// </summary>
        public void Rotate(Vector3 euler) { localAngle += euler.z; }
    }

    /// <summary>Deep copy of a hierarchy, as Instantiate makes it.</summary>
    static class Cloner
    {
        internal static Object Clone(Object original)
        {
            GameObject source = original is Component ? ((Component)original).gameObject : (GameObject)original;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            bool wasBuilding = EngineLoop.buildingPrefab;
            EngineLoop.buildingPrefab = false;
            EngineLoop.deferAwake++;
            GameObject copy;
            try
            {
                copy = CopyObject(source, null, map, pairs);
                foreach (KeyValuePair<Component, Component> p in pairs) CopyFields(p.Key, p.Value, map);
            }
            finally { EngineLoop.buildingPrefab = wasBuilding; EngineLoop.deferAwake--; }
            if (EngineLoop.deferAwake == 0) EngineLoop.AwakePending();
            return original is Component ? map[original] : copy;
        }

        static GameObject CopyObject(GameObject src, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            GameObject go = new GameObject(parent == null ? src.name + "(Clone)" : src.name);
            go.tag = src.tag;
            go.layer = src.layer;
            go.activeSelf = src.activeSelf;
            map[src] = go;
            map[src.transform] = go.transform;
            if (parent != null) { go.transform.parent = parent; }
            go.transform.localPosition = src.transform.localPosition;
            go.transform.rotation = src.transform.rotation;
            go.transform.localScale = src.transform.localScale;
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType());
                n.gameObject = go;
                go.components.Add(n);
                map[c] = n;
                pairs.Add(new KeyValuePair<Component, Component>(c, n));
            }
            foreach (Transform child in src.transform.children) CopyObject(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), false);
                    if (!engineType && !serialized) continue;
                    if (f.Name == "awoken" || f.Name == "started" || f.Name == "destroyed") continue;
                    f.SetValue(to, Remap(f.GetValue(from), map));
                }
            }
            if (to.gameObject.inScene) EngineLoop.Register(to);
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Array a = value as Array;
            if (a != null)
            {
                Array copy = (Array)a.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            IList list = value as IList;
            if (list != null && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object e in list) copy.Add(Remap(e, map));
                return copy;
            }
            // Any other reference, such as an instance of a serializable class, is shared with the
            // original here, whereas Unity's Instantiate gives the copy its own.
            return value;
        }
    }
}
