/*
 * Keeps the attached button non-interactable while the linked input field is empty, checking once
 * on start and again on every change to the field's text.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace EvleNor
{
    public class DisableButtonUntilFormContent : MonoBehaviour {

        protected Button button;
        public InputField inputField;

        void Start()
        {
            button = GetComponent<Button>();

            if (button == null || inputField == null)
            {
                Debug.LogError("DisableButtonUntilFormContent::Awake::No button or inputfield?", this);
                return;
            }

            // Do an initial validation in case we come into the window with preselected text
            DoValidation(inputField.text);

            // The listener is added only after both references are confirmed, so its calls never
            // reach DoValidation with a missing button.
            inputField.onValueChanged.AddListener(delegate (string s)
            {
                DoValidation(s);
            });
        }

        public void DoValidation(string s)
        {
            // Any text at all counts as content, even a single space.
            button.interactable = (s.Length > 0);
        }
    }
}
