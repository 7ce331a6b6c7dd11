// A plain stand-in for the Unity engine, not Unity itself: input, screen, saved settings, quitting,
// cameras and 2D physics, as the scripts in src/ use them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine;

public static class Input
{
    static readonly Dictionary<string, float> axes = new();
    static readonly Dictionary<string, bool> buttons = new();
    static readonly HashSet<string> pressed = new();
    public static Vector3 mousePosition;

    /// <summary>
    /// Returns the set value at once; Unity's input axes move toward a key's value by their gravity
    /// and sensitivity.
    /// </summary>
    public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);
    public static bool GetButton(string buttonName) => buttons.GetValueOrDefault(buttonName);
    public static bool GetButtonDown(string buttonName) => pressed.Contains(buttonName);

    // Host: what the player does before the next frame.
    public static void SetAxis(string axisName, float value) => axes[axisName] = value;

    public static void SetButton(string buttonName, bool down)
    {
        if (down && !GetButton(buttonName))
            pressed.Add(buttonName);
        buttons[buttonName] = down;
    }

    internal static void EndFrame() => pressed.Clear();
}

public static class Screen
{
    public static int width = 1920, height = 1080;
    public static bool fullScreen = true;
}

// Saved to a file in the working directory and read back from it at first use.
public static class PlayerPrefs
{
    const string path = "PlayerPrefs.txt";
    static Dictionary<string, object> prefs;

