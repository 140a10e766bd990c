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
        /// Each call adds listeners without removing the old ones, so reuse the field objects only
        /// with the same NPC.
        /// </summary>
        public void SetupForm(PharmacyPatientNPC npc)
        {
            firstName.text = npc.givenNames;
            lastName.text = npc.lastName;
            notes.text = npc.notes;

            firstName.onValueChanged.AddListener((s) => { npc.givenNames = s; });
            lastName.onValueChanged.AddListener((s) => { npc.lastName = s; });
            notes.onValueChanged.AddListener((s) => { npc.notes = notes.text; });
        }
    }
}
