/*
 * Modal dialog that asks the user for one line of text. Setup clears the field, applies the
 * character validation, focuses the field and shows localized text. OK returns to the previous
 * menu and then passes the typed text to the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using EvleNor.Helpers;

namespace EvleNor
{
    public class InputDialogBox : Menu
    {
        public static InputDialogBox instance;

        public Text titleText;
        public Text messageText;
        public Text buttonLabelText;
        public Button okButton;
        public InputField inputField;

        void Awake()
        {
            instance = this;
        }

        /// <summary>
        /// The field is cleared on every call, so no earlier answer carries over; old OK listeners
        /// are removed first so only this callback runs.
        /// </summary>
        public void Setup(string title, string message, string buttonLabel, InputField.CharacterValidation inputValidation, Action<string> Callback)
        {
            inputField.text = "";
            inputField.characterValidation = inputValidation;
            StartCoroutine(FocusInputField());

            titleText.text = SafeLocalize.Localize(title);
            messageText.text = SafeLocalize.Localize(message);
            buttonLabelText.text = SafeLocalize.Localize(buttonLabel);

            okButton.onClick.RemoveAllListeners();
            okButton.onClick.AddListener(() => {
                openLastMenu();
                Callback(inputField.text);
            });
        }

        /// <summary>
        /// Retries at the end of each frame until the field holds focus.
        /// </summary>
        private IEnumerator FocusInputField()
        {
            while (!inputField.isFocused)
            {
                yield return new WaitForEndOfFrame ();
                inputField.ActivateInputField ();
                inputField.Select();
            }
        }
    }
}
