/*
 * Rebuilds a dropdown on every enable from the spawn manager's available NPCs. Each NPC becomes an
 * option named after its GameObject, with the profile picture as the option image when the NPC has
 * an InteractiveNPC component. Objects whose name contains "PlayerAvatar" are left out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    public class AvatarsDropdown : MonoBehaviour
    {
        Dropdown dropdown;
        private void Awake()
        {
            // Resolved once in Awake; OnEnable assumes the Dropdown was found and throws
            // otherwise.
            dropdown = GetComponent<Dropdown>();

            if (dropdown == null)
            {
                Debug.LogError("AvatarsDropdown::Start:: No Dropdown component on gameobject " + this.gameObject.name);
            }
        }

        private void OnEnable()
        {
            // Clearing first keeps repeated enables from adding duplicate options.
            dropdown.ClearOptions();

            List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();

            foreach (GameObject av in Globals.spawnManager.getAvailableNPCs().ToList())
            {
                Dropdown.OptionData option = new Dropdown.OptionData();

                //does the avatar have a profile pic
                InteractiveNPC npc = av.GetComponent<InteractiveNPC>();
                if (npc != null)
                {
                    option.image = npc.profilePicture;
                }

                option.text = av.name;
                // The name filter runs after the option is built, so player avatars are simply
                // never added.
                if (av.name.Contains("PlayerAvatar"))
                {
                    continue;
                }
                options.Add(option);
            }

            dropdown.AddOptions(options);
        }
    }
}
