// The start of the game. Unity is not here, so this does the Unity player's part and no more:
// it builds the objects that the Main scene holds (joined through the game's own Configure
// methods), calls the [RuntimeInitializeOnLoadMethod] hooks in Unity's order, runs frames in
// real time, and reads a player's commands from standard input (see README).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using DevilLink2.Presentation;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace DevilLink2.Host
{
    public sealed class GameHost
    {
        public const string MainScenePath = "Assets/DevilLink2/Scenes/Main.unity";
        // A player's first tap comes after the loading view's intro, about a second.
        const double FrameSeconds = 1.0 / 60, SettleSeconds = 0.25, StartSeconds = 1.5;
        readonly TextWriter output;
        readonly Stopwatch watch = Stopwatch.StartNew();
        double lastFrame;
        Scene scene;
        public bool Quitting => EngineLoop.QuitRequested;

        GameHost(TextWriter output) { this.output = output; }

        /// <summary>Loads the scene at scenePath as the player does, up to its first frame.</summary>
        public static GameHost Start(string scenePath, string dataPath, TextWriter output)
        {
            // A relative dataPath is made absolute once, against the current directory at start;
            // null leaves EngineLoop's persistent data path as it was.
            if (dataPath != null) EngineLoop.PersistentDataPath = Path.GetFullPath(dataPath);
            // Both happen before any hook runs, so a host started after an earlier one quit does
            // not begin already quitting.
            EngineLoop.QuitRequested = false; PlayerPrefs.Reload();
            var host = new GameHost(output);
            // The four before-scene load types each get one full pass over the assembly, in this
            // order; AfterSceneLoad waits until the scene's objects exist and EndLoad has run.
            foreach (var type in new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded, RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad })
                RunHooks(type);
            host.scene = SceneManager.BeginLoad(scenePath);
            // The scene's objects are built between BeginLoad and EndLoad, so they belong to the
            // scene being loaded.
            host.BuildScene();
            SceneManager.EndLoad(host.scene);
            RunHooks(RuntimeInitializeLoadType.AfterSceneLoad);
            // StartSeconds of frames lets the loading intro finish before the first command is
            // read.
            host.RunFrames(StartSeconds);
            return host;
        }

        /// <summary>
        /// Scans every type in the assembly holding BoardDemoBootstrap for static methods declared
        /// on it, public or not, whose RuntimeInitializeOnLoadMethod has this loadType, and invokes
        /// each with no arguments. Order within one load type is whatever reflection returns. A
        /// hook that throws is logged through its inner exception and the rest still run; other
        /// exceptions from Invoke are not caught.
        /// </summary>
        static void RunHooks(RuntimeInitializeLoadType load)
        {
            foreach (var type in typeof(BoardDemoBootstrap).Assembly.GetTypes())
                foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (method.GetCustomAttributes<RuntimeInitializeOnLoadMethod>().Any(a => a.loadType == load))
                        try { method.Invoke(null, null); } catch (TargetInvocationException error) { UnityEngine.Debug.LogException(error.InnerException); }
        }

        /// <summary>
        /// Parents without keeping world position, pivots at the centre, zero offset; with equal
        /// anchors sizeDelta is the absolute size, with spread anchors it is added to the stretched
        /// size.
        /// </summary>
        static GameObject Child(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 size)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = (RectTransform)go.transform; rect.SetParent(parent, false);
            rect.anchorMin = anchorMin; rect.anchorMax = anchorMax; rect.pivot = new Vector2(0.5f, 0.5f); rect.anchoredPosition = Vector2.zero; rect.sizeDelta = size;
            return go;
        }
        /// <summary>
        /// Anchors at 0 and 1 with a zero sizeDelta make the object fill its parent exactly.
        /// </summary>
        static GameObject Stretched(string name, Transform parent) => Child(name, parent, Vector2.zero, Vector2.one, Vector2.zero);

        /// <summary>
        /// The Main scene's objects, built inactive and joined before they awake together, as a
        /// loaded scene's objects do; the tile template is a prefab asset outside the scene.
        /// </summary>
        void BuildScene()
        {
            // The root stays inactive until the end of this method, so every component is added
            // and joined by Configure before the scene goes live.
            var root = new GameObject("Canvas", typeof(RectTransform)); root.SetActive(false);
            var canvas = root.AddComponent<Canvas>(); canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            var scaler = root.AddComponent<CanvasScaler>(); scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // The 430 by 932 reference matches PortraitFrame's size; Expand scales so the whole
            // reference area fits on screen.
            scaler.referenceResolution = new Vector2(430, 932); scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;
            root.AddComponent<GraphicRaycaster>();
            var bootstrap = root.AddComponent<BoardDemoBootstrap>();
            var safeArea = Stretched("SafeArea", root.transform); safeArea.AddComponent<SafeAreaAdapter>();
            var frame = Child("PortraitFrame", safeArea.transform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(430, 932));
            var boardObject = Stretched("BoardView", frame.transform); var board = boardObject.AddComponent<BoardView>();
            var viewport = Stretched("Viewport", boardObject.transform); viewport.AddComponent<RectMask2D>();
            // Anchored across the top edge with height 430 and, next, a top pivot, so the content
            // hangs down from the viewport's top and scrolls vertically.
            var content = Child("Content", viewport.transform, new Vector2(0, 1), Vector2.one, new Vector2(0, 430));
            ((RectTransform)content.transform).pivot = new Vector2(0.5f, 1);
            var boardRoot = Child("BoardRoot", content.transform, new Vector2(0.5f, 0.5f), new Vector2(0.5f, 0.5f), new Vector2(400, 400));
            var scroll = viewport.AddComponent<ScrollRect>();
            // Vertical scrolling only, clamped so the content cannot be dragged past its edges.
            scroll.viewport = (RectTransform)viewport.transform; scroll.content = (RectTransform)content.transform; scroll.horizontal = false; scroll.movementType = ScrollRect.MovementType.Clamped;

            // The tile template is 48 by 60 and is left inactive here.
            var tile = new GameObject("TileView", typeof(RectTransform)); tile.SetActive(false);
            ((RectTransform)tile.transform).sizeDelta = new Vector2(48, 60);
            var tileView = tile.AddComponent<TileView>();
            var face = Stretched("Face", tile.transform).AddComponent<Image>();
            var border = Stretched("Border", tile.transform).AddComponent<Image>();
            var label = Stretched("Label", tile.transform).AddComponent<Text>();
            // The label takes no raycasts, so a click over a tile's text lands on the tile's
            // images instead.
            label.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"); label.alignment = TextAnchor.MiddleCenter; label.raycastTarget = false;
            tileView.Configure(face, border, label);
            EngineLoop.MakeAsset(tile);

            // The joins run inner to outer: the tile view first, then the board with the template
            // and its rects, then the bootstrap with the board.
            board.Configure(tileView, (RectTransform)viewport.transform, (RectTransform)content.transform, (RectTransform)boardRoot.transform);
            bootstrap.Configure(board);
            var events = new GameObject("EventSystem"); events.SetActive(false);
            events.AddComponent<EventSystem>(); events.AddComponent<StandaloneInputModule>();
            // The canvas is activated before the EventSystem, which is its own root.
            root.SetActive(true); events.SetActive(true);
        }

        /// <summary>Runs frames at about 60 a second of real time.</summary>
        public void RunFrames(double seconds)
        {
            // The end is fixed once; the do-while always runs at least one frame, even for zero
            // seconds.
            double end = watch.Elapsed.TotalSeconds + seconds;
            do
            {
                // Time left until one frame interval after the last frame; with lastFrame 2.000
                // and now 2.010 it sleeps about 0.0067 s. When behind, the frame runs at once with
                // no catch-up frames.
                double wait = lastFrame + FrameSeconds - watch.Elapsed.TotalSeconds;
                if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
                // The delta is real time since the last frame, so a pause between commands arrives
                // as one large delta; only the very first frame, with lastFrame still 0, gets
                // exactly 1/60.
                double now = watch.Elapsed.TotalSeconds; EngineLoop.RunFrame(lastFrame == 0 ? FrameSeconds : now - lastFrame); lastFrame = now;
            } while (watch.Elapsed.TotalSeconds < end && !Quitting);
        }
        /// <summary>
        /// done is checked before each frame, so a condition already met runs no frame; otherwise
        /// frames run one at a time until done or timeout seconds pass.
        /// </summary>
        void RunUntil(Func<bool> done, double timeout) { double end = watch.Elapsed.TotalSeconds + timeout; while (!done() && watch.Elapsed.TotalSeconds < end) RunFrames(FrameSeconds); }

        /// <summary>
        /// Joins names from the root down with "/", giving paths such as
        /// Canvas/SafeArea/PortraitFrame/BoardView.
        /// </summary>
        static string PathOf(Transform t) { var parts = new List<string>(); for (; t != null; t = t.parent) parts.Add(t.name); parts.Reverse(); return string.Join("/", parts); }
        /// <summary>
        /// Only roots active in hierarchy are walked, in EngineLoop.Roots order, each with its
        /// descendants.
        /// </summary>
        static IEnumerable<Transform> Active() => EngineLoop.Roots.Where(r => r.activeInHierarchy).SelectMany(r => r.GetComponentsInChildren<Transform>());
        /// <summary>
        /// A control takes input only when it is active, interactable, and EventSystem.Unreachable
        /// gives no reason (null).
        /// </summary>
        static bool TakesInput(Selectable s) => s.IsActive() && s.IsInteractable() && EventSystem.Unreachable(s.gameObject) == null;

        /// <summary>Each active UI element in hierarchy order: its path, the text it shows, and whether a control takes input.</summary>
        public string Screen()
        {
            var text = new StringBuilder();
            foreach (var t in Active())
            {
                // Only one text per object is shown: the first enabled, non-empty legacy Text,
                // else the first such TMP text.
                string shown = t.GetComponents<Text>().Where(x => x.enabled && x.text.Length > 0).Select(x => x.text)
                    .Concat(t.GetComponents<TMPro.TMP_Text>().Where(x => x.enabled && x.text.Length > 0).Select(x => x.text)).FirstOrDefault();
                var control = t.GetComponent<Selectable>();
                // Objects with neither text nor a control are left out of the listing.
                if (shown == null && control == null) continue;
                text.Append(PathOf(t));
                // Newlines are escaped so every element stays on one output line, such as
                // Canvas/.../Play "Start" [button] takes input.
                if (shown != null) text.Append(" \"").Append(shown.Replace("\n", "\\n")).Append('"');
                if (control is InputField field) text.Append(" [input \"").Append(field.text).Append("\"]");
                else if (control is Slider slider) text.Append(" [slider ").Append(slider.value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)).Append(']');
                else if (control != null) text.Append(" [button]");
                if (control != null) text.Append(TakesInput(control) ? " takes input" : " no input");
                text.AppendLine();
            }
            return text.ToString();
        }

        /// <summary>The one active object whose hierarchy path ends with path, or null with the reason written.</summary>
        GameObject Find(string path)
        {
            // Matches the whole path or a suffix that starts at a "/", so "Play" matches .../Play
            // but not .../Replay.
            var found = Active().Where(t => { var p = PathOf(t); return p == path || p.EndsWith("/" + path); }).ToList();
            if (found.Count == 1) return found[0].gameObject;
            // Zero or several matches write the reason and give null, so callers just return.
            output.WriteLine(found.Count == 0 ? "no active object at " + path : "ambiguous: " + path + " matches " + string.Join(", ", found.Select(PathOf)));
            return null;
        }

        /// <summary>Runs one command line; false once the game quits.</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            // Blank and # lines do nothing, not even run frames.
            if (line.Length == 0 || line.StartsWith("#")) return !Quitting;
            int space = line.IndexOf(' ');
            // The command is the first word; rest is everything after the first space, trimmed at
            // both ends.
            string command = space < 0 ? line : line.Substring(0, space), rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            switch (command)
            {
                case "screen": output.Write(Screen()); break;
                case "click": Click(rest); break;
                case "type": Type(rest); break;
                case "slide": Slide(rest); break;
                case "wait":
                    // Invariant culture makes "0.5" parse the same everywhere; negative or
                    // unparsable values are refused.
                    if (double.TryParse(rest, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double seconds) && seconds >= 0) RunFrames(seconds);
                    else output.WriteLine("wait takes a number of seconds");
                    break;
                case "platform-open": AppRuntimesEvents.RaisePlatformOpen(); output.WriteLine("platform opened"); break;
                case "fb-init": FbInit(rest); break;
                case "fb-event": FbEvent(rest); break;
                case "att": Att(); break;
                case "post": Post(rest); break;
                case "native-info": output.WriteLine("EnableUnityLog: " + NativeAppInfo.GetEnableUnityLog()); output.WriteLine("TestUrl: " + NativeAppInfo.GetTestUrl()); break;
                case "quit": Application.Quit(); break;
                default: output.WriteLine("unknown command: " + command); break;
            }
            // Every command, unknown ones included, is followed by SettleSeconds of frames so its
            // effects show before the next line.
            if (!Quitting) RunFrames(SettleSeconds);
            return !Quitting;
        }

        void Click(string path)
        {
            // Find has already written why when no single object matched.
            var target = Find(path); if (!target) return;
            string reason = EventSystem.Unreachable(target);
            if (reason != null) { output.WriteLine(path + " takes no input: " + reason); return; }
            EventSystem.Click(target); output.WriteLine("clicked " + PathOf(target.transform));
        }
        void Type(string rest)
        {
            // The path is the first word; the value is everything after it, spaces included, and
            // an empty value clears the field.
            int space = rest.IndexOf(' '); string path = space < 0 ? rest : rest.Substring(0, space), value = space < 0 ? "" : rest.Substring(space + 1);
            var target = Find(path); if (!target) return;
            // Looks in parents first, then children, so the path may name the field, its text
            // child, or an object above it.
            var field = target.GetComponentInParent<InputField>() ?? target.GetComponentInChildren<InputField>();
            if (field == null || !TakesInput(field)) { output.WriteLine(path + " takes no typing"); return; }
            // The whole text is set at once, not typed a character at a time.
            field.text = value;
            output.WriteLine("typed into " + PathOf(field.transform));
        }
        void Slide(string rest)
        {
            // The value is the last word, so the path may hold spaces: "Options/Volume Slider 0.5"
            // gives path Options/Volume Slider and 0.5.
            int space = rest.LastIndexOf(' ');
            if (space < 0 || !float.TryParse(rest.Substring(space + 1), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value)) { output.WriteLine("slide takes PATH VALUE"); return; }
            var target = Find(rest.Substring(0, space)); if (!target) return;
            var slider = target.GetComponentInParent<Slider>() ?? target.GetComponentInChildren<Slider>();
            if (slider == null || !TakesInput(slider)) { output.WriteLine(rest.Substring(0, space) + " takes no sliding"); return; }
            // Reading slider.value back shows any limiting the slider applied to the value given.
            slider.value = value; output.WriteLine("slid " + PathOf(slider.transform) + " to " + slider.value.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        void FbInit(string rest)
        {
            var parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Missing words become empty strings; words after the second are ignored.
            FBHandler.Init(parts.Length > 0 ? parts[0] : "", parts.Length > 1 ? parts[1] : "");
            output.WriteLine("Facebook initialized: " + Facebook.Unity.FB.IsInitialized);
        }
        void FbEvent(string rest)
        {
            // The JSON starts at the first '{'; what stands before it is the event name, possibly empty.
            int brace = rest.IndexOf('{'); string name = brace < 0 ? rest : rest.Substring(0, brace).Trim(), json = brace < 0 ? "{}" : rest.Substring(brace);
            FBHandler.LogEvent(name, json); output.WriteLine("event \"" + name + "\" handed to FBHandler");
        }
        void Att()
        {
            FBHandler.RequestAtt();
            // Waits up to 5 s of frames for the prompt's answer to be stored; if none is, 0 is
            // printed.
            RunUntil(() => PlayerPrefs.HasKey("LOCAL_ATT_STATUS"), 5);
            output.WriteLine("ATT status stored: " + PlayerPrefs.GetInt("LOCAL_ATT_STATUS", 0));
        }
        void Post(string rest)
        {
            // The URL is the first word; the body is the rest, or "{}" when none is given.
            int space = rest.IndexOf(' '); string url = space < 0 ? rest : rest.Substring(0, space), body = space < 0 ? "{}" : rest.Substring(space + 1);
            // Errors are written as the request reports them, while frames run.
            var task = Https.POST<JToken>(url, body, error => output.WriteLine("request error: " + error)).AsTask();
            RunUntil(() => task.IsCompleted, 70);
            // Three outcomes: still running after 70 s, finished with no value, or finished with a
            // JSON value printed on one line.
            output.WriteLine(!task.IsCompleted ? "no response yet" : task.Result == null ? "response: (none)" : "response: " + task.Result.ToString(Newtonsoft.Json.Formatting.None));
        }

        /// <summary>Application.Quit's end: OnApplicationQuit, OnDisable and OnDestroy, then the scene unloads.</summary>
        public void Quit()
        {
            // Tweens are killed without completing, so their OnComplete callbacks do not run.
            EngineLoop.Shutdown(); DG.Tweening.DOTween.KillAll();
            if (scene.IsValid()) SceneManager.Unload(scene);
            output.WriteLine("quit");
        }
    }

    static class Program
    {
        static int Main(string[] args)
        {
            string scene = GameHost.MainScenePath, data = null;
            // The bound stops a trailing flag that has no value from being read; unknown arguments
            // are skipped one at a time, and a repeated flag keeps its last value.
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--scene") scene = args[++i];
                else if (args[i] == "--data") data = args[++i];
            }
            var output = Console.Out;
            var host = GameHost.Start(scene, data, output);
            output.WriteLine("started " + scene + "; saves in " + Path.Combine(Application.persistentDataPath, "DevilLink2"));
            string line;
            // Reading ends at end of input or once the game quits.
            while (!host.Quitting && (line = Console.ReadLine()) != null)
                if (!host.Execute(line)) break;
            // Quit runs on every way out of the loop, including end of input.
            host.Quit();
            return 0;
        }
    }
}
