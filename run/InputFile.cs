// The host's part of the touch screen and the renderer: --input FILE, one command a line (wait, wait-for, tap, touch, press, drag, type, back, screen).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Telnenex.SailCraft.Game;
using Telnenex.SailCraft.Game.Camera;
using Telnenex.SailCraft.Game.Ships;
using Telnenex.SailCraft.Game.View;

namespace GameHost
{
    /// <summary>
    /// Carries out an input file's commands between the engine's frames, each when the one before is done; a line that
    /// can't be carried out ends the process with exit code 1. A PATH is names joined by '/', the last names of an active
    /// object's path (a leading '/' starts at a root; an instance's "(Clone)" may be left out); NAME#2 is the second
    /// active object of that name, depth first, the UI root's objects first. A word with spaces is in double quotes.
    /// </summary>
    public static class InputFile
    {
        const int WaitForFrames = 600;

        static string sFile, sText;
        static int sLine, sNext;

        /// <summary>Runs frames until the game quits or maxFrames, carrying out the file's commands; returns the frames run.</summary>
        public static int Run(string file, int maxFrames, bool realTime)
        {
            sFile = file;
            string[] lines = null;
            try { lines = File.ReadAllLines(file); }
            catch (Exception e) { Fail(e.Message); }
            IEnumerator script = Script(lines);
            bool scripting = true;
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            double start = Time.realtimeSinceStartup;
            int n = 0;
            while (true)
            {
                if (scripting) scripting = script.MoveNext();
                if (n == maxFrames || !EngineLoop.Frame()) break;
                n++;
                if (!realTime) continue;
                double ahead = Time.realtimeSinceStartup - start - clock.Elapsed.TotalSeconds;
                if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
            }
            if (scripting && sLine == 0)
            {
                for (int i = sNext; i < lines.Length && sLine == 0; i++) if (!Skipped(lines[i])) { sLine = i + 1; sText = lines[i].Trim(); }
            }
            if (scripting && sLine != 0) Fail(n < maxFrames ? "the game quit first" : "the frame limit (" + maxFrames + ") came first");
            return n;
        }

        static bool Skipped(string line) { line = line.Trim(); return line.Length == 0 || line.StartsWith("#"); }

        /// <summary>The file's commands in turn; a frame passes at each yield and after each tap, touch, press, drag, type or back.</summary>
        static IEnumerator Script(string[] lines)
        {
            for (int i = 0; i < lines.Length; i++)
            {
                if (Skipped(lines[i])) continue;
                sLine = i + 1;
                sNext = i + 1;
                sText = lines[i].Trim();
                Console.WriteLine("[input] {0}: {1}", sLine, sText);
                List<int> starts = new List<int>();
                List<string> words = Words(sText, starts);
                IEnumerator command = Command(words, starts);
                while (command.MoveNext()) yield return null;
                sLine = 0;
                if (words[0] != "wait" && words[0] != "wait-for" && words[0] != "screen") yield return null;
            }
        }

