using UnityEngine;

namespace EvleNor
{
    /// <summary>
    /// The conversation menu: the dialog options of the requesting conversationalist, in tabs by
    /// dialog class (built by DialogMenuPopulator). Choosing an option fires its response.
    /// </summary>
    public class DialogMenu : Menu
    {
        /// <summary>
        /// The dialog menu that is open now, or null.
        /// </summary>
        public static DialogMenu openDialog;

        [System.NonSerialized]
        public Conversationalist requesting;

        public override void open(bool playSound = true)
        {
            if (requesting == null)
            {
                Debug.LogError("DialogMenu::open::No conversationalist is requesting the dialog.");
                return;
            }

            // Starts on the first tab unless a tab of this conversationalist is already selected.
            if (!requesting.allDialogClasses.Contains(requesting.selectedClass) && requesting.selectedClass != "All" && requesting.allDialogClasses.Count > 0)
            {
                requesting.selectedClass = requesting.allDialogClasses[0];
            }

            base.open(playSound);

            if (isOpen)
            {
                openDialog = this;
                // While talking, the speech bubble shrinks and moves to stay clear of the menu.
                if (requesting.npcText != null)
                    requesting.npcText.SetInteracting(true);
                if (DialogMenuPopulator.instance != null)
                    DialogMenuPopulator.instance.SetConversationalist(requesting, this);
                else
                    Debug.LogError("DialogMenu::open::No DialogMenuPopulator to show the dialog options.");
            }
        }

        public override void close(bool playSound = true, bool immediately = false)
        {
            if (isOpen && requesting != null && requesting.npcText != null)
                requesting.closeConversation();
            if (openDialog == this)
                openDialog = null;
            base.close(playSound, immediately);
        }

        public void SelectDialogClass(string dialogClass)
        {
            requesting.selectedClass = dialogClass;
        }

        /// <summary>
        /// The player says the option: it is marked used (which hides the other options of its
        /// group), its score counts, the first satisfied response fires, and the event
        /// "player.&lt;npcid&gt;.&lt;option id&gt;" is raised for dependencies.
        /// </summary>
        public void UseDialogOption(DialogOption option)
        {
            option.seen = true;
            option.used = true;
            if (!string.IsNullOrEmpty(option.group) && !DialogOption.usedGroups.Contains(requesting.id + "." + option.group))
            {
                DialogOption.usedGroups.Add(requesting.id + "." + option.group);
            }

            Globals.sessionManager.LogAction("dialog option", requesting.npcID + "." + option.id);

            string context = requesting.VariableSubstitution(option.text);
            if (option.score != null && option.score.rationale != "")
            {
                Globals.scenario.AddScoreEvent(option.score, context);
            }

            Response response = option.SelectResponse();
            if (response != null)
            {
                DoSpecificActions(option, response);
                response.Fire(context);
            }

            Globals.scenario.NotifyEvents("player." + requesting.npcID + "." + option.id);
        }

        /// <summary>
        /// Hook for a product's own actions on a chosen option and its response; runs before the
        /// response fires.
        /// </summary>
        public virtual void DoSpecificActions(DialogOption option, Response response)
        {
        }
    }
}
