// Stand-in for the Unity engine: the scene graph (Object, GameObject, Component, MonoBehaviour), with only the members
// that the game's scripts call, plus what a host needs to build a scene and prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        // A destroyed Object equals null, as Unity's == has it.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed, bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        // Copies the whole hierarchy with every component's fields into the scene, at that world pose and with no parent.
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            // Only a GameObject can be passed: a component throws on this cast, while Unity clones
            // the component's object and returns the matching component. The copy below takes
            // every field, private and unserialized ones included, while Unity keeps only
            // serialized state.
            var clone = Copy((GameObject)(Object)original, map);
            // Field values that point into the copied hierarchy point into the copy.
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)))
                for (var type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (type != typeof(MonoBehaviour))
                        {
                            var value = field.GetValue(pair.Key);
                            field.SetValue(pair.Value, value is Object o && map.TryGetValue(o, out var copy) ? copy : value);
                        }
            clone.name += "(Clone)";
            clone.transform.localPosition = position;
            clone.transform.localRotation = rotation;
            return (T)map[original];
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { active = source.active };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localRotation = source.transform.localRotation;
            copy.transform.localScale = source.transform.localScale;
            foreach (var component in source.components.Where(c => !(c is Transform)))
                map[component] = copy.Attach(component.GetType());
            foreach (var child in source.transform.children)
                Copy(child.gameObject, map).transform.Attach(copy.transform);
            return copy;
        }

        // The object and its children leave the scene at the end of the frame.
        public static void Destroy(Object obj) => Engine.doomed.Add((GameObject)obj);

        /// <summary>
        /// Like Destroy, this throws on a component, while Unity removes just that component.
        /// </summary>
        public static void DestroyObject(Object obj) => Destroy(obj);

        public static T[] FindObjectsOfType<T>() where T : Component =>
            Engine.objects.Where(o => o.live).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        // A prefab lies outside the scene: it gets no messages and Find does not see it; its children go with it.
        public bool isPrefab;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.objects.Add(this);
            transform = (Transform)Attach(components.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (var type in components.Where(t => !typeof(Transform).IsAssignableFrom(t)))
                Attach(type);
        }

        public Transform transform { get; }
        public GameObject gameObject => this;
        public bool activeSelf => active;
        internal bool live => !destroyed && active && (transform.parent == null ? !isPrefab : transform.parent.gameObject.live);

        /// <summary>
        /// Only the flag changes: OnEnable waits for the next Step and OnDisable is never sent,
        /// while Unity sends them at once.
        /// </summary>
        public void SetActive(bool value) => active = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        /// <summary>
        /// No Awake or OnEnable runs here; Unity runs both before AddComponent returns.
        /// </summary>
        public T AddComponent<T>() where T : Component => (T)Attach(typeof(T));

        internal Component Attach(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        /// <summary>
        /// Matches the whole name only; Unity's Find also takes a path with slashes.
        /// </summary>
        public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name && o.live);

        internal void Message(string method, object argument = null)
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
                if (behaviour.live)
                    behaviour.Send(method, argument);
        }

        internal void Remove()
        {
            transform.Attach(null);
            foreach (var child in transform.children.ToList())
                child.gameObject.Remove();
            destroyed = true;
            components.ForEach(c => c.destroyed = true);
            Engine.objects.Remove(this);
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
        /// A plain field, so setting it sends no OnEnable or OnDisable at once, as Unity's property
        /// does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started, onEnableSent;
        readonly List<(IEnumerator routine, float time, int frame)> routines = new List<(IEnumerator, float, int)>();
        readonly List<(string method, float time, float rate)> invokes = new List<(string, float, float)>();

        internal bool live => enabled && gameObject.live;

        // Messages are the script's own methods, private ones included, found by name.
        internal void Send(string method, object argument = null)
        {
            var found = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            try
            {
                found?.Invoke(this, found.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        /// <summary>
        /// Tick runs only for live behaviours, so a coroutine of a deactivated object waits and
        /// resumes on reactivation; Unity stops it.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((routine, Time.time + ((routine.Current as WaitForSeconds)?.seconds ?? 0), Time.frameCount + 1));
        }

        public void StartCoroutine(string methodName) =>
            StartCoroutine((IEnumerator)GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null));

        public void InvokeRepeating(string methodName, float time, float repeatRate) => invokes.Add((methodName, Time.time + time, repeatRate));

        public void CancelInvoke() => invokes.Clear();

        // Resumes the coroutines that are due, then calls the invokes that are due.
        internal void Tick()
        {
            foreach (var due in routines.Where(r => r.time <= Time.time && r.frame <= Time.frameCount).ToList())
            {
                routines.Remove(due);
                StartCoroutine(due.routine);
            }
            foreach (var due in invokes.Where(i => i.time <= Time.time).ToList())
                if (invokes.Remove(due))
                {
                    invokes.Add((due.method, due.time + due.rate, due.rate));
                    Send(due.method);
                }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public class SerializeField : Attribute
    {
    }

    public class RequireComponent : Attribute
    {
        public RequireComponent(Type type)
        {
        }
    }
}
