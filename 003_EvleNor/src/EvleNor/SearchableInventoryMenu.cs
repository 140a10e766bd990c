using System.Collections.Generic;

namespace EvleNor
{
    public abstract class SearchableInventoryMenu : Menu
    {
        public List<TakeableObject> contents = new List<TakeableObject>();
        public InventoryPopulator populator;

        public int itemsX = 3;

        protected List<TakeableObject> filteredContent = new List<TakeableObject>();

        public string searchText = "";

        /// <summary>
        /// Max number of items displayed (number of items in inventory can be more)
        /// </summary>
        public int maxItemsToDisplay = 12;


        /// <summary>
        /// Subclasses decide what choosing an item does and how a search string narrows the
        /// displayed items.
        /// </summary>
        public abstract void ObjectAction(TakeableObject t);

        public abstract void Filter(string searchText);
    }
}
