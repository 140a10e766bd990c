/*
 * Extends the EvleNor profile settings menu. Start sets the default role to the index of
 * "Pharmacist", loads the saved name and avatar, and builds the avatar choices from the spawn
 * manager's available NPCs. Save writes the name and avatar index back under the same keys that
 * LoadPreferences reads.
 */
using UnityEngine;
using EvleNor;
using System.Collections.Generic;

namespace SydaNex
{
    public class PlayerProfileSettingsMenu : EvleNor.PlayerProfileSettingsMenu
    {
        // All the possible avatar options that can be used by this scenario
        private PlayerNetworked[] avatarOptions;
        private Texture[] avatarPics;

        protected override void Start()
        {
            // Set this to pharmacist default role
            PlayerProfileSettingsMenu.playerDefaultRole = Role.FromStringToIndex("Pharmacist");

            // Other initialization stuff normally done in Start here
            LoadPreferences();

            // Only NPCs carrying a PlayerNetworked component become options, so avatar indices
            // count only those NPCs.
            List<PlayerNetworked> temp = new List<PlayerNetworked>();
            foreach(GameObject o in Globals.spawnManager.getAvailableNPCs())
            {
                PlayerNetworked p = o.GetComponent<PlayerNetworked>();
                if(p != null)
                {
                    temp.Add(p);
                }
            }
            avatarOptions = temp.ToArray();
            // Parallel to avatarOptions: entry i holds the profilePic of option i.
            avatarPics = new Texture[avatarOptions.Length];
            for (int i = 0; i < avatarOptions.Length; i++)
            {
                avatarPics[i] = avatarOptions[i].profilePic;
            }
        }



        public void LoadPreferences()
        {
            // Each preference is applied only if its key exists; a missing key or a null session
            // manager leaves the inherited value unchanged.
            if (Globals.sessionManager != null && Globals.sessionManager.playerPreferences.ContainsKey("playerName"))
            {
                playerName = Globals.sessionManager.playerPreferences["playerName"];
            }

            if (Globals.sessionManager != null && Globals.sessionManager.playerPreferences.ContainsKey("playerAvatar"))
            {
                // int.Parse throws if the stored text is not an integer.
                playerAvatar = int.Parse(Globals.sessionManager.playerPreferences["playerAvatar"]);
            }
        }

        /// <summary>
        /// Unlike LoadPreferences, this requires Globals.sessionManager to be non-null.
        /// </summary>
        public override void Save()
        {
            Globals.sessionManager.SavePreference("playerName", playerName);
            Globals.sessionManager.SavePreference("playerAvatar", playerAvatar.ToString());
        }
    }
}
