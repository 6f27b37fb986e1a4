// Stand-in for the Unity engine: the frame loop that a host steps, time, mouse input, the camera, the console and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> doomed = new List<GameObject>();
        static GameObject mouseTarget;
        static bool mouseHeld;

        // An empty scene, for a host that builds a new one.
        public static void Reset()
        {
            objects.Clear();
            doomed.Clear();
            Physics.touching.Clear();
            mouseTarget = null;
            mouseHeld = false;
            Time.time = 0;
            Time.frameCount = 0;
            Input.buttons.Clear();
            AudioListener.pause = false;
        }

        // One frame of dt seconds; it never sleeps, the host paces it. A behaviour created or activated gets OnEnable,
        // then Start, at the head of the next frame.
        public static void Step(float dt)
        {
            Time.deltaTime = dt;
            Time.time += dt;
            Time.frameCount++;
            var all = objects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
            all.Where(b => !b.live).ToList().ForEach(b => b.onEnableSent = false);
            var live = all.Where(b => b.live).ToList();
            foreach (var behaviour in live.Where(b => !b.onEnableSent))
            {
                behaviour.onEnableSent = true;
                behaviour.Send("OnEnable");
            }
            foreach (var behaviour in live.Where(b => !b.started && b.live))
            {
                behaviour.started = true;
                behaviour.Send("Start");
            }
            Physics.Step(dt);
            Mouse();
            live.Where(b => b.live).ToList().ForEach(b => b.Send("Update"));
            live.Where(b => b.live).ToList().ForEach(b => b.Tick());
            doomed.ForEach(o => o.Remove());
            doomed.Clear();
        }

        // The button going down over a collider sends OnMouseDown to that object, then OnMouseDrag each frame it is held.
        static void Mouse()
        {
            bool held = Input.GetButton("Fire1");
            if (held && !mouseHeld)
            {
                mouseTarget = Physics.Pick(Camera.main.ScreenPointToRay(Input.mousePosition))?.gameObject;
                mouseTarget?.Message("OnMouseDown");
            }
            else if (held && mouseTarget != null)
                mouseTarget.Message("OnMouseDrag");
            mouseHeld = held;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        internal static float time;
        internal static int frameCount;
    }

    public static class Input
    {
        // Set by the host.
        public static Vector3 mousePosition;
        public static readonly HashSet<string> buttons = new HashSet<string>();

        public static bool GetButton(string buttonName) => buttons.Contains(buttonName);
    }

    // Orthographic, one screen unit per world unit: a screen point's x and y are the world's, z the distance in front.
    public class Camera : Component
    {
        public static Camera main => GameObject.Find("Main Camera")?.GetComponent<Camera>();

        public Vector3 WorldToScreenPoint(Vector3 position) => new Vector3(position.x, position.y, position.z - transform.position.z);

        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x, position.y, position.z + transform.position.z);

        public Ray ScreenPointToRay(Vector3 position) => new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, 0)), Vector3.forward);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    // Kept in a plain text file, a key and a value a line, so that they last from one run to the next.
    public static class PlayerPrefs
    {
        // The file's path: beside the program unless the host or a test points it elsewhere.
        public static string path = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.txt");

        static Dictionary<string, string> Load() => File.Exists(path)
            ? File.ReadAllLines(path).Select(l => l.Split('\t')).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        static string Get(string key) => Load().TryGetValue(key, out var value) ? value : "0";

        static void Set(string key, string value)
        {
            var all = Load();
            all[key] = value;
            File.WriteAllLines(path, all.Select(p => p.Key + "\t" + p.Value));
        }

        public static int GetInt(string key) => int.Parse(Get(key), CultureInfo.InvariantCulture);

        public static float GetFloat(string key) => float.Parse(Get(key), CultureInfo.InvariantCulture);

        public static void SetInt(string key, int value) => Set(key, value.ToString(CultureInfo.InvariantCulture));

        public static void SetFloat(string key, float value) => Set(key, value.ToString("R", CultureInfo.InvariantCulture));
    }
}
