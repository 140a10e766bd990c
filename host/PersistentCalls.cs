// The listeners a scene wires in the editor (a button's, a toggle's, a slider's, a dropdown's, a
// field's event calling a component's method), kept by path so that they hold in each copy of the
// prefab: the engine's own listeners are not copied.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public class PersistentCalls : MonoBehaviour
    {
        // "<control path>|<target path>|<component>|<method>[|<constant argument>]", paths under this object.
        public List<string> calls = new List<string>();

        public void Add(GameObject control, Component target, string method, string argument = null) =>
            calls.Add(string.Join("|", new[] { PathOf(control.transform), PathOf(target.transform), target.GetType().Name, method, argument }.Where(s => s != null)));

        string PathOf(Transform t) => t == transform ? "" : (t.parent == transform ? "" : PathOf(t.parent) + "/") + t.name;

        void Awake()
        {
            foreach (var call in calls)
            {
                var p = call.Split('|');
                var control = transform.Find(p[0]).gameObject;
                var target = (p[1] == "" ? transform : transform.Find(p[1])).GetComponents<Component>().First(c => c.GetType().Name == p[2]);
                Action<object> invoke = value => Invoke(target, p[3], p.Length > 4 ? p[4] : value, control);
                if (control.GetComponent<Button>() is Button b) b.onClick.AddListener(() => invoke(null));
                else if (control.GetComponent<Toggle>() is Toggle t) t.onValueChanged.AddListener(v => invoke(v));
                else if (control.GetComponent<Slider>() is Slider s) s.onValueChanged.AddListener(v => invoke(v));
                else if (control.GetComponent<Dropdown>() is Dropdown d) d.onValueChanged.AddListener(v => invoke(v));
                else if (control.GetComponent<InputField>() is InputField f) f.onEndEdit.AddListener(v => invoke(v));
            }
        }

        // The method's own overload for the value (bool, float, int, string) or the control itself.
        static void Invoke(Component target, string method, object value, GameObject control)
        {
            var candidates = target.GetType().GetMethods().Where(m => m.Name == method && m.GetParameters().Length == (value == null ? 0 : 1)).ToArray();
            var chosen = candidates.FirstOrDefault(m => value != null && m.GetParameters()[0].ParameterType == value.GetType())
                ?? candidates.FirstOrDefault(m => value != null && typeof(Component).IsAssignableFrom(m.GetParameters()[0].ParameterType))
                ?? candidates.First();
            var type = value == null ? null : chosen.GetParameters()[0].ParameterType;
            object argument = value == null ? null
                : typeof(Component).IsAssignableFrom(type) ? control.GetComponent(type)
                : value is float f && type == typeof(int) ? Mathf.RoundToInt(f)
                : Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
            chosen.Invoke(target, value == null ? null : new[] { argument });
        }
    }
}