    static Dictionary<string, object> Prefs => prefs ??= !File.Exists(path) ? new Dictionary<string, object>() : File.ReadAllLines(path)
        .Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1] == "f" ? (object)float.Parse(p[2], CultureInfo.InvariantCulture) : int.Parse(p[2]));

    public static bool HasKey(string key) => Prefs.ContainsKey(key);
    public static void SetInt(string key, int value) => Prefs[key] = value;
    public static int GetInt(string key, int defaultValue = 0) => Prefs.GetValueOrDefault(key) is int i ? i : defaultValue;
    public static void SetFloat(string key, float value) => Prefs[key] = value;
    public static float GetFloat(string key) => Prefs.GetValueOrDefault(key) is float f ? f : 0;
    public static void DeleteAll() => prefs = new Dictionary<string, object>();

    /// <summary>
    /// Prefs reach the file only through Save; Unity also writes them when the application quits.
    /// </summary>
    public static void Save() => File.WriteAllLines(path, Prefs.Select(p => string.Join('\t', p.Key, p.Value is float ? "f" : "i", Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
}

public static class Application
{
    /// <summary>
    /// Only sends OnApplicationQuit, and frames go on; Unity's player shuts down after it.
    /// </summary>
    public static void Quit() => Engine.Live<Behaviour>().ForEach(b => Engine.Send(b, "OnApplicationQuit"));
}

public enum CameraClearFlags
{
    Skybox = 1,
    SolidColor = 2,
    Nothing = 4
}

public class Camera : Behaviour
{
    public Rect rect = new Rect(0, 0, 1, 1);
    public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
    /// <summary>
    /// Gives the first live camera of any tag; Unity's main is the first enabled one tagged
    /// MainCamera.
    /// </summary>
    public static Camera main => Object.FindObjectOfType<Camera>();
}

public static class Physics
{
    public static Vector3 gravity = new Vector3(0, -9.81f, 0);
}

public enum ForceMode2D
{
    Force,
    Impulse
}

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    public bool simulated = true;
    public float mass = 1, gravityScale = 1;
    internal Vector2 force;

    public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
    {
        if (mode == ForceMode2D.Impulse)
            velocity += force / mass;
        else
            this.force += force;
    }

    /// <summary>
    /// The position is ignored, so no torque is added, unlike Unity.
    /// </summary>
    public void AddForceAtPosition(Vector2 force, Vector2 position) => AddForce(force);
}

public class Collider2D : Behaviour
{
    public bool isTrigger;
}

public class BoxCollider2D : Collider2D
{
    public Vector2 size = new Vector2(1, 1);

    internal bool Touches(BoxCollider2D o, float grow) => MathF.Abs(transform.position.x - o.transform.position.x) < (size.x + o.size.x) / 2 + grow
        && MathF.Abs(transform.position.y - o.transform.position.y) < (size.y + o.size.y) / 2 + grow;

    internal bool simulated => GetComponent<Rigidbody2D>()?.simulated == true;
}

public class Collision2D
{
    public GameObject gameObject;
}

public struct RaycastHit2D
{
    public Transform transform;
    public Vector2 point;
    public Collider2D collider;

    public static implicit operator bool(RaycastHit2D hit) => hit.collider;
}

public static class Physics2D
{
    public static Vector2 gravity = new Vector2(0, -9.81f);
    static HashSet<(BoxCollider2D, BoxCollider2D)> contacts = new();

    internal static void Step(float step)
    {
        List<BoxCollider2D> boxes = Engine.Live<BoxCollider2D>();
        foreach (Rigidbody2D body in Engine.Live<Rigidbody2D>().Where(b => b.simulated))
        {
            body.velocity += (gravity * body.gravityScale + body.force / body.mass) * step;
            body.force = new Vector2();
            float bottom = body.transform.position.y;
            body.transform.position += (Vector3)(body.velocity * step);
            BoxCollider2D box = body.GetComponent<BoxCollider2D>();
            // Only a body falling onto a solid box that has no body is stopped; Unity also blocks
            // sideways and upward motion and stops bodies against each other.
            if (!box || body.velocity.y >= 0)
                continue;
            bottom -= box.size.y / 2;
            // A body moving down onto a solid box with no body of its own is set on top of it.
            foreach (BoxCollider2D ground in boxes.Where(g => !g.isTrigger && !g.GetComponent<Rigidbody2D>() && box.Touches(g, 0)))
            {
                float top = ground.transform.position.y + ground.size.y / 2;
                if (bottom >= top - 1e-3f)
                {
                    body.transform.position += new Vector3(0, top + box.size.y / 2 - body.transform.position.y, 0);
                    body.velocity.y = 0;
                }
            }
        }

        var touching = new HashSet<(BoxCollider2D, BoxCollider2D)>();
        for (int i = 0; i < boxes.Count; i++)
        {
            for (int j = i + 1; j < boxes.Count; j++)
            {
                if ((boxes[i].simulated || boxes[j].simulated) && boxes[i].Touches(boxes[j], 1e-3f))
                    touching.Add((boxes[i], boxes[j]));
            }
        }
        foreach ((BoxCollider2D a, BoxCollider2D b) in touching.Where(p => !contacts.Contains(p)))
            Touch(a, b, a.isTrigger || b.isTrigger ? "OnTriggerEnter2D" : "OnCollisionEnter2D");
        // No OnTriggerExit2D is ever sent; Unity sends it when a trigger contact ends.
        foreach ((BoxCollider2D a, BoxCollider2D b) in contacts.Where(p => !touching.Contains(p) && !p.Item1.isTrigger && !p.Item2.isTrigger))
            Touch(a, b, "OnCollisionExit2D");
        contacts = touching;
    }

    // Both objects get the message, each about the other one.
    static void Touch(BoxCollider2D a, BoxCollider2D b, string message)
    {
        foreach ((BoxCollider2D self, BoxCollider2D other) in new[] { (a, b), (b, a) })
        {
            foreach (Behaviour s in self.gameObject.components.OfType<Behaviour>().ToList())
                Engine.Send(s, message, message == "OnTriggerEnter2D" ? other : new Collision2D { gameObject = other.gameObject });
        }
    }

    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) => CircleCast(origin, 0, direction, distance, layerMask);

    // The nearest box on a layer in the mask, grown by the radius; hit at the origin when it starts inside.
    public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance, int layerMask)
    {
        var hit = new RaycastHit2D();
        float best = float.MaxValue;
        Vector2 d = direction / Vector2.Distance(direction, new Vector2());
        foreach (BoxCollider2D box in Engine.Live<BoxCollider2D>().Where(b => (layerMask & 1 << b.gameObject.layer) != 0))
        {
            Vector2 centre = box.transform.position;
            float near = 0, far = distance;
            // The grown box keeps square corners, so near a corner it can hit where Unity's round
            // circle would pass by.
            if (Slab(origin.x - centre.x, d.x, box.size.x / 2 + radius, ref near, ref far) && Slab(origin.y - centre.y, d.y, box.size.y / 2 + radius, ref near, ref far)
                && near <= far && near < best)
            {
                best = near;
                hit = new RaycastHit2D { collider = box, transform = box.transform, point = origin + d * near };
            }
        }
        return hit;
    }

    static bool Slab(float offset, float d, float half, ref float near, ref float far)
    {
        if (d == 0)
            return MathF.Abs(offset) <= half;
        float t1 = (-half - offset) / d, t2 = (half - offset) / d;
        near = MathF.Max(near, MathF.Min(t1, t2));
        far = MathF.Min(far, MathF.Max(t1, t2));
        return true;
    }

    public static Collider2D OverlapCircle(Vector2 point, float radius) => Engine.Live<BoxCollider2D>().FirstOrDefault(b =>
    {
        float dx = MathF.Max(MathF.Abs(point.x - b.transform.position.x) - b.size.x / 2, 0);
        float dy = MathF.Max(MathF.Abs(point.y - b.transform.position.y) - b.size.y / 2, 0);
        return dx * dx + dy * dy <= radius * radius;
    });
}
