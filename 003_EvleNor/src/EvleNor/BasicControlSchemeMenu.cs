using UnityEngine;
namespace EvleNor
{
    /// <summary>
    /// HUD panel that is shown or hidden according to the player's gamer controls preference
    /// </summary>
    public class BasicControlSchemeMenu : HUD
    {
        bool gamerControls;
        protected override void Awake()
        {
            base.Awake();
            // With no stored preference gamer controls default to on, which closes this panel.
            gamerControls = true;
            LoadPreferences();
        }

        public void LoadPreferences()
        {
          
            if (Globals.sessionManager != null && Globals.sessionManager.HasPreference("gamerControls"))
            {
                // Only "1" counts as on, and a non-numeric value throws.
                gamerControls = int.Parse(Globals.sessionManager.GetPreference("gamerControls"))==1;
            }

            if (gamerControls){
                close(true, false);
            }
            else
            {
                open(true);
            }
        }
        

    }
}
