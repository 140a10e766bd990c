/*
 * Binds one allergy row to a StringEncapsulator. SetupForm removes old listeners and copies the
 * item's text and dependency expression into the inputs. When canEdit is true, it adds listeners
 * that write every edit straight back into the item. The delete button removes the item from the
 * patient's allergies and destroys only this row, without rebuilding the rest of the list.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using EvleNor;

namespace SydaNex { 
    public class EditAllergiesForm : MonoBehaviour
    {
        public InputField input;
        public InputField dependency;
        public Button deleteButton;

        public void SetupForm(StringEncapsulator item, HospitalPatientNPC npc, bool canEdit)
        {
            // Listeners are removed before new ones are added, so filling the fields fires nothing
            // and a repeated SetupForm call doesn't leave handlers writing into an earlier item.
            deleteButton.onClick.RemoveAllListeners();
            input.onValueChanged.RemoveAllListeners();

            input.text = item.s;
            input.interactable = canEdit;

            if (!canEdit && dependency != null)
            {
                dependency.gameObject.SetActive(false);
            }

            if (dependency != null)
            {
                dependency.onValueChanged.RemoveAllListeners();
                if (item.dependency == null)
                {
                    dependency.text = "";
                }
                else
                {
                    dependency.text = item.dependency.original;
                }

                dependency.interactable = canEdit;

                if (canEdit)
                {
                    dependency.onValueChanged.AddListener((string s) =>
                    {
                        // No Expression exists until the first dependency edit, and the listener
                        // creates one at that point.
                        if (item.dependency == null) item.dependency = ScriptableObject.CreateInstance<Expression>();
                        item.dependency.original = s;
                    });
                }
            }

            deleteButton.onClick.AddListener(() =>
            {
                npc.allergies.Remove(item);
                Destroy(gameObject);
            });
            deleteButton.gameObject.SetActive(canEdit);

            if (canEdit)
            {
                input.onValueChanged.AddListener((string s) =>
                {
                    item.s = s;
                });
            }
        }
    }
}
