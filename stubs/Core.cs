// A plain stand-in for the Unity engine, not Unity itself: objects, components, transforms and the
// frame loop (Engine.Step), just enough for the scripts in src/ to run as they would in a game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine;

#pragma warning disable 660, 661
public class Object
{
    public string name;
    internal bool destroyed;

    public static implicit operator bool(Object o) => !(o is null) && !o.destroyed;
    public static bool operator ==(Object a, Object b) => a || b ? ReferenceEquals(a, b) : true;
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        GameObject source = original as GameObject ?? (original as Component).gameObject;
        var map = new Dictionary<object, object>();
        GameObject copy = Copy(source, null, map);
        foreach (Component c in map.Values.OfType<Component>().ToList())
            Remap(c, map);
        copy.name = source.name + "(Clone)";
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        Engine.Enable(copy);
        return (T)map[original];
    }

    static GameObject Copy(GameObject o, Transform parent, Dictionary<object, object> map)
    {
        var c = new GameObject(o.name) { layer = o.layer, active = o.active };
        map[o] = c;
        map[o.transform] = c.transform;
        c.transform.Attach(parent);
        c.transform.localPosition = o.transform.localPosition;
        c.transform.localRotation = o.transform.localRotation;
        c.transform.localScale = o.transform.localScale;
        foreach (Component k in o.components.Skip(1))
        {
            var n = (Component)k.MemberwiseClone();
            n.gameObject = c;
            if (n is Behaviour b)
                b.started = false;
            c.components.Add(n);
            map[k] = n;
        }
        foreach (Transform child in o.transform.children)
            Copy(child.gameObject, c.transform, map);
        return c;
    }

    // Points fields, arrays and lists that refer into the copied hierarchy at the copies.
    static void Remap(Component c, Dictionary<object, object> map)
    {
        object Map(object o) => o != null && map.TryGetValue(o, out object m) ? m : o;
        for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object v = f.GetValue(c);
                if (v is IList l && (v is Array || f.FieldType.IsGenericType))
                {
                    var copy = v is Array a ? (IList)a.Clone() : (IList)Activator.CreateInstance(f.FieldType, v);
                    for (int i = 0; i < copy.Count; i++)
                        copy[i] = Map(copy[i]);
                    v = copy;
                }
                f.SetValue(c, Map(v));
            }
        }
    }

    public static void Destroy(Object obj, float t = 0) => Engine.destroys.Add((obj, Engine.time + t));

    /// <summary>
    /// Destroyed objects get no OnDisable or OnDestroy here; Unity sends both.
    /// </summary>
    internal static void Kill(Object o)
    {
        if (o is GameObject g)
        {
            foreach (Transform t in g.transform.children.ToList())
                Kill(t.gameObject);
            g.components.ForEach(c => c.destroyed = true);
            g.transform.parent?.children.Remove(g.transform);
            Engine.objects.Remove(g);
        }
        o.destroyed = true;
    }

    public static T FindObjectOfType<T>() where T : Object => Engine.Live<T>().FirstOrDefault();
}

public sealed class GameObject : Object
{
    internal List<Component> components = new();
    internal bool active = true, prefab;
    public int layer;

    public GameObject(string name)
    {
        this.name = name;
        components.Add(new Transform { gameObject = this });
        Engine.objects.Add(this);
    }

    public Transform transform => (Transform)components[0];
    public bool activeSelf => active;
    internal bool inScene => !destroyed && !transform.root.gameObject.prefab;
    internal bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Deactivating sends no OnDisable here, unlike Unity.
    /// </summary>
    public void SetActive(bool value)
    {
        bool was = active;
        active = value;
        if (value && !was)
            Engine.Enable(this);
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    // Self first, then the children depth first, active ones only.
    public T GetComponentInChildren<T>() => !active ? default : components.OfType<T>()
        .Concat(transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).Where(c => c != null)).FirstOrDefault();

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type componentType)
    {
        foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
        {
            if (!components.Any(r.type.IsInstanceOfType))
                AddComponent(r.type);
        }
        var c = (Component)Activator.CreateInstance(componentType);
        c.gameObject = this;
        components.Add(c);
        // Only OnEnable is sent on adding; this stub never sends Awake, while Unity calls Awake
        // before OnEnable.
        if (c is Behaviour b && inScene && activeInHierarchy)
            Engine.Send(b, "OnEnable");
        return c;
    }

    public static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.inScene && o.activeInHierarchy && o.name == name);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
}

public class Behaviour : Component
{
    public bool enabled = true;
    internal bool started;
}

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine) => Engine.Resume(new Coroutine { routine = routine, owner = this });
    public static void print(object message) => Console.WriteLine(message);
}

public class Coroutine
{
    internal IEnumerator routine;
    internal MonoBehaviour owner;
    internal double wake;
    internal int frame;
}

public class WaitForSeconds
{
    internal float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public class RequireComponent : Attribute
{
    internal Type type;
    public RequireComponent(Type requiredComponent) => type = requiredComponent;
}

public class Transform : Component
{
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = Vector3.one;
    internal List<Transform> children = new();
    Transform parentTransform;

    public Transform parent => parentTransform;
    public Transform root => parentTransform ? parentTransform.root : this;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    /// <summary>
    /// Matches a direct child's name only; Unity's Find also takes a slash-separated path to deeper
    /// children.
    /// </summary>
    public Transform Find(string n) => children.FirstOrDefault(c => c.gameObject.name == n);
    public Vector3 up => rotation * Vector3.up;
    public Vector3 right => rotation * Vector3.right;
    public void Translate(Vector3 translation) => position += rotation * translation;

