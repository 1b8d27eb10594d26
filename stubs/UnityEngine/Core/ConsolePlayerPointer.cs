// Stand-in for the mouse, driven by the console player's pointer verbs: the pointer goes to a screen point or over an
// object and presses, drags or scrolls there over the next frames. The scripts read it through Input (mousePosition,
// the buttons, "Mouse ScrollWheel") as the player's mouse, so a click lands wherever their own mouse code takes it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    internal static class ConsolePointer
    {
        // Steps of the pointer action under way, each run at the start of its frame.
        static readonly Queue<KeyValuePair<int, Action>> s_steps = new Queue<KeyValuePair<int, Action>>();
        static int s_lastFrame = -1;
        static bool s_hooked;

        // A pointer action is still running: the console player reads no further line until it ends.
        internal static bool busy { get { return s_steps.Count > 0; } }

        const int DragFrames = 10;
        const float Notch = 0.1f;

        // !click TARGET [on|off]: a UI control (or what holds the handler above it) is clicked as the event system
        // does; anything else gets a left mouse click at the point where it shows.
        internal static void Click(string arg, Action<GameObject, string> uiClick)
        {
            string state = "";
            string[] w = Words(arg);
            if (w.Length > 1 && (w[w.Length - 1].Equals("on", StringComparison.OrdinalIgnoreCase) || w[w.Length - 1].Equals("off", StringComparison.OrdinalIgnoreCase)))
            {
                state = w[w.Length - 1];
                arg = arg.Substring(0, arg.Length - state.Length).Trim();
            }
            Vector3 point;
            if (!ScreenPoint(arg, out point))
            {
                GameObject go = Target(arg, true);
                GameObject handler = Handler(go);
                if (handler != null)
                {
                    uiClick(handler, state);
                    return;
                }
                point = PointOf(go);
            }
            Press(point, 0, Vector2.zero);
        }

        // !rclick TARGET: a right click there.
        internal static void RightClick(string arg)
        {
            Press(PointOf(arg), 1, Vector2.zero);
        }

        // !drag TARGET DX DY / !rdrag TARGET DX DY: press there, move by DX DY pixels over the next frames, release.
        internal static void Drag(string arg, int button)
        {
            string[] w = Words(arg);
            if (w.Length < 3) throw new ArgumentException("drag: TARGET DX DY");
            float dx = Number(w[w.Length - 2]), dy = Number(w[w.Length - 1]);
            string target = string.Join(" ", w, 0, w.Length - 2);
            Press(PointOf(target), button, new Vector2(dx, dy));
        }

        // !wheel TARGET N: the pointer over TARGET, the wheel turned N notches (up, away from the user, when N > 0).
        internal static void Wheel(string arg)
        {
            string[] w = Words(arg);
            if (w.Length < 2) throw new ArgumentException("wheel: TARGET N");
            int n = (int)Number(w[w.Length - 1]);
            Vector3 point = PointOf(string.Join(" ", w, 0, w.Length - 1));
            int frame = FirstFrame();
            Schedule(frame, () => Input.mousePosition = point);
            for (int i = 0; i < Math.Abs(n); i++)
                Schedule(frame + i, () => Input.SetAxis("Mouse ScrollWheel", Math.Sign(n) * Notch));
            Run();
        }

        // Press at the point this frame; with a move, the pointer travels there over the next frames; released after.
        static void Press(Vector3 point, int button, Vector2 move)
        {
            KeyCode key = KeyCode.Mouse0 + button;
            int frame = FirstFrame();
            Schedule(frame, () =>
            {
                Input.mousePosition = point;
                Input.SetKey(key, true);
            });
            int steps = move == Vector2.zero ? 0 : DragFrames;
            for (int i = 1; i <= steps; i++)
            {
                Vector3 p = point + new Vector3(move.x * i / steps, move.y * i / steps, 0);
                Schedule(frame + i, () => Input.mousePosition = p);
            }
            Schedule(frame + steps + 1, () => Input.SetKey(key, false));
            Run();
        }

        // This frame, or the one after the steps already waiting.
        static int FirstFrame()
        {
            return s_steps.Count > 0 ? Math.Max(Time.frameCount, s_lastFrame + 1) : Time.frameCount;
        }

        static void Schedule(int frame, Action step)
        {
            s_steps.Enqueue(new KeyValuePair<int, Action>(frame, step));
            s_lastFrame = frame;
            if (!s_hooked)
            {
                s_hooked = true;
                Player.frameStarting += Run;
            }
        }

        // The steps due by this frame.
        static void Run()
        {
            while (s_steps.Count > 0 && s_steps.Peek().Key <= Time.frameCount)
                s_steps.Dequeue().Value();
        }

        // Tests: nothing pending.
        internal static void Reset()
        {
            s_steps.Clear();
            Input.mousePosition = Vector3.zero;
        }

        // ---- where the pointer goes ----

        static string[] Words(string arg)
        {
            return arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        static float Number(string s)
        {
            return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        // "X Y": a screen point in pixels from the bottom left.
        static bool ScreenPoint(string arg, out Vector3 point)
        {
            string[] w = Words(arg);
            float x, y;
            point = Vector3.zero;
            if (w.Length != 2 || !float.TryParse(w[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x) || !float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                return false;
            point = new Vector3(x, y, 0);
            return true;
        }

        static Vector3 PointOf(string arg)
        {
            Vector3 point;
            return ScreenPoint(arg, out point) ? point : PointOf(Target(arg));
        }

        // Where an object shows on the screen: the middle of its collider, else its position, seen by the camera it
        // hangs under (the windows' camera), or the main camera.
        static Vector3 PointOf(GameObject go)
        {
            Vector3 world = go.transform.position;
            Collider c = go.GetComponent<Collider>();
            if (c != null)
            {
                Vector3 min, max;
                c.GetWorldBounds(out min, out max);
                world = (min + max) * 0.5f;
            }
            Camera cam = null;
            for (Transform t = go.transform; t != null && cam == null; t = t.parent)
                cam = t.GetComponent<Camera>();
            if (cam == null) cam = Camera.main;
            if (cam == null) throw new ArgumentException("no camera shows " + go.name);
            Vector3 s = cam.WorldToScreenPoint(world);
            return new Vector3(s.x, s.y, 0);
        }

        // An active object by name or path (as GameObject.Find); else "[WINDOW/]LABEL": inside that object (or
        // anywhere), the item that shows LABEL (the first line of a Text or TextMesh): the nearest object up from the
        // text whose script holds that text (a strip, a radar tag), or the text itself (a button's or toggle's label,
        // a road name on the map).
        // For a click, of several active objects so named the first that takes clicks (a command word shown on an
        // earlier, frozen row and on the row in use: the one in use).
        internal static GameObject Target(string name, bool clickable = false)
        {
            GameObject go = GameObject.Find(name);
            if (go != null && clickable && !TakesClicks(go))
            {
                string path = name.TrimStart('/');
                foreach (GameObject other in GameObject.s_all.ToArray())
                {
                    string p = other.m_transform.GetPath();
                    if (other.activeInHierarchy && (p == path || (!name.StartsWith("/") && p.EndsWith("/" + path))) && TakesClicks(other))
                        return other;
                }
            }
            if (go != null) return go;
            int slash = name.LastIndexOf('/');
            List<Transform> scope = new List<Transform>();
            if (slash > 0)
            {
                GameObject within = GameObject.Find(name.Substring(0, slash));
                if (within != null) scope.Add(within.transform);
            }
            else
                foreach (GameObject root in GameObject.s_all.ToArray())
                    if (root.transform.parent == null) scope.Add(root.transform);
            string label = name.Substring(slash + 1);
            foreach (StringComparison cmp in new[] { StringComparison.Ordinal, StringComparison.OrdinalIgnoreCase })
                foreach (Transform t in scope)
                {
                    Component text = Label(t, label, cmp);
                    if (text != null) return Holder(text);
                }
            throw new ArgumentException("no active object " + name);
        }

        static Component Label(Transform t, string label, StringComparison cmp)
        {
            if (!t.gameObject.activeInHierarchy) return null;
            foreach (Component c in t.gameObject.GetComponents<Component>())
            {
                string text = c is UI.Text ? ((UI.Text)c).text : c is TextMesh ? ((TextMesh)c).text : null;
                if (text != null && text.Split('\n')[0].Trim().Equals(label, cmp)) return c;
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Component found = Label(t.GetChild(i), label, cmp);
                if (found != null) return found;
            }
            return null;
        }

        static GameObject Holder(Component text)
        {
            for (Transform t = text.transform; t != null; t = t.parent)
                foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
                {
                    if (mb.GetType().Assembly == typeof(ConsolePointer).Assembly) continue;
                    for (Type type = mb.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
                        foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                            if (typeof(Component).IsAssignableFrom(f.FieldType) && ReferenceEquals(f.GetValue(mb), text))
                                return t.gameObject;
                }
            return text.gameObject;
        }

        // For the screen print: a toggle's label shows whether it is on, and when it takes no clicks.
        internal static string ToggleState(UI.Text label)
        {
            Transform parent = label.transform.parent;
            UI.Toggle t = parent != null ? parent.GetComponent<UI.Toggle>() : null;
            if (t == null || label.text.Length == 0) return "";
            return (t.isOn ? " [on]" : " [off]") + (t.enabled && t.IsInteractable() ? "" : " [disabled]");
        }

        static bool TakesClicks(GameObject go)
        {
            GameObject h = Handler(go);
            if (h == null) return false;
            UI.Selectable s = h.GetComponent<UI.Selectable>();
            return s == null || (s.enabled && s.IsInteractable());
        }

        // The object itself or the nearest one above it with a click handler (a Button or Toggle), as the event
        // system passes a click up; none for world objects.
        static GameObject Handler(GameObject go)
        {
            for (Transform t = go.transform; t != null; t = t.parent)
                if (t.gameObject.GetComponents<IPointerClickHandler>().Length > 0) return t.gameObject;
            return null;
        }
    }
}
