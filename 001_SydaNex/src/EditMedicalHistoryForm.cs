/*
 * Binds one medical-history row to a StringEncapsulator, and its delete button removes the item
 * from npc.medicalHistory. Inputs are filled while no listeners are attached. Edit listeners,
 * added only when canEdit is true, write text and dependency changes straight back into the item.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using EvleNor;

namespace SydaNex {
    public class EditMedicalHistoryForm : MonoBehaviour
    {
        public InputField input;
        public InputField dependency;
        public Button deleteButton;

        public void SetupForm(StringEncapsulator item, HospitalPatientNPC npc, bool canEdit)
        {
            deleteButton.onClick.RemoveAllListeners();
            input.onValueChanged.RemoveAllListeners();

            input.text = item.s;
            input.interactable = canEdit;

            // Read-only rows hide the dependency field entirely rather than only disabling it.
            if (!canEdit && dependency != null)
            {
                dependency.gameObject.SetActive(false);
            }

            if (dependency != null)
            {
                dependency.onValueChanged.RemoveAllListeners();
                if(item.dependency == null)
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
                        // The Expression is created lazily on the first dependency edit.
                        if (item.dependency == null) item.dependency = ScriptableObject.CreateInstance<Expression>();
                        item.dependency.original = s;
                    });
                }
            }

            deleteButton.onClick.AddListener(() =>
            {
                // Only this row is destroyed; the remaining rows are not rebuilt.
                npc.medicalHistory.Remove(item);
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
