using UnityEngine;
using EvleNor;
using SydaNex;

namespace SydaNex
{
    /// <summary>
    /// Menu to edit individual products. A TakeableProduct must be set for this to work.
    /// </summary>
    public class EditProductMenu : Menu
    {
        public TakeableProduct product;

        public EditProductPopulator populator;

        /// <summary>
        /// Populates after the base open; product must be set first.
        /// </summary>
        public override void open(bool playSound = true)
        {
            base.open(playSound);
            if (populator != null)
                populator.Populate(product);
        }
    }
}
