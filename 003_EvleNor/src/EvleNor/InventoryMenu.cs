/*
 * Lists the player's inventory, or a supplied list of objects, and lets a search narrow the list.
 * Choosing an object closes all menus and opens the context menu for it, with the player avatar
 * set as the interacting entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EvleNor {
  public class InventoryMenu : SearchableInventoryMenu {

    protected override void Awake() {
      base.Awake();
    }

    public override void ObjectAction(TakeableObject t) {
      Menu.closeAllMenus();
      if (Globals.playerManager != null) {
        t.interactingEntity = Globals.playerManager.avatar;
      }
      Globals.contextMenu.SetLookingAt(t);
      Globals.contextMenu.open();
    }

    public override void open (bool playSound = true) {
      open(playSound, null);
    }

    /// <summary>
    /// A null list falls back to the player's inventory.
    /// </summary>
    public void open(bool playSound = true, List<TakeableObject> providedContents = null) {
      base.open();
      if (providedContents == null) {
        contents = Globals.playerManager.inventory;
      }
      else {
        contents = providedContents;
      }
      populator.PopulateInventory(contents, this);
    }

    public override void Filter (string searchText) {
      // A blank search restores the full list. Otherwise an object is kept only if every
      // space-separated word appears, ignoring case, in its name or examine text. For example,
      // "red key" keeps "Red Key" but drops "Red Box".
      if (searchText.Trim() == "") {
        populator.PopulateInventory(contents, this);
      } else {
        filteredContent = new List<TakeableObject>();
        foreach (TakeableObject to in contents) {
          string[] words = searchText.Split(' ');
          int wordsMatched = 0;
          foreach (string word in words) {
            if (to.objectName.ToLower().Contains(word.ToLower()) ||
                to.examineText.ToLower().Contains(word.ToLower())) {
              wordsMatched++;
            }
          }

          if (wordsMatched >= words.Length) {
            filteredContent.Add(to);
          }
        }
        populator.PopulateInventory(filteredContent, this);
      }
    }
  }
}