        static IEnumerator Command(List<string> words, List<int> starts)
        {
            string verb = words[0];
            int count = words.Count;
            if (verb == "wait" && count == 2)
            {
                for (int n = Number(words[1]); n > 0; n--) yield return null;
            }
            else if (verb == "wait-for" && (count == 2 || count == 3))
            {
                int limit = count == 3 ? Number(words[2]) : WaitForFrames;
                for (int n = 0; Find(words[1]).Count == 0; n++)
                {
                    if (n == limit) Fail("no active object at " + words[1] + " after " + limit + " frames");
                    yield return null;
                }
            }
            else if (verb == "tap" && count == 2)
            {
                IEnumerator tap = Tap(At(words[1]));
                while (tap.MoveNext()) yield return null;
            }
            else if (verb == "touch" && count == 2)
            {
                IEnumerator touch = Touch(At(words[1]));
                while (touch.MoveNext()) yield return null;
            }
            else if (verb == "press" && count == 2)
            {
                IEnumerator press = Press(At(words[1]));
                while (press.MoveNext()) yield return null;
            }
            else if (verb == "drag" && count == 3)
            {
                GameObject from = At(words[1]), to = At(words[2]);
                IEnumerator drag = TakesUIDrag(from) ? UIDrag(from, to) : Drag(from, to);
                while (drag.MoveNext()) yield return null;
            }
            else if (verb == "type" && count >= 3)
            {
                string text = sText.Substring(starts[2]).Trim();
                if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"")) text = text.Substring(1, text.Length - 2);
                TypeText(At(words[1]), text);
            }
            else if (verb == "back" && count == 1)
            {
                Input.keyDown = KeyCode.Escape;
                yield return null;
                Input.keyDown = null;
            }
            else if (verb == "screen" && count == 1) ShowScreen();
            else Fail("not a command: wait N, wait-for PATH [FRAMES], tap PATH, touch PATH, press PATH, drag PATH PATH, type PATH TEXT, back, screen");
        }

        /// <summary>NGUI's tap as UICamera sends it: OnPress(true); a frame later OnPress(false), UICamera.onClick, OnClick.</summary>
        static IEnumerator Tap(GameObject go)
        {
            UICamera.currentTouch = new UICamera.MouseOrTouch();
            UICamera.currentCamera = UICamera.mainCamera;
            go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
            UICamera.currentTouch = null;
            yield return null;
            UICamera.currentTouch = new UICamera.MouseOrTouch();
            UICamera.currentCamera = UICamera.mainCamera;
            go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
            if (UICamera.onClick != null) UICamera.onClick(go);
            go.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
            UICamera.currentTouch = null;
            TouchEnded();
        }

        /// <summary>After the touch's own events, as UICamera's Update goes on: its custom input sees the touch end.</summary>
        static void TouchEnded()
        {
            Input.touches = new UnityEngine.Touch[] { new UnityEngine.Touch { phase = TouchPhase.Ended } };
            if (UICamera.onCustomInput != null) UICamera.onCustomInput();
            Input.touches = new UnityEngine.Touch[0];
        }

        /// <summary>A FingerGestures tap on the object: finger down; a frame later finger up and the tap.</summary>
        static IEnumerator Touch(GameObject go)
        {
            Vector3 place = go.transform.position;
            Send("OnFingerDown", new FingerDownEvent { Selection = go }, go);
            yield return null;
            GameObject up = Under(go, place);
            Send("OnFingerUp", new FingerUpEvent { Selection = up }, up);
            Send("OnTap", new TapGesture { Position = ScreenPoint(go), Selection = go, StartSelection = go }, go);
            TouchEnded();
        }

        /// <summary>A FingerGestures long press: finger down, a frame later the long press with that object as its selection,
        /// finger up.</summary>
        static IEnumerator Press(GameObject go)
        {
            Send("OnFingerDown", new FingerDownEvent { Selection = go }, go);
            yield return null;
            Send("OnLongPress", new LongPressGesture { Position = ScreenPoint(go), Selection = go, StartSelection = go }, go);
            Send("OnFingerUp", new FingerUpEvent { Selection = go }, go);
            TouchEnded();
        }

        /// <summary>What the finger lifts from, picked again as the recognizers do: the aim marker (tagged SkillIndicator)
        /// that the finger down laid over the touched object, at its place beside it (no ray reaches the marker here), or
        /// at its place in the world if the object went away (the tutorial mask's copy of a cell); else the touched object.</summary>
        static GameObject Under(GameObject go, Vector3 place)
        {
            if (go == null)
            {
                foreach (GameObject marker in GameObject.FindGameObjectsWithTag("SkillIndicator"))
                {
                    if (Vector3.Distance(marker.transform.position, place) < 0.1f) return marker;
                }
                return null;
            }
            if (go.transform.parent == null) return go;
            foreach (Transform t in go.transform.parent)
            {
                if (t.gameObject.activeInHierarchy && t.CompareTag("SkillIndicator") && Vector3.Distance(t.localPosition, go.transform.localPosition) < 0.1f) return t.gameObject;
            }
            return go;
        }

        /// <summary>Whether NGUI takes a drag that starts on the object: it is under a UI root, or it passes NGUI's drags on
        /// (the 3D preview's collider).</summary>
        static bool TakesUIDrag(GameObject go)
        {
            return go.GetComponentInParent<UIRoot>() != null || go.GetComponent<View360EventCatch>() != null;
        }

        /// <summary>NGUI's drag as UICamera sends it to the object it starts on, the touch's dragged object: OnPress(true);
        /// a frame later UICamera.onDragStart, OnDragStart; a frame later OnDrag with the move to the other object (the
        /// other's place less the first's: the UI's units are the screen's pixels), the touch reaching the other's place;
        /// a frame later OnDragEnd, OnPress(false).</summary>
        static IEnumerator UIDrag(GameObject from, GameObject to)
        {
            UICamera.MouseOrTouch touch = new UICamera.MouseOrTouch { dragged = from };
            UICamera.lastWorldPosition = from.transform.position;
            UIEvent(touch, from, "OnPress", true);
            yield return null;
            UICamera.currentTouch = touch;
            if (UICamera.onDragStart != null) UICamera.onDragStart(from);
            UIEvent(touch, from, "OnDragStart", null);
            yield return null;
            touch.delta = to.transform.position - from.transform.position;
            UICamera.lastWorldPosition = to.transform.position;
            UIEvent(touch, from, "OnDrag", touch.delta);
            yield return null;
            UIEvent(touch, from, "OnDragEnd", null);
            UIEvent(touch, from, "OnPress", false);
            TouchEnded();
        }

        /// <summary>One of NGUI's messages to the object, with the touch current while it is handled.</summary>
        static void UIEvent(UICamera.MouseOrTouch touch, GameObject go, string message, object value)
        {
            UICamera.currentTouch = touch;
            UICamera.currentCamera = UICamera.mainCamera;
            go.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
            UICamera.currentTouch = null;
        }

        /// <summary>A FingerGestures drag from one object to the other: finger down, the drag's Started, Updated and Ended
        /// phases a frame apart, finger up; the drag's messages also go to the object it started on.</summary>
        static IEnumerator Drag(GameObject from, GameObject to)
        {
            Vector2 a = ScreenPoint(from), b = ScreenPoint(to);
            Send("OnFingerDown", new FingerDownEvent { Selection = from }, from);
            yield return null;
            Send("OnDrag", new DragGesture { Phase = ContinuousGesturePhase.Started, Position = a, Selection = from, StartSelection = from }, from);
            yield return null;
            Send("OnDrag", new DragGesture { Phase = ContinuousGesturePhase.Updated, Position = b, DeltaMove = b - a, Selection = to, StartSelection = from }, from);
            yield return null;
            Send("OnDrag", new DragGesture { Phase = ContinuousGesturePhase.Ended, Position = b, Selection = to, StartSelection = from }, from);
            Send("OnFingerUp", new FingerUpEvent { Selection = to }, to);
            TouchEnded();
        }

        /// <summary>As the recognizers send a gesture: to UserInput's object, and to the selected object.</summary>
        static void Send(string message, object gesture, GameObject selection)
        {
            if (UserInput.Instance == null) Fail("no UserInput takes touches");
            GameObject target = UserInput.Instance.gameObject;
            target.SendMessage(message, gesture, SendMessageOptions.DontRequireReceiver);
            if (selection != null && selection != target) selection.SendMessage(message, gesture, SendMessageOptions.DontRequireReceiver);
        }

        /// <summary>Where the main camera shows the object (the screen's middle without a camera).</summary>
        static Vector2 ScreenPoint(GameObject go)
        {
            Camera camera = Camera.main;
            if (camera == null) return new Vector2(UnityEngine.Screen.width * 0.5f, UnityEngine.Screen.height * 0.5f);
            Vector3 p = camera.WorldToScreenPoint(go.transform.position);
            return new Vector2(p.x, p.y);
        }

        /// <summary>The text typed into the UIInput, then submitted.</summary>
        static void TypeText(GameObject go, string text)
        {
            UIInput input = go.GetComponent<UIInput>();
            if (input == null) Fail(go.name + " has no UIInput");
            input.isSelected = true;
            input.value = text;
            input.Submit();
        }

        /// <summary>Prints the UI root's widgets, then the main camera's place, angles and the point of the sea it looks at, then the 3D previews' cameras, the ships and chessboard cells of the scene.</summary>
        static void ShowScreen()
        {
            Console.WriteLine("--- screen (frame {0}) ---", Time.frameCount);
            List<GameObject> roots = Roots();
            foreach (GameObject root in roots)
            {
                if (root.GetComponent<UIRoot>() == null) continue;
                foreach (GameObject go in Descendants(root))
                {
                    string shows = Shows(go);
                    if (shows != null) Console.WriteLine("  {0}  {1}", PathOf(go, root), shows);
                }
            }
            if (Camera.main != null) Console.WriteLine("  camera at {0}, turned {1}, looking at {2}", Camera.main.transform.position,
                Camera.main.transform.eulerAngles, Telnenex.SailCraft.Utils.Utils.GetMainCameraLookAtPointOnSeaSurface());
            foreach (GameObject root in roots)
            {
                if (root.GetComponent<UIRoot>() != null) continue;
                Dictionary<Transform, List<GridUnit>> boards = new Dictionary<Transform, List<GridUnit>>();
                foreach (GameObject go in Descendants(root))
                {
                    if (go.GetComponent<View360>() != null) Console.WriteLine("  preview camera {0} turned {1}", PathOf(go, null), go.transform.eulerAngles);
                    ShipComponent ship = go.GetComponent<ShipComponent>();
                    if (ship != null) Console.WriteLine("  ship {0}{1}", PathOf(go, null), ship.ShipModel != null ? " (id " + ship.ShipModel.Id + ")" : "");
                    GridUnit cell = go.GetComponent<GridUnit>();
                    if (cell == null) continue;
                    if (go.transform.parent == null)
                    {
                        Console.WriteLine("  cell {0} ({1}, {2})", PathOf(go, null), cell.col, cell.row);
                        continue;
                    }
                    if (!boards.ContainsKey(go.transform.parent)) boards[go.transform.parent] = new List<GridUnit>();
                    boards[go.transform.parent].Add(cell);
                }
                foreach (KeyValuePair<Transform, List<GridUnit>> board in boards)
                {
                    List<GridUnit> cells = board.Value;
                    string marked = "";
                    foreach (GridUnit cell in cells)
                    {
                        if (cell.status != Telnenex.SailCraft.Game.Logic.EGridStatus.ENone) marked += " " + cell.name + "=" + cell.status;
                    }
                    Console.WriteLine("  cells {0}: {1} ({2} .. {3}){4}", PathOf(board.Key.gameObject, null), cells.Count,
                        cells[0].name, cells[cells.Count - 1].name, marked);
                }
            }
            Console.WriteLine("--- end screen ---");
        }

        /// <summary>What a UI object shows, or null.</summary>
        static string Shows(GameObject go)
        {
            List<string> parts = new List<string>();
            UILabel label = go.GetComponent<UILabel>();
            if (label != null) parts.Add("label \"" + label.text.Replace("\n", "\\n") + "\"");
            UISprite sprite = go.GetComponent<UISprite>();
            if (sprite != null) parts.Add("sprite " + (string.IsNullOrEmpty(sprite.spriteName) ? "-" : sprite.spriteName));
            if (go.GetComponent<UITexture>() != null) parts.Add("texture");
            if (parts.Count == 0 && go.GetComponent<UIWidget>() != null) parts.Add("widget");
            UIProgressBar bar = go.GetComponent<UIProgressBar>();
            if (bar != null) parts.Add((bar is UISlider ? "slider " : "bar ") + bar.value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
            UIToggle toggle = go.GetComponent<UIToggle>();
            if (toggle != null) parts.Add("toggle " + (toggle.value ? "on" : "off"));
            else if (go.GetComponent<UIButton>() != null || go.GetComponent<UIEventTrigger>() != null || go.GetComponent<UISimpleButton>() != null) parts.Add("button");
            UIInput input = go.GetComponent<UIInput>();
            if (input != null) parts.Add("input \"" + input.value + "\"");
            return parts.Count == 0 ? null : string.Join(", ", parts.ToArray());
        }

        /// <summary>The object's path from below the given root (from its root with null), with #N where another
        /// object comes first at that path.</summary>
        static string PathOf(GameObject go, GameObject root)
        {
            string path = go.name;
            for (Transform t = go.transform.parent; t != null && (root == null || t != root.transform); t = t.parent) path = t.name + "/" + path;
            int index = Find(path).IndexOf(go);
            if (index > 0) path += "#" + (index + 1);
            return path.Contains(" ") ? "\"" + path + "\"" : path;
        }

        /// <summary>The active root objects, the UI roots first.</summary>
        static List<GameObject> Roots()
        {
            List<GameObject> roots = new List<GameObject>(), others = new List<GameObject>();
            foreach (GameObject go in SceneManager.GetActiveScene().GetRootGameObjects())
            {
                if (go.activeInHierarchy) (go.GetComponent<UIRoot>() != null ? roots : others).Add(go);
            }
            roots.AddRange(others);
            return roots;
        }

        /// <summary>The active object and its active descendants, depth first.</summary>
        static List<GameObject> Descendants(GameObject go)
        {
            List<GameObject> list = new List<GameObject>();
            Collect(go, list);
            return list;
        }

        static void Collect(GameObject go, List<GameObject> list)
        {
            if (!go.activeInHierarchy) return;
            list.Add(go);
            foreach (Transform child in go.transform) Collect(child.gameObject, list);
        }

        /// <summary>The active objects at PATH, in order.</summary>
        static List<GameObject> Find(string path)
        {
            List<GameObject> found = new List<GameObject>();
            foreach (GameObject root in Roots())
            {
                if (path.StartsWith("/")) found.Add(root);
                else Collect(root, found);
            }
            string[] names = path.Trim('/').Split('/');
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i];
                int nth = 0, hash = name.LastIndexOf('#');
                if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
                List<GameObject> next = new List<GameObject>();
                foreach (GameObject go in found)
                {
                    if (i == 0) { if (Named(go, name)) next.Add(go); continue; }
                    foreach (Transform child in go.transform)
                    {
                        if (Named(child.gameObject, name) && child.gameObject.activeInHierarchy) next.Add(child.gameObject);
                    }
                }
                if (nth > 0) next = nth <= next.Count ? new List<GameObject> { next[nth - 1] } : new List<GameObject>();
                found = next;
            }
            return found;
        }

        /// <summary>The name, or an instance's name less the "(Clone)" that Instantiate adds.</summary>
        static bool Named(GameObject go, string name)
        {
            return go.name == name || (go.name.EndsWith("(Clone)") && go.name.Substring(0, go.name.Length - 7) == name);
        }

        static GameObject At(string path)
        {
            List<GameObject> found = Find(path);
            if (found.Count == 0) Fail("no active object at " + path);
            return found[0];
        }

        static int Number(string word)
        {
            int n;
            if (!int.TryParse(word, out n) || n < 0) Fail(word + " is not a number of frames");
            return n;
        }

        /// <summary>The line's words; a word in double quotes may hold spaces.</summary>
        static List<string> Words(string text, List<int> starts)
        {
            List<string> words = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                if (char.IsWhiteSpace(text[i])) { i++; continue; }
                starts.Add(i);
                int end;
                if (text[i] == '"')
                {
                    end = text.IndexOf('"', i + 1);
                    if (end < 0) end = text.Length;
                    words.Add(text.Substring(i + 1, end - i - 1));
                    i = end + 1;
                }
                else
                {
                    for (end = i; end < text.Length && !char.IsWhiteSpace(text[end]); end++) { }
                    words.Add(text.Substring(i, end - i));
                    i = end;
                }
            }
            return words;
        }

        /// <summary>Prints why the line can't be carried out and ends the process (the game's network threads are not
        /// background threads).</summary>
        static void Fail(string why)
        {
            Console.Out.Flush();
            if (sLine > 0) Console.Error.WriteLine("[input] {0}:{1}: {2}: {3}", sFile, sLine, sText, why);
            else Console.Error.WriteLine("[input] {0}: {1}", sFile, why);
            Environment.Exit(1);
        }
    }
}
