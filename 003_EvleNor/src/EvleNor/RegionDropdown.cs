using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Control to build a drop down of regions from RegionSettingsMenu.regions
    /// </summary>
    public class RegionDropdown : MonoBehaviour
    {
        [SerializeField] Dropdown dropdown;
        [SerializeField] public bool includeAllRegionsOption = false;   // add an "All" dropdown choice
        [SerializeField] public bool defaultToAll = false;              // set the initial dropdown choice to the "All" option

        private void Awake()
        {
            dropdown = gameObject.GetComponent<Dropdown>();
            if ( dropdown == null )
            {
                Debug.LogError( "RegionDropdown::Start:: No Dropdown component on gameobject " + gameObject.name );
                return;
            }

            dropdown.ClearOptions();
            dropdown.AddOptions( RegionSettingsMenu.regions );
            if ( includeAllRegionsOption )
            {
                var optionData = new Dropdown.OptionData( "All" );
                // "All" is added last, so its index is Count - 1.
                dropdown.options.Add( optionData );
            }

            // defaultToAll has an effect only when the "All" option is present.
            if ( (defaultToAll == true) && (includeAllRegionsOption == true) )
            {
                dropdown.value = dropdown.options.Count - 1;
            }
            else
            {
                // An unknown current region gives FindIndex -1, which the dropdown clamps.
                dropdown.value = dropdown.options.FindIndex( x => x.text == RegionSettingsMenu.region );
            }
        }
    }
}
