using System;
using System.Collections.Generic;

namespace EvleNor
{
    /// <summary>
    /// Defines a collection of TakeableObject objects from which a user
    /// may open up the inventory menu.
    /// </summary>
    public class InteractiveInventory : InteractiveObject
    {
        public InventoryMenu invMenu;
        public List<TakeableObject> contents;

        // Determines if the InteractiveInventory contents should be loaded.
        public bool shouldLoad = true;

        protected virtual void Start()
        {

            // Without an assigned menu, the shared menu object's InventoryMenu is used if one
            // exists.
            if (this.invMenu == null  && Globals.MenuGameObject != null)
            {
                invMenu = Globals.MenuGameObject.GetComponent<InventoryMenu>();
            }
        }

        public override Dictionary<string, Func<InteractiveObject, string>> getMenuOptions(bool fetchAll = false)
        {
            Dictionary<string, Func<InteractiveObject, string>> options = base.getMenuOptions(fetchAll);

            options.Add("open", this.open);
            return options;
        }

        protected string open(InteractiveObject target = null)
        {
            // Does nothing while the menu is open or set to ignore reopening, so repeated presses
            // don't log twice.
            if (!invMenu.isOpen && !invMenu.ignoreReopen)
            {
                invMenu.open(true, this.contents);
                Globals.sessionManager.LogAction("opened inventory", "");
            }
            return "";
        }
    }
}
