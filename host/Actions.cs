// The user's input, one typed action a line (see README): call, click, type, pick, toggle, key,
// wait, show. Each action is followed by frames, so that the game answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvleNor;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public class Actions
    {
        public static List<string> Split(string line)
        {
            var words = new List<string>();
            var word = new StringBuilder();
            bool quoted = false, any = false;
            foreach (var ch in line.Trim())
            {
                if (ch == '"') { quoted = !quoted; any = true; }
                else if (ch == ' ' && !quoted) { if (any) words.Add(word.ToString()); word.Clear(); any = false; }
                else { word.Append(ch); any = true; }
            }
            if (any) words.Add(word.ToString());
            return words;
        }

        static GameObject Find(string path) => GameObject.Find(path) ?? throw new ArgumentException("no active object " + path);

        // Runs frames for the given game time, letting real time pass for the server's replies.
        public void Settle(float seconds)
        {
            for (var t = 0f; t < seconds; t += 1 / 30f)
            {
                EngineLoop.Step(1 / 30f);
                System.Threading.Thread.Sleep(5);
            }
        }

        public string Run(string line)
        {
            var w = Split(line);
            if (w.Count == 0) return "";
            string Arg(int i) => w.Count > i ? w[i] : throw new ArgumentException("missing argument in: " + line);
            switch (w[0])
            {
                case "call":
                    var method = Arg(2).Split('.');
                    var component = Find(Arg(1)).GetComponents<Component>().First(c => c.GetType().Name == method[0]);
                    var candidates = component.GetType().GetMethods().Where(m => m.Name == method[1] && m.GetParameters().Length == w.Count - 3);
                    var chosen = candidates.FirstOrDefault() ?? throw new ArgumentException("no method " + Arg(2) + " with " + (w.Count - 3) + " arguments");
                    var args = chosen.GetParameters().Select((p, i) => Convert.ChangeType(w[i + 3], p.ParameterType, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
                    chosen.Invoke(component, args);
                    break;
                case "click":
                    // A button under the path by its label (click <path> <label>), the object's own button, a text's
                    // link (click <path> <link id>) or another control that takes clicks; anything else is tapped in the world.
                    var clicked = Find(Arg(1));
                    var labelled = w.Count > 2 ? clicked.GetComponentsInChildren<Button>().FirstOrDefault(b => b.GetComponentsInChildren<Component>().Any(t => (t as Text)?.text == w[2] || (t as TMPro.TMP_Text)?.text == w[2])) : null;
                    var handlers = clicked.GetComponents<UnityEngine.EventSystems.IPointerClickHandler>();
                    if ((labelled ?? clicked.GetComponent<Button>()) is Button button) button.Press();
                    else if (handlers.Length > 0)
                    {
                        TMPro.TMP_TextUtilities.linkUnderPointer = w.Count > 2 ? w[2] : null;
                        foreach (var handler in handlers)
                            handler.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
                    }
                    else ScenarioScenes.Tap(clicked);
                    break;
                case "type":
                    var field = Find(Arg(1));
                    if (field.GetComponent<InputField>() is InputField f) f.Type(Arg(2));
                    else if (field.GetComponent<Slider>() is Slider s) s.value = float.Parse(Arg(2), System.Globalization.CultureInfo.InvariantCulture);
                    else field.GetComponent<TMPro.TMP_InputField>().text = Arg(2);
                    break;
                case "pick": Find(Arg(1)).GetComponent<Dropdown>().value = int.Parse(Arg(2)); break;
                case "toggle": Find(Arg(1)).GetComponent<Toggle>().isOn = Arg(2) == "on"; break;
                case "key":
                    if (Enum.TryParse<KeyCode>(Arg(1), out var key)) Input.PressKey(key);
                    else Input.PressButton(Arg(1)); // a button of the engine's input manager, e.g. "Reset OculusVR Orientation"
                    break;
                case "wait": Settle(float.Parse(Arg(1), System.Globalization.CultureInfo.InvariantCulture)); return "";
                case "show": return Show();
                default: throw new ArgumentException("unknown action " + w[0]);
            }
            Settle(1f);
            return "";
        }

        // The path under the game system's root, as click, type and call take it.
        static string PathOf(Transform t) => t.parent.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        // The screen: each open menu with the texts, fields, buttons, toggles, sliders and dropdowns
        // (their options) on its canvas; a hidden canvas (CaptureUtil's F11) shows nothing.
        public static string Show()
        {
            var screen = new StringBuilder();
            // What the people in the scene say, in their speech bubbles.
            foreach (var bubble in UnityEngine.Object.FindObjectsOfType<SpeechBubbleController>().Where(b => b.isOpen && b.npc != null))
                screen.AppendLine("[says] " + bubble.npc.objectName + ": " + bubble.textRenderer.text);
            foreach (var tip in UnityEngine.Object.FindObjectsOfType<TutorialMessage>().Select(t => t.GetComponent<Text>()).Where(t => t != null)) screen.AppendLine("[tutorial] " + tip.text);
            foreach (var menu in UnityEngine.Object.FindObjectsOfType<Menu>().Where(m => m.isOpen))
            {
                screen.AppendLine("[" + menu.GetType().Name + "]");
                if (menu is TextController shown) screen.AppendLine("  text " + shown.name + ": " + shown.text); // the game's messages
                if (menu.canvasUI == null || !menu.canvasUI.activeInHierarchy || menu.canvasUI.GetComponent<Canvas>()?.enabled == false) continue;
                if (menu is ChatHUD chat) foreach (var entry in chat.chatEntries) screen.AppendLine("  chat " + entry);
                foreach (var c in menu.canvasUI.GetComponentsInChildren<Component>())
                {
                    var path = PathOf(c.transform);
                    switch (c)
                    {
                        case InputField f: screen.AppendLine($"  field {path} = \"{f.text}\""); break;
                        case TMPro.TMP_InputField f: screen.AppendLine($"  field {path} = \"{f.text}\""); break;
                        case Text t when !string.IsNullOrEmpty(t.text): screen.AppendLine($"  text {path}: {t.text}"); break;
                        case TMPro.TMP_Text t when !string.IsNullOrEmpty(t.text): screen.AppendLine($"  text {path}: {t.text}"); break;
                        case Button b: screen.AppendLine($"  button {path}" + (b.IsInteractable() ? "" : " (disabled)")); break;
                        case Toggle g: screen.AppendLine($"  toggle {path} " + (g.isOn ? "on" : "off")); break;
                        case Dropdown d: screen.AppendLine($"  dropdown {path} = " + (d.options.Count > d.value ? d.options[d.value].text : d.value.ToString()) + " [" + string.Join(", ", d.options.Select((o, i) => i + ": " + o.text)) + "]"); break;
                        case Slider s: screen.AppendLine(FormattableString.Invariant($"  slider {path} = {s.value} ({s.minValue} to {s.maxValue})")); break;
                    }
                }
            }
            return screen.ToString();
        }
    }
}
