/*
 * Switches the sibling InputField between masked password entry and plain text on each
 * ToggleContentType call, then forces the label to redraw so the change shows at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvleNor
{
    public class PasswordField : MonoBehaviour {

        private InputField inputField;

        private void Awake()
        {
            inputField = GetComponent<InputField>();
            if( inputField == null ) { Debug.LogError("PasswordField::Awake::PasswordField script is not placed on an object with an InputField! It cannot work. ", gameObject); }
        }

        public void ToggleContentType()
        {
            if( inputField.contentType == InputField.ContentType.Password ) { inputField.contentType = InputField.ContentType.Standard; }
            else { inputField.contentType = InputField.ContentType.Password; }
            inputField.ForceLabelUpdate();
        }
    }
}
