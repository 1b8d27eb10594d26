// Stand-in for the player's mouse and keyboard: lines of standard input, read on a background thread and applied one
// a frame at Player.frameStarting; the screen is printed on standard output.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class ConsolePlayer
    {
        static readonly Queue<string> s_lines = new Queue<string>();
        static bool s_endOfInput;
        static float s_waitUntil;
        // Keys pressed with !press (and Return after a typed line): released at the next frame.
        static readonly List<KeyCode> s_tapped = new List<KeyCode>();

        // Starts reading the input; at its end the game quits.
        public static void Start(TextReader input)
        {
            Thread reader = new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null)
                    lock (s_lines) s_lines.Enqueue(line);
                lock (s_lines) s_endOfInput = true;
            });
            reader.IsBackground = true;
            reader.Start();
            Player.frameStarting += Frame;
        }

        static void Frame()
        {
            foreach (KeyCode key in s_tapped) Input.SetKey(key, false);
            s_tapped.Clear();
            if (ConsolePointer.busy) return;
            if (Time.s_unscaledTime < s_waitUntil) return;
            string line;
            lock (s_lines)
            {
                if (s_lines.Count == 0)
                {
                    if (s_endOfInput && !Application.s_quitRequested)
                    {
                        Say("end of input");
                        Application.Quit();
                    }
                    return;
                }
                line = s_lines.Dequeue();
            }
            Apply(line);
        }

        static void Say(string text)
        {
            Debug.Log("> " + text);
        }

        // A pointer action (a press, drag or wheel turn over several frames) is still under way.
        public static bool pointerBusy { get { return ConsolePointer.busy; } }

        // One line of input: a command typed into the focused field, or a verb. Public: tests play through it too.
        public static void Apply(string line)
        {
            // a key tapped by the line before is up again (without Start no frame hook releases it)
            foreach (KeyCode key in s_tapped) Input.SetKey(key, false);
            s_tapped.Clear();
            Say(line);
            try
            {
                if (line.StartsWith("!")) Verb(line.Substring(1).Trim());
                else TypeLine(FocusedField(), line);
            }
            catch (Exception e)
            {
                if (e is ArgumentException || e is FormatException) Say(e.Message);
                else Debug.LogException(e);
            }
        }

        static void Verb(string line)
        {
            string[] parts = line.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
            string verb = parts.Length > 0 ? parts[0].ToLowerInvariant() : "";
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            string[] words = arg.Split(new[] { ' ' }, 2);
            string name = words[0], rest = words.Length > 1 ? words[1].Trim() : "";
            switch (verb)
            {
                case "click": ConsolePointer.Click(arg, Click); break;
                case "rclick": ConsolePointer.RightClick(arg); break;
                case "drag": ConsolePointer.Drag(arg, 0); break;
                case "rdrag": ConsolePointer.Drag(arg, 1); break;
                case "wheel": ConsolePointer.Wheel(arg); break;
                case "hover": Hover(arg); break;
                case "pick": Pick(Find<Dropdown>(name), rest); break;
                case "slide": Find<Slider>(name).value = float.Parse(rest, CultureInfo.InvariantCulture); break;
                case "type": TypeLine(Find<InputField>(name), rest); break;
                case "press": Input.SetKey(Key(arg), true); s_tapped.Add(Key(arg)); break;
                case "hold": Input.SetKey(Key(arg), true); break;
                case "release": Input.SetKey(Key(arg), false); break;
                case "wait": s_waitUntil = Time.s_unscaledTime + float.Parse(arg, CultureInfo.InvariantCulture); break;
                case "screen": PrintScreen(); break;
                case "quit": Application.Quit(); break;
                default: Say("verbs: !click NAME [on|off], !click X Y, !rclick NAME|X Y, !drag NAME|X Y DX DY, !rdrag NAME|X Y DX DY, !wheel NAME|X Y N, !hover [NAME], !pick NAME INDEX|TEXT, !slide NAME VALUE, !type NAME TEXT, !press KEY, !hold KEY, !release KEY, !wait SECONDS, !screen, !quit"); break;
            }
        }

        // An active object by name or path, as GameObject.Find.
        static GameObject Find(string name)
        {
            GameObject go = GameObject.Find(name);
            if (go == null) throw new ArgumentException("no active object " + name);
            return go;
        }

        static T Find<T>(string name) where T : Component
        {
            T c = Find(name).GetComponent<T>();
            if (c == null) throw new ArgumentException(name + " has no " + typeof(T).Name);
            return c;
        }

        static KeyCode Key(string name)
        {
            return (KeyCode)Enum.Parse(typeof(KeyCode), name, true);
        }

        // A left click: the object takes the selection and its Button or Toggle gets the click. With "on" or "off" a
        // Toggle is clicked only when it is not so already.
        static void Click(GameObject go, string state)
        {
            Toggle toggle = go.GetComponent<Toggle>();
            if (toggle != null && state.Length > 0 && toggle.isOn == (state.ToLowerInvariant() == "on")) return;
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(go);
            IPointerClickHandler[] handlers = go.GetComponents<IPointerClickHandler>();
            if (handlers.Length == 0) throw new ArgumentException(go.name + " has no Button or Toggle");
            foreach (IPointerClickHandler h in handlers) h.OnPointerClick(new PointerEventData(EventSystem.current));
        }

        static GameObject s_hovered;

        // The pointer goes over an object (an icon with an EventTrigger): what it was over gets the exit event, the
        // object the enter event. Without a name the pointer leaves.
        static void Hover(string name)
        {
            PointerEventData data = new PointerEventData(EventSystem.current);
            if (s_hovered != null)
                foreach (IPointerExitHandler h in s_hovered.GetComponents<IPointerExitHandler>()) h.OnPointerExit(data);
            s_hovered = name.Length > 0 ? ConsolePointer.Target(name) : null;
            if (s_hovered != null)
                foreach (IPointerEnterHandler h in s_hovered.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(data);
        }

        // By index, or the first entry whose text is the given one (or starts with it), case aside.
        static void Pick(Dropdown dd, string entry)
        {
            int index;
            if (!int.TryParse(entry, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
            {
                index = dd.options.FindIndex(o => string.Equals(o.text, entry, StringComparison.OrdinalIgnoreCase));
                if (index < 0) index = dd.options.FindIndex(o => o.text.StartsWith(entry, StringComparison.OrdinalIgnoreCase));
                if (index < 0) throw new ArgumentException(dd.name + " has no entry " + entry);
            }
            dd.value = index;
        }

        // The field in edit, or the selected one; without either the first active field, as if clicked.
        static InputField FocusedField()
        {
            List<InputField> fields = new List<InputField>();
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                InputField f = go.GetComponent<InputField>();
                if (f != null && f.IsActive() && f.IsInteractable()) fields.Add(f);
            }
            InputField field = fields.Find(f => f.isFocused);
            if (field == null && EventSystem.current != null)
                field = fields.Find(f => f.gameObject == EventSystem.current.currentSelectedGameObject);
            if (field == null && fields.Count > 0) field = fields[0];
            if (field == null) throw new ArgumentException("no input field to type into");
            return field;
        }

        // Typing a line: the field takes the focus, gets the characters, and Return is pressed (the edit ends).
        static void TypeLine(InputField field, string text)
        {
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject != field.gameObject) field.Select();
            field.ActivateInputField();
            field.Append(text);
            Input.SetKey(KeyCode.Return, true);
            s_tapped.Add(KeyCode.Return);
            field.DeactivateInputField();
        }

        // Every active Text, TextMesh (not empty) and InputField with its path.
        static void PrintScreen()
        {
            List<string> lines = new List<string>();
            lines.Add("--- screen at " + Time.s_unscaledTime.ToString("0.00", CultureInfo.InvariantCulture) + " s ---");
            foreach (GameObject go in GameObject.s_all.ToArray())
            {
                if (!go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    string text = null, kind = "";
                    if (c is InputField) { text = ((InputField)c).text; kind = " [input]"; }
                    else if (c is Text && ((Text)c).enabled) { text = ((Text)c).text; kind = ConsolePointer.ToggleState((Text)c); }
                    else if (c is TextMesh) text = ((TextMesh)c).text;
                    if (text == null || (text.Length == 0 && kind.Length == 0)) continue;
                    lines.Add(go.m_transform.GetPath() + kind + ": " + text.Replace("\r", "").Replace("\n", " | "));
                }
            }
            lines.Add("---");
            Debug.Log(string.Join(Environment.NewLine, lines.ToArray()));
        }
    }
}
