using EvleNor;
using UnityEngine;
using UnityEngine.UI;
using SydaNex;
using UnityEngine.Serialization;

namespace SydaNex
{
    public class DispensingPatientDetailsForm : MonoBehaviour
    {
        [FormerlySerializedAs("firstNameInputField")]
        public InputField firstName;
        [FormerlySerializedAs("lastNameIputField")]
        public InputField lastName;
        [FormerlySerializedAs("notesInputField")]
        public InputField notes;

        /// <summary>
        /// Each call removes the old listeners before adding new ones, so the field objects can be
        /// reused with a different NPC.
        /// </summary>
        public void SetupForm(PharmacyPatientNPC npc)
        {
            firstName.onValueChanged.RemoveAllListeners();
            lastName.onValueChanged.RemoveAllListeners();
            notes.onValueChanged.RemoveAllListeners();

            firstName.text = npc.givenNames;
            lastName.text = npc.lastName;
            notes.text = npc.notes;

            firstName.onValueChanged.AddListener((s) => { npc.givenNames = s; });
            lastName.onValueChanged.AddListener((s) => { npc.lastName = s; });
            notes.onValueChanged.AddListener((s) => { npc.notes = notes.text; });
        }
    }
}
