using EvleNor.Helpers;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Message box behind Menu.DisplayErrorMessage: a heading, the message and an OK button, whose
    /// listener DisplayErrorMessage sets (back to the last menu, or just close). A box opened on top
    /// of an open menu leaves that menu current when it closes.
    /// </summary>
    public class ErrorMenu : Menu
    {
        public Text headingText;
        public Text messageText;
        public Button okButton;
        Menu beneath;

        public override void open(bool playSound = true)
        {
            if (!isOpen) beneath = currentlyOpen;
            base.open(playSound);
        }

        public override void close(bool playSound = true, bool immediately = false)
        {
            base.close(playSound, immediately);
            if (beneath != null && beneath.isOpen) SetCurrentlyOpen(beneath);
            beneath = null;
        }

        public void SetMessage(string message, string heading)
        {
            // Headings come as plain words or as localisation terms such as "ErrorMessage/Error".
            if (headingText != null)
                headingText.text = SafeLocalize.Localize(heading);
            messageText.text = message;
        }

        /// <summary>
        /// Appends a further message below the one shown.
        /// </summary>
        public void AddMessage(string message)
        {
            messageText.text += "\n\n" + message;
        }
    }
}
