// Stand-in for the Unity player loop: what the engine does between the scripts' calls. The example
// drives it (scene builders, frames, touches, pause); the scripts never name it.
// A frame: input, Starts, Updates, coroutines, Invokes due, then destroys and a pending scene load.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FrameTime = 1f / 30f;

        // Builds the scene of the given index; set by the example.
        public static Action<int> SceneBuilder;

        internal static List<GameObject> roots = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<KeyValuePair<double, Action>> invokes = new List<KeyValuePair<double, Action>>();
        internal static List<Object> pendingDestroys = new List<Object>();
        internal static List<Action> nextFrame = new List<Action>();
        internal static List<System.Threading.Tasks.Task> requests = new List<System.Threading.Tasks.Task>();
        internal static bool building;
        internal static int pendingScene = -1;
        internal static double now;
        internal static long frameCount;

        public static IEnumerable<GameObject> Roots
        {
            get { return roots.ToArray(); }
        }

        // Empties the world: no objects, time at zero, no touch, prefs read again from their file.
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray())
            {
                Kill(root);
            }
            roots.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroys.Clear();
            nextFrame.Clear();
            pendingScene = -1;
            now = 0;
            frameCount = 0;
            Input.touches = new Touch[0];
            PlayerPrefs.loadedFrom = null;
            MoPubAndroid.consented = false;
            MoPubManager.OnSdkInitializedEvent = null;
            MoPubManager.OnAdLoadedEvent = null;
            MoPubManager.OnAdFailedEvent = null;
            MoPubManager.OnInterstitialLoadedEvent = null;
            MoPubManager.OnInterstitialFailedEvent = null;
        }

        public static void LoadScene(int index)
        {
            // Unlike SceneManager.LoadScene, which finishes on the next frame, this destroys
            // pending objects, clears the roots not kept and builds the new scene before it
            // returns.
            pendingScene = index;
            EndOfFrame();
        }

        public static void Frame()
        {
            // While a request is in flight, a frame takes its real time, as on a device.
            requests.RemoveAll(t => t.IsCompleted);
            if (requests.Count > 0)
            {
                System.Threading.Tasks.Task.WaitAny(requests.ToArray(), (int)(FrameTime * 1000));
            }
            frameCount++;
            // Game time advances by a fixed 1/30 s each frame, whatever real time the frame took,
            // where Unity measures the real time between frames.
            now += FrameTime;
            Action[] due = nextFrame.ToArray();
            nextFrame.Clear();
            foreach (Action action in due)
            {
                action();
            }
            // Only Start and Update are driven each frame here; Unity's loop also sends
            // FixedUpdate, LateUpdate, OnEnable and OnDisable, which this loop never calls.
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.awoken && !mb.started && Live(mb))
                {
                    mb.started = true;
                    Call(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started && Live(mb))
                {
                    Call(mb, "Update");
                }
            }
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.owner == null || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                }
                else if (co.Ready())
                {
                    co.Step();
                }
            }
            coroutines.RemoveAll(co => co.done);
            foreach (KeyValuePair<double, Action> invoke in invokes.ToArray())
            {
                if (invoke.Key <= now + 1e-6)
                {
                    invokes.Remove(invoke);
                    invoke.Value();
                }
            }
            EndOfFrame();
        }

        // Runs an action at the start of the next frame (the SDK stand-ins answer this way).
        internal static void Later(Action action)
        {
            nextFrame.Add(action);
        }

        // Sends a message to every live behaviour that has a method of that name.
        public static void Send(string method, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.awoken && Live(mb))
                {
                    Call(mb, method, args);
                }
            }
        }

        static void EndOfFrame()
        {
            Destroys();
            if (pendingScene >= 0)
            {
                int index = pendingScene;
                pendingScene = -1;
                foreach (GameObject root in roots.ToArray())
                {
                    if (!root.keepOnLoad)
                    {
                        Kill(root);
                    }
                }
                int first = behaviours.Count;
                building = true;
                try
                {
                    SceneBuilder(index);
                }
                finally
                {
                    building = false;
                }
                foreach (MonoBehaviour mb in behaviours.GetRange(first, behaviours.Count - first))
                {
                    if (!mb.awoken && !mb.destroyed && mb.gameObject.activeInHierarchy)
                    {
                        Wake(mb);
                    }
                }
                Destroys();
            }
        }

        static void Destroys()
        {
            while (pendingDestroys.Count > 0)
            {
                Object[] list = pendingDestroys.ToArray();
                pendingDestroys.Clear();
                foreach (Object obj in list)
                {
                    if (obj.destroyed)
                    {
                        continue;
                    }
                    // Unlike Unity, no OnDestroy message is sent before an object or component is
                    // marked destroyed.
                    if (obj is GameObject go)
                    {
                        Kill(go);
                    }
                    else if (obj is Component c)
                    {
                        c.gameObject.components.Remove(c);
                        c.destroyed = true;
                        if (c is MonoBehaviour mb)
                        {
                            behaviours.Remove(mb);
                        }
                    }
                    else
                    {
                        obj.destroyed = true;
                    }
                }
            }
        }

        static void Kill(GameObject go)
        {
            if (go.transform.parentTransform != null)
            {
                go.transform.parentTransform.children.Remove(go.transform);
            }
            else
            {
                roots.Remove(go);
            }
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (Component c in go.components)
            {
                c.destroyed = true;
                if (c is MonoBehaviour mb)
                {
                    behaviours.Remove(mb);
                }
            }
            foreach (Transform child in go.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }

        static bool Live(MonoBehaviour mb)
        {
            return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
        }

        // Wakes every behaviour of the tree that is active in the hierarchy and not yet awake.
        internal static void WakeTree(GameObject go)
        {
            if (building)
            {
                return;
            }
            foreach (MonoBehaviour mb in go.GetComponentsInChildren<MonoBehaviour>(false))
            {
                if (!mb.awoken)
                {
                    Wake(mb);
                }
            }
        }

        internal static void Wake(MonoBehaviour mb)
        {
            mb.awoken = true;
            Call(mb, "Awake");
        }

        // Calls a method found by name, private or public, if the behaviour's class has one.
        internal static void Call(object target, string method, params object[] args)
        {
            MethodInfo m = Find(target.GetType(), method, args.Length);
            if (m == null)
            {
                return;
            }
            try
            {
                m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }

        // Each class is searched once for each method name (Update is asked every frame).
        static readonly Dictionary<string, MethodInfo> found = new Dictionary<string, MethodInfo>();

        static MethodInfo Find(Type target, string method, int argCount)
        {
            string key = target.FullName + "." + method + "/" + argCount;
            if (!found.TryGetValue(key, out MethodInfo result))
            {
                for (Type type = target; type != null && result == null; type = type.BaseType)
                {
                    foreach (MethodInfo m in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name == method && m.GetParameters().Length == argCount)
                        {
                            result = m;
                            break;
                        }
                    }
                }
                found[key] = result;
            }
            return result;
        }
    }
}
