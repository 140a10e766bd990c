/*
 * Edits one vitals modifier of a response: target NPC, vital sign, amount, time and override flag,
 * each written back into the modifier.
 */
namespace EvleNor
{

    using EvleNor.Helpers;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    public class VitalModifiersForm : MonoBehaviour
    {
        public Button deleteButton;
        public Dropdown npcidDropdown;
        public Dropdown vitalDropdown;
        public InputField amount;
        public InputField time;
        public Toggle isOverride;

        public void SetupForm (Response r, VitalsModifier m) {
            deleteButton.onClick.AddListener(() => {
                r.vitalsModifiers.Remove(m);
                Destroy(gameObject);
            });

            NPCsDropdown.CreateDropdown(npcidDropdown, false, false, false);
            npcidDropdown.onValueChanged.AddListener(i => {
                m.npcid = npcidDropdown.options[i].text;
            });
            // An NPC ID not among the options falls back to the first option and is written back
            // into m.npcid.
            int index = npcidDropdown.options.FindIndex(x => x.text == m.npcid);
            if (index == -1) {
                index = 0;
            }
            npcidDropdown.value = index;
            m.npcid = npcidDropdown.options[index].text;
            npcidDropdown.RefreshShownValue();

            vitalDropdown.ClearOptions();
            // Options follow the order of VitalsModifier.indices and are read back as casts of the
            // Vitals enum, so option i must match enum value i; the third entry maps to (Vitals)2.
            // The localized label text carries no value.
            foreach (string i in VitalsModifier.indices) {
                vitalDropdown.options.Add(new Dropdown.OptionData(SafeLocalize.Localize(i)));
            }

            // Set before the listener is attached, so showing the stored vital writes nothing
            // back.
            vitalDropdown.value = (int) m.vitalSign;
            vitalDropdown.onValueChanged.AddListener(i => {
                m.vitalSign = (VitalsModifier.Vitals) i;
            });
            vitalDropdown.RefreshShownValue();

            

            amount.text = m.modifierAmount.ToString();
            if (amount.text == "0") {
                amount.text = ""; // The Placeholder number
            }
            // onEndEdit runs when editing finishes, not per keystroke; text ValidateAsFloat
            // rejects leaves modifierAmount unchanged, and negative values are allowed.
            amount.onEndEdit.AddListener(str =>
            {
                float value;
                if (FormValidation.ValidateAsFloat(str, out value, float.MinValue, float.MaxValue))
                {
                    m.modifierAmount = value;
                }
            });

            time.text = m.modifierTime.ToString();
            if (time.text == "0") {
                time.text = ""; // The Placeholder number
            }
            // time follows the same rules as amount.
            time.onEndEdit.AddListener(str =>
            {
                float value;
                if (FormValidation.ValidateAsFloat(str, out value, float.MinValue, float.MaxValue))
                {
                    m.modifierTime = value;
                }
            });

            isOverride.isOn = m.overrideValues;
            isOverride.onValueChanged.AddListener(b => m.overrideValues = b);
        }
    }
}
