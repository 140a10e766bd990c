/*
 * Modal confirm dialog reached through a static instance. Setup fills in localized text and
 * rewires both buttons; each button returns to the previous menu and then runs its own callback.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EvleNor.Helpers;

namespace EvleNor
{
    public class ConfirmDialogBox : Menu
    {
        public static ConfirmDialogBox instance;

        public Text titleText;
        public Text messageText;
        public Text buttonLabelText;
        public Text cancelButtonLabelText;
        public Button okButton;
        public Button cancelButton;

        void Awake()
        {
            instance = this;
        }

		/// <summary>
		/// Passing an empty cancel label disables the cancel button's component, so only OK can be
		/// clicked. Every other call enables it again.
		/// </summary>
		public void Setup(string title, string message, string okButtonLabel, string cancelButtonLabel, Action OkCallback, Action CancelCallback)
		{
			titleText.text = SafeLocalize.Localize(title);
			messageText.text = SafeLocalize.Localize(message);
			buttonLabelText.text = SafeLocalize.Localize(okButtonLabel);
			cancelButtonLabelText.text = SafeLocalize.Localize(cancelButtonLabel);

			cancelButton.enabled = true;
            if (cancelButtonLabel.Length == 0)
            {
                cancelButton.enabled = false;
            }

			// Old listeners are removed first, so reusing the dialog never fires callbacks from an
			// earlier Setup.
			okButton.onClick.RemoveAllListeners();
			okButton.onClick.AddListener(() => {
				openLastMenu();
                OkCallback();
			});

			cancelButton.onClick.RemoveAllListeners();
			cancelButton.onClick.AddListener(() => {
				openLastMenu();
                CancelCallback();
			});
		}
    }
}
