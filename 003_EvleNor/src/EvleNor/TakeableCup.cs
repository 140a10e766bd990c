/*
 * Lets a takeable cup be used on two kinds of target. On a sink it runs the tap, marks the cup
 * full, shows a localized message and raises "player.cup.filled". On an NPC it sends that NPC a
 * "Given" message and raises "player.<objectName>.given.<npcID>". Both cases clear the carried
 * item, and any other target changes nothing.
 */
using System.Collections.Generic;
using EvleNor.Helpers;
using UnityEngine;

namespace EvleNor {
    public class TakeableCup : TakeableObject {
        public float fill; //The amount of HOT we will add to our desinfection goal.
        
        public override Dictionary<string, System.Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false) {
            Dictionary<string, System.Func<InteractiveObject, string>> options = base.getMenuOptions(fetchAll);
            return options;
        }

        //If its a sink then fill it
        //If it's the NPC then hand it to them
        public override string UseOn(InteractiveObject target) {
            InteractiveSink sink = target as InteractiveSink;

            if (sink != null) {
                sink.Run_Tap();
                // Set to 1 whatever it held before; nothing in this class lowers it.
                fill = 1;
                Globals.scenario.NotifyEvents("player.cup.filled");
                Globals.gameText.SetText(SafeLocalize.Localize("Messages/Cup filled"));
                Globals.contextMenu.carrying = null;
                return "";
            }

            InteractiveNPC npc = target as InteractiveNPC;
            if (npc != null) {
                if (target != null) {
                    target.SendMessage("Given", this, SendMessageOptions.DontRequireReceiver);
                    Globals.scenario.NotifyEvents("player." + this.objectName + ".given." + npc.npcID);
                }
                Globals.contextMenu.carrying = null;
                return "";
            }

            return "";
        }
    }
}
