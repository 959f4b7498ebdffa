// Stand-in for the Unity player executable: starts the game, runs its frame loop and turns typed commands into input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

public static class Program {
    /// <summary>
    /// Each frame advances game time by this fixed 1/30 s, however long the frame really took;
    /// Unity's player measures deltaTime from real elapsed time.
    /// </summary>
    public const float Step = 1f / 30f;

    public static int Main(string[] args) {
        string platform = "LinuxPlayer", scene = null;
        bool realTime = true;
        List<string> game = new List<string>();
        for (int i = 0; i < args.Length; i++) {
            if (args[i] == "--platform" && i + 1 < args.Length) platform = args[++i];
            else if (args[i] == "--scene" && i + 1 < args.Length) scene = args[++i];
            else if (args[i] == "--data" && i + 1 < args.Length) Engine.persistentDataPath = args[++i];
            else if (args[i] == "--fast") realTime = false;
            else game.Add(args[i]);
        }
        // Without --data, persistent data goes to a "Game" folder under local application data,
        // whereas Unity builds the path from the company and product names.
        if (!args.Contains("--data"))
            Engine.persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Game");
        Engine.log = Console.Out;
        Start(platform, game.ToArray(), scene);

        BlockingCollection<string> input = new BlockingCollection<string>();
        new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) input.Add(line);
            input.CompleteAdding();
        }) { IsBackground = true }.Start();

        Stopwatch clock = Stopwatch.StartNew();
        double next = 0;
        while (!Engine.quitRequested) {
            if (!Commands.Waiting && input.TryTake(out string command)) {
                Console.WriteLine("> " + command);
                if (!Commands.Run(command)) break;
                continue;
            }
            if (!Commands.Waiting && input.IsCompleted) break;
            Frame();
            if (realTime) {
                next += Step * 1000;
                int sleep = (int)(next - clock.ElapsedMilliseconds);
                if (sleep > 0) Thread.Sleep(sleep);
            } else Thread.Sleep(2);
        }
        Console.Out.Flush();
        return 0;
    }

    public static void Start(string platform, string[] gameArgs, string scene) {
        typeof(csGame).Assembly.GetTypes();
        Engine.Start(platform, gameArgs, scene);
    }

    public static void Frame() {
        Engine.Step(Step);
        Commands.Tick();
    }
}

// The commands typed at the Player.
public static class Commands {
    static float waitUntil = -1f;
    public static bool Waiting { get { return waitUntil >= 0f && Time.time < waitUntil; } }
    public static void Tick() { if (waitUntil >= 0f && Time.time >= waitUntil) waitUntil = -1f; }

    public static bool Run(string line) {
        string[] parts = line.Trim().Split(new[] { ' ' }, 2);
        string arg = parts.Length > 1 ? parts[1].Trim() : "";
        switch (parts[0]) {
            case "": case "#": break;
            case "tap": Tap(arg); break;
            case "touch": {
                string[] xy = arg.Split(' ');
                InputFeed.Tap(new Vector2(float.Parse(xy[0]), float.Parse(xy[1])));
                break;
            }
            case "key": InputFeed.Key(arg); break;
            case "hold": {
                string[] kv = arg.Split(' ');
                InputFeed.Hold(kv[0], kv.Length < 2 || kv[1] != "off");
                break;
            }
            case "axis": {
                string[] kv = arg.Split(' ');
                InputFeed.Axis(kv[0], float.Parse(kv[1], System.Globalization.CultureInfo.InvariantCulture));
                break;
            }
            case "type": InputFeed.Type(arg); break;
            case "wait": waitUntil = Time.time + float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture); break;
            case "show": Console.Write(Show()); break;
            case "quit": Application.Quit(); return false;
            default: Console.WriteLine("unknown command: " + parts[0] + " (tap, touch, key, hold, axis, type, wait, show, quit)"); break;
        }
        return true;
    }

    // A touch at the object's point on screen, through the camera that draws its layer.
    public static bool Tap(string name) {
        GameObject go = Find(name);
        Camera cam = go == null ? null : CameraOf(go);
        Vector2? button = ScreenReport.ButtonAt(name.Trim('[', ']'));
        if (cam == null && button != null) { InputFeed.Tap(button.Value); return true; }
        if (cam == null) { Console.WriteLine("no object or button on screen named " + name); return false; }
        Collider c = go.collider;
        Vector3 p = cam.WorldToScreenPoint(c != null ? c.bounds.center : go.transform.position);
        InputFeed.Tap(new Vector2(p.x, p.y));
        return true;
    }

    // An object by name or path, else a tappable object by the label it shows.
    public static GameObject Find(string name) {
        GameObject found = GameObject.Find(name);
        if (found != null) return found;
        List<GameObject> all = UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>().Select(t => t.gameObject).ToList();
        return all.FirstOrDefault(g => g.name == name) ?? all.FirstOrDefault(g => g.collider != null && Label(g) == name);
    }

    static string Label(GameObject go) {
        SysFontText text = go.GetComponentInChildren<SysFontText>();
        return text == null || string.IsNullOrEmpty(text.Text) ? null : text.Text.Replace("\n", " ").Trim();
    }

    static Camera CameraOf(GameObject go) {
        return Camera.allCameras.Where(c => c.enabled && (c.cullingMask & (1 << go.layer)) != 0)
            .OrderByDescending(c => c.depth).FirstOrDefault();
    }

    public static string Show() {
        StringWriter w = new StringWriter();
        w.WriteLine("scene: " + Application.loadedLevelName);
        foreach (string text in ScreenReport.Lines()) w.WriteLine("text: " + text.Replace("\n", " / "));
        List<string> buttons = new List<string>(), dialogs = new List<string>();
        foreach (Transform t in UnityEngine.Object.FindObjectsOfType(typeof(Transform)).Cast<Transform>()) {
            GameObject go = t.gameObject;
            if (go.GetComponents<MonoBehaviour>().Any(m => m.GetType().Name.EndsWith("Dialog") && m.enabled)) dialogs.Add(go.name);
            Collider c = go.collider;
            if (c == null || !c.enabled) continue;
            Camera cam = CameraOf(go);
            if (cam == null) continue;
            Vector3 p = cam.WorldToScreenPoint(c.bounds.center);
            string label = Label(go);
            if (p.z > 0 && p.x >= 0 && p.y >= 0 && p.x <= Screen.width && p.y <= Screen.height) buttons.Add(go.name + (label != null ? " (" + label + ")" : ""));
        }
        if (buttons.Count > 0) w.WriteLine("buttons: " + string.Join(", ", buttons));
        if (dialogs.Count > 0) w.WriteLine("dialogs: " + string.Join(", ", dialogs));
        return w.ToString();
    }
}
