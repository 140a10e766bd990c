/*
 * Turns a placed object into a specific catalogue product when Setup is called.
 */
using UnityEngine;
using EvleNor;

namespace SydaNex
{
    public class ManualPhysicalTakeableProduct : PhysicalTakeableProduct
    {
        public string region = "au";                    // valid for testing purposes only.
        public string productID = "485";                // valid for testing purposes only.

        public void Setup()
        {
            // Nothing happens unless the loaded database is for this region and contains the ID.
            // On a match, the product data is copied in, the interaction flags are set and Awake
            // runs again on the copied data.
            if (PharmacyGlobals.productDatabase.region == region)
            {
                TakeableProduct productData = PharmacyGlobals.productDatabase.FindById(productID);
                if (productData != null)
                {
                    CopyFrom(productData);
                    canExamine = false;
                    canUse = true;
                    canUseWith = true;
                    Awake();
                }
            }
        }
    }
}
