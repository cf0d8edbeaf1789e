// Stand-in for Unity's core (UnityEngine), written for this project: Unity can't be had here.
// Objects, components and their messages, Instantiate and Destroy, coroutines, Invoke, and the frame
// loop that Unity's player would run (Engine.Run).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            var map = new Dictionary<Object, Object>();
            Copy(Root(original), parent, map, true);
            return Finish(original, map);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object {
            var map = new Dictionary<Object, Object>();
            Copy(Root(original), null, map, true).transform.SetPositionAndRotation(position, rotation);
            return Finish(original, map);
        }

        /// <summary>
        /// Takes effect at once here, and no OnDestroy is sent; Unity waits until the end of the
        /// frame and then calls OnDestroy on behaviours that had awoken.
        /// </summary>
        public static void Destroy(Object obj) {
            if (obj is GameObject gameObject) {
                gameObject.Kill();
            }
            else if (obj is Component component) {
                component.destroyed = true;
                component.Sync();
                component.gameObject.components.Remove(component);
            }
        }

        // No scene is ever reloaded here, so there is nothing to keep an object from.
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Engine.Objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();

        static GameObject Root(Object obj) => obj as GameObject ?? ((Component)obj).gameObject;

        // The copy's root waits inactive, so its serialized fields are set before Awake, as Unity does.
        static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map, bool isRoot) {
            var copy = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            copy.activeSelf = !isRoot && source.activeSelf;
            copy.transform.SetParent(parent, false);
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component component in source.components.Where(c => c is not Transform))
                map[component] = copy.Add((Component)Activator.CreateInstance(component.GetType()));
            foreach (Transform child in source.transform.children)
                Copy(child.gameObject, copy.transform, map, false);
            return copy;
        }

        static T Finish<T>(T original, Dictionary<Object, Object> map) where T : Object {
            foreach (var (from, to) in map.Where(p => p.Key is Component && p.Key is not Transform)) {
                foreach (FieldInfo field in Serialized(from.GetType())) {
                    object value = field.GetValue(from);
                    // Values that are not Objects are set as they are, so a list or array field is
                    // shared between original and copy; Unity gives each clone its own copy of
                    // serialized lists.
                    field.SetValue(to, value is Object obj && map.TryGetValue(obj, out Object inCopy) ? inCopy : value);
                }
            }
            GameObject root = Root(original);
            ((GameObject)map[root]).SetActive(root.activeSelf);
            return (T)map[original];
        }

        // Fields that Unity serializes: public or [SerializeField], not [NonSerialized], not delegates.
        static IEnumerable<FieldInfo> Serialized(Type type) {
            for (; type != typeof(Component); type = type.BaseType) {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField))) && !field.IsDefined(typeof(NonSerializedAttribute)) && !typeof(Delegate).IsAssignableFrom(field.FieldType))
                        yield return field;
                }
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        public int layer;
        public string tag = "Untagged";
        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name) {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.Objects.Add(this);
        }

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value) {
            activeSelf = value;
            transform.SyncTree();
        }

        internal Component Add(Component component) {
            component.gameObject = this;
            components.Add(component);
            component.Sync();
            return component;
        }

        internal void Kill() {
            if (destroyed)
                return;
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.Kill();
            destroyed = true;
            foreach (Component component in components) {
                component.destroyed = true;
                component.Sync();
            }
            transform.parent?.children.Remove(transform);
            Engine.Objects.Remove(this);
        }
    }

    public class Component : Object
    {
        internal bool live, awoken, started;
        readonly Dictionary<string, Action> _messages = new();

        public GameObject gameObject { get; internal set; }
        /// <summary>
        /// A destroyed component still reaches its gameObject and transform here; Unity throws a
        /// MissingReferenceException when a destroyed object is used.
        /// </summary>
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();

        // Awake once when first active in the hierarchy, then OnEnable; OnDisable when it leaves.
        internal void Sync() {
            bool want = !destroyed && gameObject.activeInHierarchy;
            if (want == live)
                return;
            if (!want) {
                live = false;
                (this as MonoBehaviour)?.StopAllCoroutines();
                Send("OnDisable");
                return;
            }
            if (!awoken) {
                awoken = true;
                Send("Awake");
                if (destroyed || !gameObject.activeInHierarchy)
                    return;
            }
            live = true;
            Send("OnEnable");
        }

        // Calls the parameterless method of that name, private or public, as Unity sends its messages.
        internal void Send(string message) {
            if (!_messages.TryGetValue(message, out Action call)) {
                MethodInfo method = GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                _messages[message] = call = method == null ? null : (Action)method.CreateDelegate(typeof(Action), this);
            }
            call?.Invoke();
        }

        // Per-frame work of the engine's own components (navigation, animation).
        internal virtual void Tick() { }
    }

    public class MonoBehaviour : Component
    {
        public Coroutine StartCoroutine(IEnumerator routine) {
            var coroutine = new Coroutine { owner = this, routine = routine };
            if (coroutine.Step())
                Engine.Coroutines.Add(coroutine);
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine) => routine.stopped = true;

        public void StopAllCoroutines() {
            foreach (Coroutine coroutine in Engine.Coroutines.Where(c => ReferenceEquals(c.owner, this)))
                coroutine.stopped = true;
        }

        public void Invoke(string methodName, float time) => Engine.Invokes.Add((this, methodName, Time.time + time));

        public void CancelInvoke() => Engine.Invokes.RemoveAll(i => ReferenceEquals(i.owner, this));
    }

    public class Coroutine
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal bool stopped;

        // False once the routine has ended or was stopped.
        internal bool Step() => !stopped && (routine.Current is YieldInstruction wait && wait.keepWaiting || routine.MoveNext());
    }

    public abstract class YieldInstruction
    {
        internal abstract bool keepWaiting { get; }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly float _end;
        public WaitForSeconds(float seconds) => _end = Time.time + seconds;
        internal override bool keepWaiting => Time.time < _end;
    }

    public sealed class WaitUntil : YieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        internal override bool keepWaiting => !_predicate();
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new();
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1, 1, 1);
        public Transform parent { get; private set; }

        // World values through the parent chain; scale is left out of positions.
        public Vector3 position {
            get => parent is null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent is null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value.x, value.y, value.z);
        }

        public Vector3 forward => rotation * Vector3.forward;

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) {
            this.position = position;
            this.rotation = rotation;
        }

        public void SetParent(Transform parent) => SetParent(parent, true);

        public void SetParent(Transform parent, bool worldPositionStays) {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            this.parent?.children.Remove(this);
            this.parent = parent;
            parent?.children.Add(this);
            if (worldPositionStays)
                SetPositionAndRotation(worldPosition, worldRotation);
            SyncTree();
        }

        internal void SyncTree() {
            foreach (Component component in gameObject.components.ToArray())
                component.Sync();
            foreach (Transform child in children.ToArray())
                child.SyncTree();
        }
    }

    public static class Time
    {
        public static float timeScale = 1;
        public static float deltaTime { get; internal set; }
        internal static float time;
    }

    /// <summary>
    /// Does the engine's part: runs frames of 1/60 s of unscaled time and clears the scene.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> Objects = new();
        internal static readonly List<Coroutine> Coroutines = new();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> Invokes = new();
        internal static readonly List<DG.Tweening.Tween> Tweens = new();

        public static void Run(float seconds) {
            for (int i = 0; i < MathF.Round(seconds * 60); i++)
                Frame();
        }

        // Destroys every object, so each OnDisable runs, and drops what was pending.
        public static void Clear() {
            foreach (GameObject gameObject in Objects.ToArray())
                gameObject.Kill();
            Coroutines.Clear();
            Invokes.Clear();
            Tweens.Clear();
        }

        static void Frame() {
            Time.deltaTime = Time.timeScale / 60f;
            Time.time += Time.deltaTime;
            Coroutine[] running = Coroutines.ToArray();
            Component[] components = Objects.SelectMany(g => g.components).ToArray();
            foreach (Component component in components.Where(c => c.live && !c.started)) {
                component.started = true;
                component.Send("Start");
            }
            foreach (Component component in components.Where(c => c.live && c.started))
                component.Send("Update");
            foreach (Coroutine coroutine in running.Where(c => !c.Step()))
                coroutine.stopped = true;
            Coroutines.RemoveAll(c => c.stopped);
            foreach (var call in Invokes.Where(i => i.at <= Time.time).ToArray()) {
                if (Invokes.Remove(call) && call.owner != null)
                    call.owner.Send(call.method);
            }
            foreach (DG.Tweening.Tween tween in Tweens.ToArray())
                tween.Step(Time.deltaTime);
            Tweens.RemoveAll(t => t.killed);
            foreach (Component component in components.Where(c => c.live))
                component.Tick();
            foreach (Component component in components.Where(c => c.live && c.started))
                component.Send("LateUpdate");
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }
}
