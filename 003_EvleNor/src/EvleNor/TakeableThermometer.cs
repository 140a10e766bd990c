/*
 * A thermometer item whose context-menu options depend on whether it is taken and equipped. Using
 * it on an NPC with vitals shows the temperature, notifies the scenario, unequips the thermometer
 * and, when the player did it, adds hand germs. A target without vitals gets a localized error
 * message, and interaction pauses in both cases.
 */
using System.Collections.Generic;
using UnityEngine;
using EvleNor.Helpers;

// takeable thermometer that reads the temperature of the patient it is used on
namespace EvleNor
{
    public class TakeableThermometer : TakeableProjectileWeapon
    {
        public override Dictionary<string, System.Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, System.Func<InteractiveObject, string>> options = new Dictionary<string, System.Func<InteractiveObject, string>>();

            // && binds tighter than ||, so this reads (isTaken && !isEquipped) || fetchAll;
            // fetchAll adds all three options.
            if (isTaken && !isEquipped || fetchAll)
            {
                options.Add("use", equip);
            }

            if (isTaken && isEquipped || fetchAll)
            {
                options.Add("unequip", unequip);
            }

            // Checking temperature is offered only when the interacting entity is not the player
            // avatar and the thermometer is equipped, or when fetchAll is set.
            if (interactingEntity != Globals.playerManager.avatar || fetchAll)
            {
                if (isTaken && isEquipped || fetchAll)
                {
                    options.Add("check_temperature", UseOn);
                }
            }

            return options;
        }

        public override string UseOn(InteractiveObject target)
        {
            if (target != null)
            {
                Conversationalist conv = target as Conversationalist;
                if (conv != null && conv.vitals != null)
                {
                    // F1 gives one decimal place, for example 38.04 shows as "38.0".
                    Globals.gameText.SetText("Temperature: " + conv.vitals.temperature.ToString("F1"));
                    // The event name includes the NPC id, so scenario events can react to each
                    // patient separately.
                    Globals.scenario.NotifyEvents("player.Temperature." + conv.npcID);
                    unequip(null);
                    if(Globals.playerManager != null && interactingEntity == Globals.playerManager.avatar)
                    {
                        // Hand germs are added only when the player's avatar took the reading.
                        Globals.playerManager.AddHandGerms(0.5f, Globals.scenario.scenarioManifestItem.enforceHandHygiene, "ScoreCard/Checked vitals");
                    }
                }
                else
                {
                    Globals.gameText.SetText(SafeLocalize.Localize("ErrorMessage/Cant get a reading"));
                }
                // Runs on both success and failure whenever there was a target; a null target does
                // nothing and returns an empty string.
                Globals.contextMenu.PauseInteraction();
            }
            return "";
        }
    }
}
