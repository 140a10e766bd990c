using EvleNor.Helpers;
using UnityEngine.UI;

namespace EvleNor
{
    /// <summary>
    /// Message box behind Menu.DisplayErrorMessage: a heading, the message and an OK button, whose
    /// listener DisplayErrorMessage sets (back to the last menu, or just close).
    /// </summary>
    public class ErrorMenu : Menu
    {
        public Text headingText;
        public Text messageText;
        public Button okButton;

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