    public Vector3 position
    {
        get => parentTransform ? parentTransform.ToWorld(localPosition) : localPosition;
        set => localPosition = parentTransform ? parentTransform.ToLocal(value) : value;
    }

    public Quaternion rotation
    {
        get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
        set => localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
    }

    // Keeps the world position and rotation, as Unity does.
    public void SetParent(Transform p)
    {
        Vector3 w = position;
        Quaternion r = rotation;
        Attach(p);
        position = w;
        rotation = r;
    }

    internal void Attach(Transform p)
    {
        parentTransform?.children.Remove(this);
        parentTransform = p;
        p?.children.Add(this);
    }

    Vector3 ToWorld(Vector3 p)
    {
        Vector3 q = localPosition + localRotation * Vector3.Scale(localScale, p);
        return parentTransform ? parentTransform.ToWorld(q) : q;
    }

    Vector3 ToLocal(Vector3 w)
    {
        Vector3 q = Quaternion.Inverse(localRotation) * ((parentTransform ? parentTransform.ToLocal(w) : w) - localPosition);
        return new Vector3(q.x / localScale.x, q.y / localScale.y, q.z / localScale.z);
    }
}

public static class Time
{
    public static float deltaTime, timeScale = 1, fixedDeltaTime = 0.02f;
}

// The host's side of the engine: prefabs outside the scene, and one frame a Step.
public static class Engine
{
    internal static List<GameObject> objects = new();
    internal static List<Coroutine> coroutines = new();
    internal static List<(Object target, double at)> destroys = new();
    internal static double time;
    static double fixedTime;
    static int frame;
    static readonly Loop loop = new();

    public static GameObject Prefab(string name) => new GameObject(name) { prefab = true };

    public static void Step(float seconds) => InLoop(() =>
    {
        var posted = loop.Take();
        frame++;
        Time.deltaTime = seconds * Time.timeScale;
        time += Time.deltaTime;
        foreach (Behaviour b in Live<Behaviour>().Where(b => !b.started))
        {
            b.started = true;
            Send(b, "Start");
        }
        // There is no cap on fixed steps per frame here; Unity limits them by
        // Time.maximumDeltaTime.
        for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime - 1e-6; fixedTime -= Time.fixedDeltaTime)
        {
            foreach (Behaviour b in Live<Behaviour>().Where(b => b.started))
                Send(b, "FixedUpdate");
            Physics2D.Step(Time.fixedDeltaTime);
        }
        foreach (Behaviour b in Live<Behaviour>().Where(b => b.started))
            Send(b, "Update");
        foreach (Coroutine c in coroutines.ToList().Where(c => c.frame < frame && time >= c.wake - 1e-6))
            Resume(c);
        foreach ((SendOrPostCallback callback, object state) in posted)
            callback(state);
        foreach (var d in destroys.ToList().Where(d => d.at <= time + 1e-6))
        {
            destroys.Remove(d);
            Object.Kill(d.target);
        }
        Input.EndFrame();
    });

    internal static List<T> Live<T>() => objects.Where(o => o.inScene && o.activeInHierarchy).SelectMany(o => o.components).OfType<T>()
        .Where(c => !(c is Behaviour b) || b.enabled).ToList();

    internal static Coroutine Resume(Coroutine c)
    {
        coroutines.Remove(c);
        // A coroutine stops here only when its owner is destroyed; in Unity, deactivating the
        // owner's GameObject stops it too.
        if (c.owner && c.routine.MoveNext())
        {
            c.frame = frame;
            // Any yielded value other than WaitForSeconds waits one frame, so a yielded Coroutine
            // is not waited for, while Unity resumes only once that coroutine ends.
            c.wake = c.routine.Current is WaitForSeconds w ? time + w.seconds : 0;
            coroutines.Add(c);
        }
        return c;
    }

    internal static void Enable(GameObject g)
    {
        if (!g.inScene || !g.activeInHierarchy)
            return;
        foreach (Behaviour b in g.components.OfType<Behaviour>().Where(b => b.enabled).ToList())
            Send(b, "OnEnable");
        foreach (Transform t in g.transform.children.ToList())
            Enable(t.gameObject);
    }

    // Sends a message by name to the script's own method; one that returns IEnumerator runs as a coroutine.
    internal static void Send(Behaviour b, string message, params object[] args)
    {
        if (!b)
            return;
        MethodInfo m = b.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (m == null)
            return;
        InLoop(() =>
        {
            // An exception thrown by a script leaves Step here; Unity logs it and goes on with the
            // other scripts.
            if (m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null) is IEnumerator routine)
                ((MonoBehaviour)b).StartCoroutine(routine);
        });
    }

    // Script code runs with the loop's SynchronizationContext, whatever context the host's thread had.
    static void InLoop(Action run)
    {
        SynchronizationContext outer = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(loop);
        try
        {
            run();
        }
        finally
        {
            SynchronizationContext.SetSynchronizationContext(outer);
        }
    }

    // Async continuations posted here run on the frame loop's thread, in the frame after they were posted.
    class Loop : SynchronizationContext
    {
        List<(SendOrPostCallback, object)> queue = new();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (this)
                queue.Add((d, state));
        }

        internal List<(SendOrPostCallback, object)> Take()
        {
            lock (this)
            {
                var q = queue;
                queue = new();
                return q;
            }
        }
    }
}
