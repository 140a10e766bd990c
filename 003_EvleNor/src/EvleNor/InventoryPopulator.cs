/*
 * Rebuilds a list of inventory buttons from a list of takeable objects. Each button calls back to
 * the requesting menu with its own object, and the number of buttons is capped. When the cap is
 * hit, a localized message with the total count is shown instead of the remaining buttons.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace EvleNor
{
    public class InventoryPopulator : MenuPopulator {

        public GameObject inventoryButtonPrefab;
        public Text errorMessage;
        public int maxItemsToDisplay = 12;

        public void PopulateInventory( List<TakeableObject> contents, SearchableInventoryMenu requesting )
        {
            // With saveX at its default of 0, this removes every existing button.
            ClearTransform();

            // With an empty list the loop never runs, so this message, starting with "0", stays
            // visible.
            if (contents.Count == 0 && errorMessage != null)
            {
                errorMessage.enabled = true;
                errorMessage.text = contents.Count.ToString() + LocalizationManager.GetTranslation("ErrorMessage/Inventory excess matches");
            }

            // Sort and display
            int count = 0;
            foreach (TakeableObject t in contents)
            {
                // Clean up any old messages
                if (errorMessage != null) { errorMessage.text = ""; errorMessage.enabled = false; }

                // If there are too many results, show none and notify the user.
                if (count >= maxItemsToDisplay)
                {
                    // Example: with 15 items and the default cap of 12, twelve buttons are made;
                    // on the thirteenth pass the message shows "15" plus the translated text, and
                    // the loop stops.
                    if (errorMessage != null)
                    {
                        errorMessage.enabled = true;
                        errorMessage.text = contents.Count.ToString() + LocalizationManager.GetTranslation("ErrorMessage/Inventory excess matches");
                    }
                    break;
                }

                GameObject newItem = Instantiate(inventoryButtonPrefab, transform, false);
                // In a C# foreach each iteration gets its own t, so each button passes its own
                // object rather than the last one.
                newItem.GetComponent<Button>().onClick.AddListener(() =>
                {
                    requesting.ObjectAction(t);
                });
                SetChildText(newItem, "ButtonText", t.displayName);
                SetChildIcon(newItem, "Icon", t.icon);

                count++;
            }
        }
    }
}
