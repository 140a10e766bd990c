/*
 * Shows a piece of text in an input field so the user can select and copy it. OK just returns to
 * the previous menu.
 */
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EvleNor
{
    public class CopyableTextfieldBox : Menu
    {
        public static CopyableTextfieldBox instance;

        public Button okButton;
        public InputField inputField;

        void Awake()
        {
            instance = this;
        }

        public void Setup(string text)
        {
            inputField.text = text;
            StartCoroutine(FocusInputField());

            okButton.onClick.RemoveAllListeners();
            okButton.onClick.AddListener(() => {
                openLastMenu();
            });
        }

        /// <summary>
        /// Retries at the end of each frame until the field has focus, since activating it once may
        /// not take effect at once.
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
