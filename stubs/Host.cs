// Stand-in for the Unity engine (not the engine): the host's side, which the engine itself does and
// scripts never call: the frame loop, pressed keys and axes, prefabs, scene loads and destroys.
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only (no such class in the engine): what the host program or a test drives.
    /// </summary>
    public static class Host
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<(System.Type, string), MethodInfo[]> methods = new Dictionary<(System.Type, string), MethodInfo[]>();
        static readonly HashSet<KeyCode> pressedNext = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static string activeScene = "SampleScene";
        static string pendingScene;

        /// <summary>True once Application.Quit() was called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Every clip an AudioSource played, in order.</summary>
        public static readonly List<AudioClip> PlayedClips = new List<AudioClip>();

        /// <summary>Presses a key for the next frame only (GetKeyDown is true in that frame).</summary>
        public static void Press(KeyCode key) => pressedNext.Add(key);

        /// <summary>Sets an input axis; it holds until changed.</summary>
        public static void SetAxis(string axis, float value) => axes[axis] = value;

        /// <summary>A prefab asset: in no scene, gets no messages until instantiated.</summary>
        public static GameObject Prefab(string name) => new GameObject(name, true);

        /// <summary>Clears the scene, time, input and records, as a fresh start of the named scene.</summary>
        public static void Reset(string sceneName = "SampleScene")
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    DestroyNow(go);
                }
            }
            objects.Clear();
            destroys.Clear();
            pressedNext.Clear();
            keysDown.Clear();
            axes.Clear();
            PlayedClips.Clear();
            QuitRequested = false;
            pendingScene = null;
            activeScene = sceneName;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>Runs frames of the given length until the given time has passed.</summary>
        public static void Run(float seconds, float frame = 0.02f)
        {
            for (float t = 0f; t < seconds - 0.0001f; t += frame)
            {
                Step(frame);
            }
        }

        /// <summary>One frame of the given length in seconds (scaled by Time.timeScale).</summary>
        public static void Step(float seconds)
        {
            // Unlike a Unity frame, a frame here sends no FixedUpdate, collision or trigger
            // messages and runs no physics, so bodies move only when other code moves them.
            Time.frameCount++;
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            keysDown.Clear();
            keysDown.UnionWith(pressedNext);
            pressedNext.Clear();

            List<MonoBehaviour> scripts = new List<MonoBehaviour>();
            foreach (GameObject go in LiveObjects())
            {
                foreach (Component c in go.components)
                {
                    if (c is MonoBehaviour m)
                    {
                        scripts.Add(m);
                    }
                }
            }

            foreach (MonoBehaviour m in scripts)
            {
                if (Running(m) && !m.started)
                {
                    m.started = true;
                    Call(m, "Start", null);
                }
            }
            Broadcast(scripts, "Update", null);
            foreach (MonoBehaviour m in scripts)
            {
                if (!m.destroyed && m.go.Live)
                {
                    m.TickCoroutines();
                }
            }
            foreach (GameObject go in LiveObjects())
            {
                foreach (Component c in go.components.ToArray())
                {
                    if (c is AI.NavMeshAgent agent && agent.enabled && !agent.destroyed)
                    {
                        agent.Tick(Time.deltaTime);
                    }
                    // This frame's IK pass starts from the animated pose, not the goals set last frame.
                    else if (c is Animator animator)
                    {
                        animator.ClearIKGoals();
                    }
                }
            }
            foreach (MonoBehaviour m in scripts)
            {
                Animator animator = m.go.GetComponent<Animator>();
                if (Running(m) && m.started && animator != null && animator.enabled)
                {
                    // Sent to any started script on an object with an enabled Animator; Unity
                    // sends OnAnimatorIK only for controller layers with IK Pass turned on.
                    Call(m, "OnAnimatorIK", 0);
                }
            }
            Broadcast(scripts, "LateUpdate", null);
            EndOfFrame();
            keysDown.Clear();
        }

        static bool Running(MonoBehaviour m) => !m.destroyed && m.enabled && m.go.Live;

        static void Broadcast(List<MonoBehaviour> scripts, string message, object arg)
        {
            foreach (MonoBehaviour m in scripts)
            {
                if (Running(m) && m.started)
                {
                    Call(m, message, arg);
                }
            }
        }

        static void EndOfFrame()
        {
            foreach (KeyValuePair<Object, float> d in destroys.ToArray())
            {
                if (d.Value <= Time.time)
                {
                    destroys.Remove(d);
                    DestroyNow(d.Key);
                }
            }
            if (pendingScene != null)
            {
                foreach (GameObject go in objects.ToArray())
                {
                    if (go.transform.parent == null && go.InScene)
                    {
                        DestroyNow(go);
                    }
                }
                destroys.Clear();
                // Unlike a Unity scene load, nothing of the named scene is built: only the name
                // changes, and the old root objects in the scene are gone.
                activeScene = pendingScene;
                pendingScene = null;
            }
        }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.Live)
                {
                    yield return go;
                }
            }
        }

        internal static void LoadScene(string name) => pendingScene = name;

        internal static void ScheduleDestroy(Object obj, float time)
        {
            destroys.Add(new KeyValuePair<Object, float>(obj, time));
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToArray())
                {
                    DestroyNow(child.gameObject);
                }
                bool live = go.Live;
                foreach (Component c in go.components.ToArray())
                {
                    RemoveComponent(c, live);
                }
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                RemoveComponent(c, c.go.Live);
                c.go.components.Remove(c);
            }
        }

        static void RemoveComponent(Component c, bool live)
        {
            if (live && c is Behaviour b && b.enabled && b.awoken)
            {
                Call(b, "OnDisable", null);
            }
            if (c is MonoBehaviour m)
            {
                m.StopAllCoroutines();
            }
            // No OnDestroy is sent here; Unity calls it on destroyed scripts that had woken.
            c.destroyed = true;
        }

        // Sends Awake and OnEnable when an object becomes live, OnDisable when it stops being live.
        internal static void Refresh(GameObject go, bool wasLive)
        {
            bool live = go.Live;
            if (live != wasLive)
            {
                SetLive(go, live);
            }
        }

        static void SetLive(GameObject go, bool live)
        {
            if (!go.activeSelf)
            {
                return;
            }
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed)
                {
                    continue;
                }
                if (live)
                {
                    Wake(b);
                }
                else
                {
                    if (b.enabled && b.awoken)
                    {
                        Call(b, "OnDisable", null);
                    }
                    (b as MonoBehaviour)?.StopAllCoroutines();
                }
            }
            foreach (Transform child in go.transform.children.ToArray())
            {
                SetLive(child.gameObject, live);
            }
        }

        internal static void Wake(Behaviour b)
        {
            if (!b.awoken)
            {
                b.awoken = true;
                Call(b, "Awake", null);
            }
            if (b.enabled && !b.destroyed)
            {
                Call(b, "OnEnable", null);
            }
        }

        // Finds an engine message by name, public or private, as the engine does.
        internal static void Call(Component target, string name, object arg)
        {
            System.Type type = target.GetType();
            if (!methods.TryGetValue((type, name), out MethodInfo[] found))
            {
                List<MethodInfo> list = new List<MethodInfo>();
                for (System.Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (MethodInfo mi in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (mi.Name == name && mi.GetParameters().Length <= 1 && !mi.IsAbstract)
                        {
                            list.Add(mi);
                        }
                    }
                    if (list.Count > 0)
                    {
                        break;
                    }
                }
                found = list.ToArray();
                methods[(type, name)] = found;
            }
            foreach (MethodInfo mi in found)
            {
                int count = mi.GetParameters().Length;
                if (count == 0 || arg != null)
                {
                    try
                    {
                        mi.Invoke(target, count == 0 ? null : new[] { arg });
                    }
                    catch (TargetInvocationException e)
                    {
                        // The script's exception propagates out of Step, so later scripts and
                        // stages of this frame do not run; Unity logs the exception and goes on
                        // with the rest of the frame.
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                    return;
                }
            }
        }

        internal static T Clone<T>(T original, Vector3? position, Quaternion? rotation, Transform parent) where T : Object
        {
            GameObject source = original is Component comp ? comp.gameObject : original as GameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            if (parent != null)
            {
                root.transform.SetParent(parent, false);
            }
            if (position.HasValue)
            {
                root.transform.SetPositionAndRotation(position.Value, rotation.Value);
            }
            foreach (Object o in map.Values)
            {
                if (o is MonoBehaviour m)
                {
                    Serializer.Remap(m, map);
                }
            }
            root.activeFlag = source.activeSelf;
            Refresh(root, false);
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name);
            copy.activeFlag = false;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            foreach (Component c in source.components)
            {
                Component cc = c.CloneFor(copy);
                if (!(c is Transform))
                {
                    copy.components.Add(cc);
                }
                map[c] = cc;
            }
            foreach (Transform child in source.transform.children)
            {
                GameObject childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
                childCopy.activeFlag = child.gameObject.activeSelf;
            }
            return copy;
        }
    }

    // Fills and remaps serialized fields of scripts as the engine's serializer does.
    internal static class Serializer
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static IEnumerable<FieldInfo> SerializedFields(System.Type type)
        {
            for (System.Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (!f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                    {
                        yield return f;
                    }
                }
            }
        }

        static bool IsSerializableClass(System.Type t) => t.IsClass && !t.IsAbstract && (t.Attributes & System.Reflection.TypeAttributes.Serializable) != 0
            && !typeof(Object).IsAssignableFrom(t) && !typeof(System.Delegate).IsAssignableFrom(t)
            && t.GetConstructor(System.Type.EmptyTypes) != null && t != typeof(string);

        // Null strings become "", arrays and lists empty, UnityEvents and [Serializable] classes new.
        internal static void Fill(object target, int depth)
        {
            if (depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                System.Type ft = f.FieldType;
                object value = f.GetValue(target);
                if (value == null)
                {
                    if (ft == typeof(string))
                    {
                        value = "";
                    }
                    else if (ft.IsArray)
                    {
                        value = System.Array.CreateInstance(ft.GetElementType(), 0);
                    }
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) || IsSerializableClass(ft))
                    {
                        value = System.Activator.CreateInstance(ft);
                    }
                    f.SetValue(target, value);
                }
                if (value != null && IsSerializableClass(ft) && !(value is Events.UnityEvent))
                {
                    Fill(value, depth + 1);
                }
            }
        }

        // Points references into the cloned hierarchy at their copies.
        internal static void Remap(object target, Dictionary<Object, Object> map)
        {
            for (System.Type t = target.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    object value = f.GetValue(target);
                    // Only fields holding one Object or an Object array are remapped. References
                    // inside lists or nested serializable classes keep pointing at the original,
                    // unlike in Unity's Instantiate.
                    if (value is Object o && map.TryGetValue(o, out Object copy))
                    {
                        f.SetValue(target, copy);
                    }
                    else if (value is Object[] array)
                    {
                        Object[] remapped = (Object[])array.Clone();
                        for (int i = 0; i < remapped.Length; i++)
                        {
                            if (remapped[i] is Object e && map.TryGetValue(e, out Object c))
                            {
                                remapped[i] = c;
                            }
                        }
                        f.SetValue(target, remapped);
                    }
                }
            }
        }
    }
}
