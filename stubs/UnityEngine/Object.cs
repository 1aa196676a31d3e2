// Stand-in for the Unity engine's object model (UnityEngine.Object, GameObject, Component,
// Behaviour, MonoBehaviour): only the members the scripts and the example call, with the rules
// the scripts rely on (see ../shared/DESIGN.md section 2).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name = "";
        internal bool destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && destroyed;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return name;
        }

        // Takes effect at the end of the frame.
        public static void Destroy(Object obj)
        {
            if (!ReferenceEquals(obj, null))
            {
                Engine.pendingDestroys.Add(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            // Any object of a tree marks that tree's root as kept, where Unity only honours root
            // objects and components on them.
            go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            foreach (GameObject root in Engine.roots.ToArray())
            {
                foreach (T found in root.GetComponentsInChildren<T>(false))
                {
                    return found;
                }
            }
            return null;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return Instantiate(original, null, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Instantiate(original, parent, false, Vector3.zero, Quaternion.identity);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, null, true, position, rotation);
        }

        static T Instantiate<T>(T original, Transform parent, bool placed, Vector3 position, Quaternion rotation) where T : Object
        {
            GameObject source = original as GameObject ?? (original as Component).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = source.CloneTree(map);
            clone.transform.AttachTo(parent);
            if (placed)
            {
                clone.transform.position = position;
                clone.transform.localRotation = rotation;
            }
            foreach (Object copy in map.Values)
            {
                copy.Remap(map);
            }
            Engine.WakeTree(clone);
            return (T)map[original];
        }

        internal Object CloneShallow()
        {
            // A memberwise copy carries every field, private and non-serialized ones included, and
            // shares lists and arrays with the source, whereas Unity's Instantiate copies only
            // serialized fields and gives the clone its own collections.
            Object copy = (Object)MemberwiseClone();
            return copy;
        }

        // Points the copied fields that refer into the copied tree at the copies.
        internal virtual void Remap(Dictionary<Object, Object> map)
        {
            for (Type type = GetType(); type != typeof(Object) && type != null; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Object).IsAssignableFrom(field.FieldType))
                    {
                        Object value = field.GetValue(this) as Object;
                        if (!ReferenceEquals(value, null) && map.TryGetValue(value, out Object copy))
                        {
                            field.SetValue(this, copy);
                        }
                    }
                }
            }
        }
    }

    public class HideInInspector : Attribute
    {
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool keepOnLoad;
        public Transform transform;

        public GameObject(string name)
        {
            this.name = name;
            // Every object gets a RectTransform here, where a new Unity GameObject gets a plain
            // Transform.
            transform = new RectTransform();
            transform.gameObject = this;
            components.Add(transform);
            Engine.roots.Add(this);
        }

        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            active = value;
            if (!was && activeInHierarchy)
            {
                Engine.WakeTree(this);
            }
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
            {
                if (c is T t && !c.destroyed)
                {
                    return t;
                }
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Activator.CreateInstance(typeof(T), true);
            c.gameObject = this;
            c.name = name;
            components.Add(c);
            if (c is MonoBehaviour mb)
            {
                Engine.behaviours.Add(mb);
                if (!Engine.building && activeInHierarchy)
                {
                    Engine.Wake(mb);
                }
            }
            return c;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (destroyed || (!includeInactive && !active))
            {
                return;
            }
            foreach (Component c in components)
            {
                if (c is T t)
                {
                    found.Add(t);
                }
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.Collect(found, includeInactive);
            }
        }

        internal GameObject CloneTree(Dictionary<Object, Object> map)
        {
            // Every copy keeps its source's name, where Unity's Instantiate appends "(Clone)" to
            // the top copy's name.
            GameObject copy = new GameObject(name);
            copy.active = active;
            map[this] = copy;
            Transform t = copy.transform;
            t.localPosition = transform.localPosition;
            t.localEulerAngles = transform.localEulerAngles;
            t.localScale = transform.localScale;
            ((RectTransform)t).sizeDelta = ((RectTransform)transform).sizeDelta;
            map[transform] = t;
            foreach (Component c in components)
            {
                if (c is Transform || c.destroyed)
                {
                    continue;
                }
                Component cc = (Component)c.CloneShallow();
                cc.gameObject = copy;
                cc.OnCloned();
                copy.components.Add(cc);
                map[c] = cc;
                if (cc is MonoBehaviour mb)
                {
                    mb.awoken = false;
                    mb.started = false;
                    Engine.behaviours.Add(mb);
                }
            }
            foreach (Transform child in transform.children)
            {
                GameObject childCopy = child.gameObject.CloneTree(map);
                Engine.roots.Remove(childCopy);
                childCopy.transform.parentTransform = t;
                t.children.Add(childCopy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform
        {
            get { return gameObject.transform; }
        }

        internal virtual void OnCloned()
        {
        }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentInChildren<T>(includeInactive);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            // The routine starts even on an inactive object, where Unity refuses and logs an
            // error.
            Coroutine co = new Coroutine(this, routine);
            co.Step();
            if (!co.done)
            {
                Engine.coroutines.Add(co);
            }
            return co;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        public void Invoke(string methodName, float time)
        {
            Engine.invokes.Add(new KeyValuePair<double, Action>(Engine.now + time, () =>
            {
                if (this != null)
                {
                    Engine.Call(this, methodName);
                }
            }));
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool done;
        object waitFor;
        long yieldFrame;
        double resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        internal bool Ready()
        {
            if (waitFor is WaitForSeconds)
            {
                return Engine.now >= resumeAt - 1e-6;
            }
            if (waitFor is WWW www)
            {
                return www.isDone;
            }
            // Any other yielded value, a nested Coroutine or IEnumerator included, resumes on the
            // next frame, where Unity would wait for the nested routine to finish.
            return Engine.frameCount > yieldFrame;
        }

        internal void Step()
        {
            try
            {
                if (!routine.MoveNext())
                {
                    done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                done = true;
                return;
            }
            waitFor = routine.Current;
            yieldFrame = Engine.frameCount;
            if (waitFor is WaitForSeconds wait)
            {
                resumeAt = Engine.now + wait.seconds;
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}
