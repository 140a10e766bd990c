/*
 * Each time it is enabled, rebuilds a dropdown with one "width * height" entry per reported screen
 * resolution and selects the stored index, which must index this same list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    public class ResolutionDropdown : MonoBehaviour
    {

        Dropdown dropdown;

        private void Awake()
        {
            dropdown = GetComponent<Dropdown>();
            if (dropdown == null) { Debug.LogError("ResolutionDropdown::Awake:: No Dropdown component on gameobject " + gameObject.name); }
        }

        private void OnEnable()
        {
            dropdown.ClearOptions();
            List<string> l = new List<string>();
            foreach (Resolution r in Screen.resolutions)
            {
                l.Add(r.width.ToString() + " * " + r.height.ToString());
            }
            dropdown.AddOptions(l);
            // Screen.resolutions can list the same size more than once at different refresh rates,
            // and each appears as its own entry.
            dropdown.value = GraphicsSettingsMenu.resolutionSelected;
            dropdown.RefreshShownValue();
        }
    }
}
